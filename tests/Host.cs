using System;
using System.IO;
using System.Runtime.InteropServices;
using Braroren.OptimizeDownload.Plugin.EtsInterface;
using EIBA.Interop.EtecHawk;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Braroren.OptimizeDownload.Plugin.Tests
{
	/// <summary>
	/// Does the host's part in a test: one pass of the plug-in on a device of the stand-in, with
	/// the log stand-in's output captured.
	/// </summary>
	internal class Host : IDisposable
	{
		public const string SampleDefaults = "Data_A012v11_4C0C38A5.xml";

		public int Result;
		public short Percent;
		public HawkImage Image;
		public UCOMIStream Procedure;
		public string Log;

		public static string Sample(string fileName)
		{
			return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", fileName));
		}

		/// <summary>
		/// Puts a default value file beside the plug-in's DLL, removed again by Dispose.
		/// </summary>
		public Host WithDefaults(string fileName, string content)
		{
			File.WriteAllText(Path.Combine(DefaultValueData.BaseDirectory, fileName), content);
			_defaults = fileName;
			return this;
		}

		public Host Download(string deviceXml, uint options = 3)
		{
			DeviceData device = DeviceData.Parse(deviceXml);
			IMAGE_SEGMENTS imageIn = new IMAGE_SEGMENTS();
			IMAGE_SEGMENTS imageOut = new IMAGE_SEGMENTS();
			Log = CaptureLog(() => Result = new HawkPlugInAdapter().MultiPassCreateImage(device, device, DEVICE_ACCESS_TYPE.DAT_DOWNLOAD, null,
				options, ref imageIn, out imageOut, out Procedure, out Percent));
			Image = new ImageSegments(imageOut, true).ToHawkImage();
			return this;
		}

		/// <summary>
		/// What the log stand-in writes to standard output while the action runs.
		/// </summary>
		public static string CaptureLog(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return log.ToString();
		}

		public void Dispose()
		{
			if (_defaults != null)
			{
				File.Delete(Path.Combine(DefaultValueData.BaseDirectory, _defaults));
			}
		}

		private string _defaults;
	}
}
