/*
 * Checks that EtsLogTraceListener writes trace lines to standard output with a severity taken from
 * a one-character prefix. It also checks that ParametersHelper reads and writes parameter values
 * in whole bytes.
 */
using System;
using System.Runtime.InteropServices;
using Braroren.OptimizeDownload.Plugin.EtsInterface;
using EIBA.Interop.EtecHawk;
using Xunit;

namespace Braroren.OptimizeDownload.Plugin.Tests
{
	public class LogAndParameterTests
	{
		[Fact]
		public void LogPrefixPicksTheSeverity()
		{
			string log = Host.CaptureLog(() =>
			{
				using (EtsLogTraceListener listener = new EtsLogTraceListener())
				{
					// E, W, I, 1 and 2 before # pick the severity. An unknown prefix such as X#,
					// or no prefix, leaves the whole line as LOG_INFO.
					foreach (string line in new[] { "E#e", "W#w", "I#i", "1#d", "2#u", "X#x", "plain" })
					{
						listener.WriteLine(line);
					}
					// Write parts are gathered until WriteLine, and the prefix is read only at the
					// start of the line, so W# in the middle stays text.
					listener.Write("part ");
					listener.Write("of ");
					listener.WriteLine("W#line");
				}
			});

			Assert.Equal(new[] {
				"LOG_ERROR Braroren.OptimizeDownload.Plugin: e",
				"LOG_WARNING Braroren.OptimizeDownload.Plugin: w",
				"LOG_INFO Braroren.OptimizeDownload.Plugin: i",
				"LOG_DEBUG_INFO Braroren.OptimizeDownload.Plugin: d",
				"LOG_DEBUG_USER Braroren.OptimizeDownload.Plugin: u",
				"LOG_INFO Braroren.OptimizeDownload.Plugin: X#x",
				"LOG_INFO Braroren.OptimizeDownload.Plugin: plain",
				"LOG_INFO Braroren.OptimizeDownload.Plugin: part of W#line",
				"" }, log.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
		}

		[Fact]
		public void ParameterValueTakesWholeBytes()
		{
			ParametersHelper helper = new ParametersHelper(new PARAMETERS());
			IntPtr data = Marshal.AllocCoTaskMem(3);
			try
			{
				Marshal.Copy(new byte[] { 0x12, 0x34, 0x56 }, 0, data, 3);
				// 9 bits round up to two bytes, 0x12 0x34. A parameter with no data pointer gives
				// null.
				Assert.Equal(new byte[] { 0x12, 0x34 }, helper.GetValue(new PARAMETER { cBits = 9, pData = data }));
				Assert.Null(helper.GetValue(new PARAMETER { cBits = 9 }));
			}
			finally
			{
				Marshal.FreeCoTaskMem(data);
			}

			IntPtr list = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(PARAMETER)));
			Marshal.StructureToPtr(new PARAMETER { cBits = 9 }, list, false);
			ParametersHelper parameters = new ParametersHelper(new PARAMETERS { cParameters = 1, pParameters = list });
			PARAMETER parameter = parameters[0];
			// SetValue fills the copy passed by ref and keeps only two bytes for 9 bits. The copy
			// is stored back through the indexer before it is read.
			parameters.SetValue(ref parameter, new byte[] { 0x12, 0x34, 0x56 });
			parameters[0] = parameter;
			Assert.Equal(new byte[] { 0x12, 0x34 }, parameters.GetValue(parameters[0]));
			parameters.Clear();
		}
	}
}
