/*
 * Exercises HawkImageRange overlap, containment and printing, and HawkImageSegment data
 * formatting. It also converts a HawkImage to unmanaged IMAGE_SEGMENTS through ImageSegments and
 * back, then checks segment lookup and address-space comparison on host RESOURCE_LOCATION values.
 * Ranges are half-open, with start included and start plus size excluded. Property ranges match
 * only when object and property agree.
 */
using EIBA.Interop.EtecHawk;
using Braroren.OptimizeDownload.Plugin.EtsInterface;
using Xunit;

namespace Braroren.OptimizeDownload.Plugin.Tests
{
	public class ImageTests
	{
		private static HawkImageRange Range(AddressSpace space, ushort objectRef, ushort property, uint start, uint size)
		{
			return new HawkImageRange(new ResourceLocation(space, objectRef, property, start), size);
		}

		[Fact]
		public void RangesOverlapAndContainWithinHalfOpenEnds()
		{
			HawkImageRange range = Range(AddressSpace.StandardMemory, 0, 0, 0x10, 4);

			// Start 0x10 with size 4 covers 0x10–0x13. A range at 0x13 overlaps, one at 0x14
			// begins at the end, and 0x0C–0x0F ends just before.
			Assert.True(range.Overlaps(Range(AddressSpace.StandardMemory, 0, 0, 0x13, 1)));
			Assert.False(range.Overlaps(Range(AddressSpace.StandardMemory, 0, 0, 0x14, 1)));
			Assert.False(range.Overlaps(Range(AddressSpace.StandardMemory, 0, 0, 0x0C, 4)));
			// A range in another address space never overlaps, even at the same addresses.
			Assert.False(range.Overlaps(Range(AddressSpace.RelativeMemory, 0, 0, 0x10, 4)));
			Assert.True(range.Contains(new ResourceLocation(AddressSpace.StandardMemory, 0x10)));
			Assert.True(range.Contains(new ResourceLocation(AddressSpace.StandardMemory, 0x13)));
			Assert.False(range.Contains(new ResourceLocation(AddressSpace.StandardMemory, 0x14)));
			Assert.False(range.Contains(new ResourceLocation(AddressSpace.RelativeMemory, 0x10)));
		}

		[Fact]
		public void PropertyRangesNeedTheSameObjectAndProperty()
		{
			HawkImageRange range = Range(AddressSpace.AppProperty, 3, 52, 0, 4);

			Assert.True(range.Overlaps(Range(AddressSpace.AppProperty, 3, 52, 2, 4)));
			Assert.False(range.Overlaps(Range(AddressSpace.AppProperty, 4, 52, 2, 4)));
			Assert.False(range.Overlaps(Range(AddressSpace.AppProperty, 3, 53, 2, 4)));
			// A location in property 51 is not contained, though 1 lies within the range's
			// offsets.
			Assert.False(range.Contains(new ResourceLocation(AddressSpace.AppProperty, 3, 51, 1)));
			// SystemProperty ranges also compare the object index: object 1 is outside a range of
			// object 0.
			Assert.False(Range(AddressSpace.SystemProperty, 0, 11, 0, 4).Contains(new ResourceLocation(AddressSpace.SystemProperty, 1, 11, 1)));
		}

		[Fact]
		public void RangesPrintTheirSpaceAndAddresses()
		{
			// A size of zero prints as empty with its start address.
			Assert.Equal("Mem[empty @$4000]", Range(AddressSpace.StandardMemory, 0, 0, 0x4000, 0).ToString());
			Assert.Equal("SysProp0.11[$0002]", Range(AddressSpace.SystemProperty, 0, 11, 2, 1).ToString());
			// Four bytes from 0x10 print the last address, 0x13, not the end 0x14.
			Assert.Equal("Rel3.7[$0010-$0013]", Range(AddressSpace.RelativeMemory, 3, 7, 0x10, 4).ToString());
		}

		[Fact]
		public void FormatDataShowsOnlyTheSignificantBits()
		{
			ResourceLocation location = new ResourceLocation(AddressSpace.StandardMemory, 0);
			byte[] data = { 0xAB, 0xAB, 0xAB, 0xAB, 0xAB };

			// Mask FF shows the byte and 00 shows --. F0 and 0F show one nibble. Any other mask
			// prints bits: 0xAB is 10101011, and under mask 0xA5 (10100101) this gives 1-1--0-1.
			Assert.Equal("AB -- A- -B 1-1--0-1", new HawkImageSegment(location, data, new byte[] { 0xFF, 0x00, 0xF0, 0x0F, 0xA5 }).FormatData());
			Assert.Equal("AB AB AB AB AB", new HawkImageSegment(location, data, null).FormatData());
		}

