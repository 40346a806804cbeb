// Stand-in for the host tool's interop assembly EIBA.Interop.EtecHawk, which cannot be had here:
// only the types and members that the plug-in uses, plus the interfaces through which the host
// objects of this stand-in answer the plug-in's casts (same GUIDs as the plug-in's corrected
// interfaces). Names follow the host's; numbers and layouts are this stand-in's own.
using System;
using System.Runtime.InteropServices;

namespace EIBA.Interop.EtecHawk
{
	public interface IDeviceData
	{
	}

	public interface IDeviceDescriptor
	{
		void GetMaskVersion(out ushort pwMaskVersion);
	}

	public interface IHawkUICallback
	{
	}

	public interface HawkProgressGear
	{
	}

	public interface IStream
	{
	}

	public enum DEVICE_ACCESS_TYPE
	{
		DAT_DOWNLOAD = 0,
		DAT_DIAG_RO = 1
	}

	/// <summary>
	/// The first four spaces have the numbers of the plug-in's AddressSpace, so the two convert
	/// by cast.
	/// </summary>
	public enum ADDRESS_SPACE
	{
		AS_STANDARD_MEMORY = 0,
		AS_RELATIVE_MEMORY = 1,
		AS_SYSTEM_PROPERTY = 2,
		AS_APPLICATION_PROPERTY = 3,
		AS_EEPROM = 4,
		AS_PROGMEM = 5,
		AS_RAMSERIAL = 6
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RESOURCE_LOCATION
	{
		public ADDRESS_SPACE addrSpace;
		public ushort wObjectIdx;
		public ushort wPropertyId;
		public uint dwStartAddr;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct IMAGE_SEGMENT
	{
		public RESOURCE_LOCATION loc;
		public uint cbData;
		public IntPtr pData;
		public IntPtr pMask;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct IMAGE_SEGMENTS
	{
		public uint cSegments;
		public IntPtr pSegments;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct PARAMETER
	{
		public RESOURCE_LOCATION loc;
		public uint uBitOffset;
		public uint cBits;
		public IntPtr pData;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct PARAMETERS
	{
		public uint cParameters;
		public IntPtr pParameters;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DEVICE_NETWORK_DATA
	{
		public ushort wIndividualAddr;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct GROUP_COMMUNICATION_PART
	{
		public uint cObjects;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct GROUP_COMMUNICATION_PART_PROPERTIES
	{
		public uint dwGroupObjectTableAddress;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct POLLING_COMMUNICATION_PART
	{
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct APPLICATION_PROGRAM_ID
	{
		public ushort wManufacturerId;
		public ushort wDeviceType;
		public byte byVersion;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DEVICE_ACCESS
	{
		public DEVICE_ACCESS_TYPE eAccess;
		public ushort wIndividualAddr;
		public uint dwAccessKey;
	}

	[Guid("D1FDC679-5C55-45FA-AB9D-D00D923A5B69")]
	public interface IDeviceCreateImage
	{
		void CreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, IHawkUICallback pCallback, uint dwOptions, out IMAGE_SEGMENTS pImage, out UCOMIStream ppProcedureStream);
	}

	[Guid("E36E6CCC-C29E-11D3-B256-00104B091E6B")]
	public interface IHawkConfig
	{
		void get_DataSource(ref Guid riid, out IntPtr ppOut);
	}

	[Guid("5FCCEBC6-E4D9-4269-8F7F-21E307E7336D")]
	public interface IDataBridge
	{
		void GetDeviceNetworkData(IDeviceData pDeviceData, HawkProgressGear pCallback, uint dwOptions, IDeviceDescriptor pTarget, out DEVICE_NETWORK_DATA pNetworkData);
		void GetDeviceParameters(IDeviceData pDeviceData, HawkProgressGear pCallback, uint dwOptions, IDeviceDescriptor pTarget, uint dwParamOptions, out PARAMETERS pParameters);
		void GetDeviceGroupCommunicationPartProperties(IDeviceData pDeviceData, out GROUP_COMMUNICATION_PART_PROPERTIES pCPP);
		void GetApplicationId(IDeviceData pDeviceData, uint nIndex, out APPLICATION_PROGRAM_ID pApplicationProgramId);
		void GetDeviceGroupCommunicationPartEx(IDeviceData pDeviceData, HawkProgressGear pCallback, uint dwOptions, IDeviceDescriptor pTarget, out GROUP_COMMUNICATION_PART pGcp);
	}

	public interface IDeviceManagement
	{
		void Connect();
		void Disconnect();
		void ReadPropDescrByID(byte objectIndex, byte propertyId, out byte propertyType, out ushort maxElements, out byte isWritable, out int error);
	}

	public interface IDeviceManagementInit
	{
		void SetAccess(DEVICE_ACCESS access, uint flags);
	}
}
