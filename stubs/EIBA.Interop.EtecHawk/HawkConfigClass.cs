// Stand-in for the host's configuration object and its data bridge, part of the stand-in for the
// host's interop assembly: the host answers the data bridge from its project; here it answers from
// the device data (DeviceData) handed in with each call.
using System;
using System.Runtime.InteropServices;

namespace EIBA.Interop.EtecHawk
{
	public class HawkConfigClass : ComObject, IHawkConfig
	{
		/// <summary>
		/// Hands out the data bridge as an IUnknown pointer; any other interface is refused.
		/// </summary>
		public void get_DataSource(ref Guid riid, out IntPtr ppOut)
		{
			if (riid != typeof(IDataBridge).GUID)
			{
				throw new InvalidCastException("The data source does not implement " + riid);
			}
			ppOut = Marshal.GetIUnknownForObject(new DataBridge());
		}
	}

	internal class DataBridge : ComObject, IDataBridge
	{
		public void GetDeviceNetworkData(IDeviceData pDeviceData, HawkProgressGear pCallback, uint dwOptions, IDeviceDescriptor pTarget, out DEVICE_NETWORK_DATA pNetworkData)
		{
			pNetworkData = new DEVICE_NETWORK_DATA { wIndividualAddr = ((DeviceData)pDeviceData).IndividualAddress };
		}

		/// <summary>
		/// All the device's parameters in CoTaskMem memory that the caller frees.
		/// </summary>
		public void GetDeviceParameters(IDeviceData pDeviceData, HawkProgressGear pCallback, uint dwOptions, IDeviceDescriptor pTarget, uint dwParamOptions, out PARAMETERS pParameters)
		{
			PARAMETER[] parameters = ((DeviceData)pDeviceData).Parameters.ToArray();
			pParameters = new PARAMETERS { cParameters = (uint)parameters.Length, pParameters = HostMemory.FromArray(parameters) };
		}

		public void GetDeviceGroupCommunicationPartProperties(IDeviceData pDeviceData, out GROUP_COMMUNICATION_PART_PROPERTIES pCPP)
		{
			pCPP = new GROUP_COMMUNICATION_PART_PROPERTIES { dwGroupObjectTableAddress = ((DeviceData)pDeviceData).GroupObjectTableAddress };
		}

		public void GetApplicationId(IDeviceData pDeviceData, uint nIndex, out APPLICATION_PROGRAM_ID pApplicationProgramId)
		{
			DeviceData device = (DeviceData)pDeviceData;
			pApplicationProgramId = new APPLICATION_PROGRAM_ID
			{
				wManufacturerId = device.ManufacturerId,
				wDeviceType = device.ApplicationNumber,
				byVersion = device.ApplicationVersion
			};
		}

		public void GetDeviceGroupCommunicationPartEx(IDeviceData pDeviceData, HawkProgressGear pCallback, uint dwOptions, IDeviceDescriptor pTarget, out GROUP_COMMUNICATION_PART pGcp)
		{
			pGcp = new GROUP_COMMUNICATION_PART { cObjects = ((DeviceData)pDeviceData).GroupObjectCount };
		}
	}
}
