namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
	using System;
	using System.Runtime.InteropServices;
	using EIBA.Interop.EtecHawk;
	
	// official Managed DotNet -> Hawk.Desktop Acc.TypeInfo Marshaller returns wrong values
	// this one is corrected via corrected IDL file
	[ComVisible(true), Guid("D1FDC679-5C55-45FA-AB9D-D00D923A5B69"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDeviceCreateImageCorrected
	{
		/// <summary>
		/// Without PreserveSig, a failure HRESULT from the host is thrown as an exception; the
		/// image and the procedure stream are returned together.
		/// </summary>
		void CreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, IHawkUICallback pCallback, uint dwOptions, out IMAGE_SEGMENTS pImage, out UCOMIStream ppProcedureStream);
	}
}
