using System;
using System.Runtime.InteropServices;
using Braroren.OptimizeDownload.Plugin.EtsInterface;
using EIBA.Interop.EtecHawk;

namespace Braroren.OptimizeDownload.Example
{
	/// <summary>
	/// The example host: does the host's part in a download and no more. It loads the device file
	/// named on the command line, calls the plug-in pass by pass from an empty image until the final
	/// code, S_FALSE or a failure, and prints what each pass gives back.
	/// Usage: Braroren.OptimizeDownload.Example.exe DEVICE.xml [OPTIONS]; the options default to
	/// 3, parameters and group communication.
	/// </summary>
	internal static class Program
	{
		private const int S_OK = 0;

		private static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Usage: Braroren.OptimizeDownload.Example.exe DEVICE.xml [OPTIONS]");
				return 2;
			}

			DeviceData device = DeviceData.Load(args[0]);
			uint options = (args.Length > 1) ? uint.Parse(args[1]) : 3;

			IDeviceMultiPassCreateImageCorrected plugIn = new HawkPlugInAdapter();
			IMAGE_SEGMENTS image = new IMAGE_SEGMENTS();
			for (int pass = 1; ; ++pass)
			{
				IMAGE_SEGMENTS result;
				UCOMIStream procedure;
				short percent;
				int hr = plugIn.MultiPassCreateImage(device, device, DEVICE_ACCESS_TYPE.DAT_DOWNLOAD, null, options,
					ref image, out result, out procedure, out percent);

				Console.WriteLine("Pass {0}: HRESULT 0x{1:X8}, {2} percent", pass, hr, percent);
				foreach (IMAGE_SEGMENT segment in HostMemory.ToArray<IMAGE_SEGMENT>(result.pSegments, result.cSegments))
				{
					Console.WriteLine("  {0} object {1} property {2} start ${3:X4}", segment.loc.addrSpace,
						segment.loc.wObjectIdx, segment.loc.wPropertyId, segment.loc.dwStartAddr);
					Console.WriteLine("    data: {0}", Hex(HostMemory.ToBytes(segment.pData, segment.cbData)));
					Console.WriteLine("    mask: {0}", Hex(HostMemory.ToBytes(segment.pMask, segment.cbData)));
				}

				if (procedure != null)
				{
					STATSTG stats;
					procedure.Stat(out stats, 0);
					byte[] bytes = new byte[stats.cbSize];
					procedure.Read(bytes, bytes.Length, IntPtr.Zero);
					Console.WriteLine("  procedure: {0}", Hex(bytes));
				}

				// Anything but S_OK ends the download: the final code, S_FALSE or a failure.
				if (hr != S_OK)
				{
					return (hr < 0) ? 1 : 0;
				}
				image = result;
			}
		}

		private static string Hex(byte[] bytes)
		{
			return (bytes == null) ? "none" : BitConverter.ToString(bytes).Replace('-', ' ');
		}
	}
}
