using System;
using EIBA.Interop.EtecHawk;
using System.Runtime.InteropServices;
using ETSUCOMIStream = System.Runtime.InteropServices.UCOMIStream;

namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
    // official Managed DotNet -> Hawk.Desktop Acc.TypeInfo Marshaller returns wrong values
    // this one is corrected via corrected IDL file
    [ComVisible(true), Guid("D1FDC679-5C55-45fa-AB9D-D00D923A5B69"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDeviceCreateImageCorrected
    {
        //// Methods
        void CreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, IHawkUICallback pCallback, uint dwOptions, out IMAGE_SEGMENTS pImage, out ETSUCOMIStream ppProcedureStream);
    }

    /// <summary>
    /// Corrected declaration of the multi-pass image interface, used in place of the standard
    /// marshaller's version; the GUID must stay identical for QueryInterface to find it.
    /// </summary>
    [ComVisible(true), Guid("FE7A6D92-E1DD-4521-BADA-8E34241938F3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDeviceMultiPassCreateImageCorrected
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT, so a non-failure code such as S_FALSE reaches
        /// the caller instead of being lost or thrown as an exception.
        /// </summary>
        [PreserveSig]
        int MultiPassCreateImage(IDeviceData pDeviceData, IDeviceDescriptor pTarget, DEVICE_ACCESS_TYPE eDeviceAccess, IHawkUICallback pCallback, uint dwOptions, [In] ref IMAGE_SEGMENTS pImageIn, out IMAGE_SEGMENTS pImageOut, out ETSUCOMIStream ppProcedureStream, out short nPercent);
    }

    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("E36E6CCC-C29E-11d3-B256-00104B091E6B")]
    public interface IHawkConfig
    {
        //// Methods
        void get_DataSource([In] ref Guid riid, out System.IntPtr ppOut);
        /// <summary>
        /// Setters take the raw IUnknown so any host object can be passed without a typed wrapper.
        /// </summary>
        void put_DataSource([MarshalAs(UnmanagedType.IUnknown)] object pUnk);
        void get_NetworkHandler([In] ref Guid riid, out System.IntPtr ppOut);
        void put_NetworkHandler([MarshalAs(UnmanagedType.IUnknown)] object pUnk);
    }

    /// <summary>
    /// Standard COM IServiceProvider GUID; QueryService fails for an unregistered service.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
    public interface UCOMIServiceProvider
    {
        void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);
    }
}
