/*
 * Declares an IUnknown-based COM interface for per-device data queries. Almost every method takes
 * an IDeviceData naming the device, and the heavier ones add a HawkProgressGear callback, option
 * bits and an IDeviceDescriptor target. Each method hands its result back through an out or ref
 * parameter, not a return value. No method uses PreserveSig, so a failing HRESULT reaches managed
 * callers as an exception. The order of declarations fixes the vtable slots, so reordering or
 * inserting a method breaks binary compatibility with native callers.
 */
namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
	using System.Runtime.InteropServices;
	using EIBA.Interop.EtecHawk;
	/// <summary>
	/// InterfaceIsIUnknown means no IDispatch slots, so this interface's methods follow directly
	/// after the three IUnknown methods in the vtable.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true), Guid("5FCCEBC6-E4D9-4269-8F7F-21E307E7336D")]
	public interface IDataBridge2
	{
		/// <summary>
		/// The URL comes back as a native wide string that the marshaler copies into a managed
		/// string and then frees.
		/// </summary>
		void GetDeviceCLSID([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [Out] out System.Guid pClsid, [Out, MarshalAs(UnmanagedType.LPWStr)] out string ppszURL);
		void GetDeviceNetworkData([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget, [Out] out DEVICE_NETWORK_DATA pNetworkData);
		void GetDeviceApplicationData([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget, [Out] out IMAGE_SEGMENTS pImage);
		void GetDeviceParameters([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget, [In] uint dwParamOptions, [Out] out PARAMETERS pParameters);
		void GetDeviceGroupCommunicationPart([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget, [Out] out GROUP_COMMUNICATION_PART pGcp);
		void GetDevicePollingCommunicationPart([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget, [Out] out POLLING_COMMUNICATION_PART pPcp);
		/// <summary>
		/// pImage is passed by reference but marked In only, so changes the callee makes to the
		/// segments are not copied back. The procedure is returned as an interop IStream that the
		/// caller reads.
		/// </summary>
		void GetDeviceProcedure([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] DEVICE_ACCESS_TYPE eDeviceAccess, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget, [In] ref IMAGE_SEGMENTS pImage, [In] uint dwAssociationTableAddr, [MarshalAs(UnmanagedType.Interface)]out EIBA.Interop.EtecHawk.IStream ppProcedureStream);
		void GetDeviceGroupCommunicationPartProperties([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [Out] out GROUP_COMMUNICATION_PART_PROPERTIES pCPP);
		void ReleaseCachedData([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData);
		void GetApplicationId([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In] uint nIndex, out APPLICATION_PROGRAM_ID pApplicationProgramId);
		/// <summary>
		/// Both ids are 16-bit. With no return value, a mismatch can only show up as a failing
		/// HRESULT, which surfaces here as an exception.
		/// </summary>
		void CheckCompatibleManufacturer([In] ushort wDeviceManufacturerId, [In] ushort wApplicationManufacturerId);
		void GetApplicationCompatibilityFlags(	[In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [Out] out uint pdwFlags);
		void CheckCompatibleDeviceDescriptor([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget);
		/// <summary>
		/// This has the same parameters as GetDeviceGroupCommunicationPart but occupies its own
		/// later vtable slot, so both declarations must stay.
		/// </summary>
		void GetDeviceGroupCommunicationPartEx([In, MarshalAs(UnmanagedType.Interface)] IDeviceData pDeviceData, [In, MarshalAs(UnmanagedType.Interface)] HawkProgressGear pCallback, [In] uint dwOptions, [In, MarshalAs(UnmanagedType.Interface)] IDeviceDescriptor pTarget, [Out] out GROUP_COMMUNICATION_PART pGcp);
	}
}
