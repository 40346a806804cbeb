/*
 * Runs the plug-in's MultiPassCreateImage on the sample device through Host. It checks the result
 * code, the percentage, the image segments, the procedure stream and the captured log, both with a
 * default value file and without one. Host writes the defaults file beside the plug-in and deletes
 * it on Dispose, so each run sits in a using block.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Xunit;

namespace Braroren.OptimizeDownload.Plugin.Tests
{
	public class DownloadTests
	{
		private static readonly string SampleDevice = Host.Sample("SampleDevice.xml");

		[Fact]
		public void OptimizedDownloadGivesOnlyTheSegmentsThatDifferWithTheProcedure()
		{
			using (Host host = new Host().WithDefaults(Host.SampleDefaults, Host.Sample(Host.SampleDefaults)).Download(SampleDevice))
			{
				Assert.Equal(0x42B01, host.Result);
				Assert.Equal(100, host.Percent);
				// Against the sample defaults, only these two five-byte memory ranges differ and
				// are downloaded.
				Assert.Equal(new[] { "Mem[$4200-$4204]", "Mem[$4300-$4304]" }, host.Image.ConvertAll(segment => segment.ToString()));
				Assert.Equal(new byte[] { 0x02, 0x01, 0x01, 0x02, 0x02 }, host.Image[0].Data);

				STATSTG stats;
				// The stream's length is taken from Stat so the whole procedure can be read in one
				// call and compared byte for byte.
				host.Procedure.Stat(out stats, 0);
				byte[] procedure = new byte[stats.cbSize];
				host.Procedure.Read(procedure, procedure.Length, System.IntPtr.Zero);
				Assert.Equal(new byte[] { 0x03, 0x01, 0x00, 0x02, 0x41, 0x00, 0x03, 0x02, 0x40, 0x00, 0x00, 0x18 }, procedure);
			}
		}

		[Fact]
		public void WithoutDefaultValueFileOrProcedureTheHostDownloads()
		{
			using (Host host = new Host().Download(SampleDevice))
			{
				// With no defaults file, the result is 1 with an empty image and no procedure. The
				// log line names the key whose file was looked for.
				Assert.Equal(1, host.Result);
				Assert.Empty(host.Image);
				Assert.Null(host.Procedure);
				Assert.Contains("LOG_INFO Braroren.OptimizeDownload.Plugin: No default value file for application A012 version 11, parameter CRC 4C0C, object table CRC 38A5", host.Log);
			}

			// With the Procedure element removed from the device XML, the result is also 1 with no
			// procedure, even though a defaults file exists.
			string withoutProcedure = Regex.Replace(SampleDevice, "<Procedure>.*</Procedure>", "");
			using (Host host = new Host().WithDefaults(Host.SampleDefaults, Host.Sample(Host.SampleDefaults)).Download(withoutProcedure))
			{
				Assert.Equal(1, host.Result);
				Assert.Null(host.Procedure);
			}
		}

		[Fact]
		public void FailureGivesItsHResultAndErrorLines()
		{
			// Renaming the AppProperty space in the defaults to an unknown name makes the pass
			// fail with a negative HRESULT. The bad name appears in the error lines.
			string badDefaults = Host.Sample(Host.SampleDefaults).Replace("\"AppProperty\"", "\"NoSuchSpace\"");
			using (Host host = new Host().WithDefaults(Host.SampleDefaults, badDefaults).Download(SampleDevice))
			{
				Assert.True(host.Result < 0);
				Assert.Contains("LOG_ERROR Braroren.OptimizeDownload.Plugin: MultiPassCreateImage error:", host.Log);
				Assert.Contains("NoSuchSpace", host.Log);
			}
		}

		[Fact]
		public void ParameterBitsAloneStaySignificantInTheMasks()
		{
			// A default value file without segments: every segment is downloaded, with its mask.
			string empty = "<DefaultData IncludesParameters=\"true\" IncludesObjectTable=\"true\" />";
			using (Host host = new Host().WithDefaults(Host.SampleDefaults, empty).Download(SampleDevice))
			{
				// The defaults have no segments, so all five device segments are kept.
				Assert.Equal(5, host.Image.Count);
				HawkImageSegment memory = host.Image[0];
				// Mask 0x38 (00111000) keeps three bits starting at bit offset 2, counted from the
				// most significant bit.
				Assert.Equal(new byte[] { 0xFF, 0x38, 0x00, 0xFF, 0x00, 0xFF }, new[] { memory.Mask[0x0F], memory.Mask[0x10], memory.Mask[0x11], memory.Mask[0x12], memory.Mask[0x13], memory.Mask[0x14] });
				Assert.Equal("AppProp3.52[$0000-$0003]", host.Image[1].ToString());
				Assert.Equal(new byte[] { 0x38, 0x00, 0xFF, 0xFF }, host.Image[1].Mask);
			}

			// Three bits at bit offset 10 lie in the parameter's second byte.
			using (Host host = new Host().WithDefaults("Data_A012v11_489838A5.xml", empty).Download(SampleDevice.Replace("Start=\"4010\" BitOffset=\"2\"", "Start=\"4010\" BitOffset=\"10\"")))
			{
				// Bit offset 10 is byte 1, bit 2, so 0x38 moves from 0x10 to 0x11. The defaults
				// file carries 4898 in place of 4C0C because the changed parameter gives another
				// parameter CRC.
				Assert.Equal(new byte[] { 0x00, 0x38 }, new[] { host.Image[0].Mask[0x10], host.Image[0].Mask[0x11] });
			}

			// A memory segment without a mask keeps every bit significant.
			using (Host host = new Host().WithDefaults(Host.SampleDefaults, empty).Download(Regex.Replace(SampleDevice, " Mask=\"[^\"]*\"", "")))
			{
				Assert.Equal(0x42B01, host.Result);
				Assert.Null(host.Image[0].Mask);
			}
		}

		[Fact]
		public void WithoutParametersInTheOptionsTheParameterCrcIsZero()
		{
			// Options 2, in place of Host's default 3, leaves parameters out, so the parameter CRC
			// in the key becomes 0000 while the object table CRC stays 38A5.
			using (Host host = new Host().Download(SampleDevice, 2))
			{
				Assert.Contains("parameter CRC 0000, object table CRC 38A5", host.Log);
			}
		}
	}
}
