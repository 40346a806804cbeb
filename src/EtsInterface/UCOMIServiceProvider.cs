/*
 * Declares a COM interface whose single method finds a service by guid and returns it as the
 * interface riid names.
 */
namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
	using System;
	using System.Runtime.InteropServices;
	
	[ComVisible(true), Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface UCOMIServiceProvider
	{
		void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);
	}
}
