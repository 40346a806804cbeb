/*
 * Declares a COM interface for a data source and a network handler, each set as plain IUnknown and
 * read back by interface id.
 */
namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
	using System.Runtime.InteropServices;

	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true), Guid("E36E6CCC-C29E-11d3-B256-00104B091E6B")]
	public interface IHawkConfig
	{
		/// <summary>
		/// Returns a raw IntPtr, so no runtime wrapper is made; the caller must convert it itself.
		/// </summary>
		void get_DataSource([In] ref System.Guid riid, [Out] out System.IntPtr ppOut);
		void put_DataSource([MarshalAs(UnmanagedType.IUnknown)] object pUnk);
		void get_NetworkHandler([In] ref System.Guid riid, [Out] out System.IntPtr ppOut);
		void put_NetworkHandler([MarshalAs(UnmanagedType.IUnknown)] object pUnk);
	}
}
