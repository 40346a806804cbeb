// Stand-in for the host's device management, part of the stand-in for the host's interop
// assembly: the real one talks to a device on the bus, which cannot be had here. Connecting does
// nothing, and reading from the device fails.
using System;

namespace EIBA.Interop.EtecHawk
{
	public class DeviceManagement : IDeviceManagement, IDeviceManagementInit
	{
		public void SetAccess(DEVICE_ACCESS access, uint flags)
		{
		}

		public void Connect()
		{
		}

		public void Disconnect()
		{
		}

		public void ReadPropDescrByID(byte objectIndex, byte propertyId, out byte propertyType, out ushort maxElements, out byte isWritable, out int error)
		{
			throw new NotSupportedException("No device on the bus in this stand-in");
		}
	}
}
