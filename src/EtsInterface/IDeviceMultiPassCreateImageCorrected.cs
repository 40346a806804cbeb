/*
 * Declares a COM interface for building a device image in passes from an input image, returning
 * new segments, a procedure stream and a percentage.
 */
namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using EIBA.Interop.EtecHawk;
	
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FE7A6D92-E1DD-4521-BADA-8E34241938F3"), ComVisible(true)]
	public interface IDeviceMultiPassCreateImageCorrected
	{
		/// <summary>
		/// PreserveSig returns the raw HRESULT as an int, so failure codes are not thrown and
		/// callers must check them.
		/// </summary>
		[PreserveSig]
		int MultiPassCreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, IHawkUICallback pCallback, uint dwOptions, [In] ref IMAGE_SEGMENTS pImageIn, out IMAGE_SEGMENTS pImageOut, out UCOMIStream ppProcedureStream, out short nPercent);
	}
}