		[Fact]
		public void UnmanagedImageKeepsDataAndMasks()
		{
			HawkImage image = new HawkImage();
			image.Add(new HawkImageSegment(new ResourceLocation(AddressSpace.AppProperty, 3, 52, 0x100), new byte[] { 1, 2, 3 }, new byte[] { 0xFF, 0x0F, 0 }));
			image.Add(new HawkImageSegment(new ResourceLocation(AddressSpace.StandardMemory, 0x4000), new byte[] { 4, 5 }, null));

			// The image goes to unmanaged segments, is detached, and is wrapped again with true,
			// as Host does with the plug-in's output.
			ImageSegments segments = new ImageSegments(new ImageSegments(image).Detach(), true);
			HawkImage back = segments.ToHawkImage();

			Assert.Equal("AppProp3.52[$0100-$0102]", back[0].ToString());
			Assert.Equal(new byte[] { 1, 2, 3 }, back[0].Data);
			Assert.Equal(new byte[] { 0xFF, 0x0F, 0 }, back[0].Mask);
			Assert.Equal(new byte[] { 4, 5 }, back[1].Data);
			Assert.Null(back[1].Mask);

			RESOURCE_LOCATION location = new RESOURCE_LOCATION { addrSpace = ADDRESS_SPACE.AS_APPLICATION_PROPERTY, wObjectIdx = 3, wPropertyId = 52, dwStartAddr = 0x102 };
			// 0x102 is the last byte of 0x100–0x102, so it finds segment 0, while 0x103 is past
			// the end.
			Assert.Equal(0, segments.FindSegmentIndex(location));
			location.dwStartAddr = 0x103;
			Assert.Equal(-1, segments.FindSegmentIndex(location));
			// 0x4001 is the second byte of the two-byte segment at 0x4000.
			Assert.Equal(1, image.FindSegmentIndex(new ResourceLocation(AddressSpace.StandardMemory, 0x4001)));
			Assert.Equal(-1, image.FindSegmentIndex(new ResourceLocation(AddressSpace.StandardMemory, 0x4002)));

			IMAGE_SEGMENT first = segments[0];
			// Reallocating the first segment to three bytes with false leaves it without a mask,
			// as the next ToHawkImage shows.
			ImageSegments.Realloc(ref first, 3, false);
			segments[0] = first;
			Assert.Null(segments.ToHawkImage()[0].Mask);
			segments.Clear();
		}

		[Fact]
		public void CloneKeepsASegmentWithoutData()
		{
			HawkImage image = new HawkImage();
			image.Add(new HawkImageSegment(new ResourceLocation(AddressSpace.StandardMemory, 0x4000)));

			// A segment made from a location alone keeps null data through Clone.
			Assert.Null(image.Clone()[0].Data);
		}

		[Fact]
		public void HostSpacesCompareObjectPropertyAndSerialTopByte()
		{
			RESOURCE_LOCATION eeprom = new RESOURCE_LOCATION { addrSpace = ADDRESS_SPACE.AS_EEPROM, wObjectIdx = 1, wPropertyId = 2 };
			RESOURCE_LOCATION otherProperty = eeprom;
			otherProperty.wPropertyId = 3;
			RESOURCE_LOCATION serial = new RESOURCE_LOCATION { addrSpace = ADDRESS_SPACE.AS_RAMSERIAL, dwStartAddr = 0x01000000 };
			RESOURCE_LOCATION sameTopByte = serial;
			sameTopByte.dwStartAddr = 0x01FFFFFF;
			RESOURCE_LOCATION otherTopByte = serial;
			otherTopByte.dwStartAddr = 0x02000000;

			// EEPROM locations compare object and property. RAM serial locations compare only the
			// top byte of the start address: 0x01000000 and 0x01FFFFFF share 0x01, while
			// 0x02000000 does not.
			Assert.True(ImageSegments.EqualAddressSpace(eeprom, eeprom));
			Assert.False(ImageSegments.EqualAddressSpace(eeprom, otherProperty));
			Assert.True(ImageSegments.EqualAddressSpace(serial, sameTopByte));
			Assert.False(ImageSegments.EqualAddressSpace(serial, otherTopByte));
		}
	}
}
