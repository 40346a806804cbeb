/*
 * Checks how DefaultValueData compares segments read from a device against its stored defaults,
 * and how it writes them to XML and reads them back. The helper builds defaults for one
 * application key with a single three-byte memory segment at 0x4000. The first test feeds Compare
 * a series of segments and inspects the diagnostic text it writes. The other two tests go through
 * a file under DefaultValueData.BaseDirectory, named from the four CreateNew arguments, and delete
 * it in finally.
 */
using System.IO;
using Xunit;

namespace Braroren.OptimizeDownload.Plugin.Tests
{
	public class DefaultValueDataTests
	{
		private static readonly ResourceLocation Memory = new ResourceLocation(AddressSpace.StandardMemory, 0x4000);

		private static DefaultValueData Defaults(byte[] data, byte[] mask)
		{
			DefaultValueData defaults = DefaultValueData.CreateNew(0x0012, 0x03, 0xABCD, 0x0001);
			defaults.Add(Memory, data, mask);
			return defaults;
		}

		[Fact]
		public void CompareReportsEachKindOfDifference()
		{
			DefaultValueData defaults = Defaults(new byte[] { 0x10, 0x25, 0x30 }, new byte[] { 0xFF, 0xF0, 0xFF });
			StringWriter diag = new StringWriter();

			// A segment at 0x4003 starts just past the stored bytes 0x4000–0x4002, so Compare
			// fails and reports it as not in the file.
			Assert.False(defaults.Compare(new ResourceLocation(AddressSpace.StandardMemory, 0x4003), new byte[1], null, diag));
			Assert.Contains("*** Segment Mem[$4003]: not in default data file", diag.ToString());

			// diag is not reset here, so Contains searches all text written so far.
			Assert.False(defaults.Compare(Memory, new byte[2], null, diag));
			Assert.Contains("length mismatch - Read: 2, File: 3 bytes", diag.ToString());

			diag = new StringWriter();
			// Mask F0 makes only the high nibble of the second byte count: read 0x2A and stored
			// 0x25 both have high nibble 2, so the segment matches and nothing is written.
			Assert.True(defaults.Compare(Memory, new byte[] { 0x10, 0x2A, 0x30 }, new byte[] { 0xFF, 0xF0, 0xFF }, diag));
			Assert.Equal("", diag.ToString());

			// 0x35 differs from 0x25 in the high nibble, so ## marks that byte under the read
			// line. The report ends with a newline, which gives the trailing empty string after
			// Split.
			Assert.False(defaults.Compare(Memory, new byte[] { 0x10, 0x35, 0x30 }, new byte[] { 0xFF, 0xF0, 0xFF }, diag));
			Assert.Equal(new[] {
				"*** Segment Mem[$4000]: data mismatch at offset 1",
				"    Read: 10 35 30",
				"             ##    ",
				"    File: 10 25 30", "" }, diag.ToString().Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None));

			// The data equals the stored data, but no mask is given while the stored mask is FF F0
			// FF, so the first mask difference shows at offset 1.
			Assert.False(defaults.Compare(Memory, new byte[] { 0x10, 0x25, 0x30 }, null, diag));
			Assert.Contains("mask mismatch at offset 1", diag.ToString());
		}

		[Fact]
		public void SaveAndFromFileKeepTheSegments()
		{
			DefaultValueData defaults = DefaultValueData.CreateNew(0x0012, 0x03, 0xABCD, 0x0001);
			defaults.IncludesParameterSegment = true;
			defaults.Add(new ResourceLocation(AddressSpace.StandardMemory, 0), new byte[] { 0x01, 0x02 }, new byte[] { 0xFF, 0xFF });
			defaults.Add(new ResourceLocation(AddressSpace.AppProperty, 3, 52, 0x10), new byte[] { 0x0A }, new byte[] { 0x38 });
			// A segment without data does not reach the file, as the DoesNotContain check below
			// shows.
			defaults.Add(new ResourceLocation(AddressSpace.SystemProperty, 0x4000), null, null);
			string fileName = Path.Combine(DefaultValueData.BaseDirectory, "Data_0012v03_ABCD0001.xml");
			try
			{
				defaults.Save();
				string xml = File.ReadAllText(fileName);
				Assert.Contains("IncludesParameters=\"true\" IncludesObjectTable=\"false\"", xml);
				Assert.Contains("<Segment AddressSpace=\"StandardMemory\">", xml);
				Assert.Contains("<Segment AddressSpace=\"AppProperty\" ObjectIdx=\"3\" PropertyId=\"52\" Offset=\"0010\">", xml);
				// Only the AppProperty mask 38 is written; the memory segment's all-FF mask has no
				// Mask element.
				Assert.Equal(1, xml.Split(new[] { "<Mask>" }, System.StringSplitOptions.None).Length - 1);
				Assert.DoesNotContain("SystemProperty", xml);

				DefaultValueData loaded = DefaultValueData.FromFile(0x0012, 0x03, 0xABCD, 0x0001);
				Assert.True(loaded.IncludesParameterSegment);
				Assert.False(loaded.IncludesObjectTableSegment);
				Assert.Equal(new[] { "Mem[$0000-$0001]", "AppProp3.52[$0010]" }, loaded.Segments.ConvertAll(segment => segment.ToString()));
				// With no Mask element in the file, the memory segment loads with a null mask.
				Assert.Null(loaded.Segments[0].Mask);
				Assert.Equal(new byte[] { 0x38 }, loaded.Segments[1].Mask);
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		[Fact]
		public void FromFileTakesOnlyTheTruthValuesAndSegmentsWithData()
		{
			string fileName = Path.Combine(DefaultValueData.BaseDirectory, "Data_0012v03_ABCD0001.xml");
			try
			{
				// Only "1", "true" and "True" give true; "TRUE" and "yes" give false. The segment
				// has a mask but no data, so it is dropped, and a missing IncludesObjectTable
				// reads as false.
				foreach (string value in new[] { "1", "true", "True", "TRUE", "yes" })
				{
					File.WriteAllText(fileName, "<DefaultData IncludesParameters='" + value + "'>"
						+ "<Segment AddressSpace='StandardMemory'><Mask>FF</Mask></Segment></DefaultData>");
					DefaultValueData loaded = DefaultValueData.FromFile(0x0012, 0x03, 0xABCD, 0x0001);
					Assert.Equal(value == "1" || value == "true" || value == "True", loaded.IncludesParameterSegment);
					Assert.False(loaded.IncludesObjectTableSegment);
					Assert.Empty(loaded.Segments);
				}
			}
			finally
			{
				File.Delete(fileName);
			}
		}
	}
}
