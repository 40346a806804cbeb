using System;
using System.Collections.Generic;
using System.Text;

namespace Braroren.OptimizeDownload.Plugin
{
	/// <summary>
	/// Combines an image and a procedure
	/// </summary>
	internal struct HawkImageAndProcedure
	{
		public HawkImage Image;
		public LoadProcedure Procedure;

		public HawkImageAndProcedure(
			HawkImage image,
			LoadProcedure procedure
			)
		{
			this.Image = image;
			this.Procedure = procedure;
		}
	}

	/// <summary>
	/// A region of memory. This is a pair of <code>ResourceLocation</code> and size.
	/// </summary>
	public class HawkImageRange
	{
		private readonly ResourceLocation _location;
		private readonly uint _size;

		public HawkImageRange(
			ResourceLocation location,
			uint size
			)
		{
			this._location = location;
			this._size = size;
		}

		/// <summary>
		/// The location.
		/// </summary>
		public ResourceLocation Location { get { return _location; } }
		/// <summary>
		/// The size.
		/// </summary>
		public uint Size { get { return _size; } }

		/// <summary>
		/// Returns whether this Range overlaps with another.
		/// </summary>
		public bool Overlaps(HawkImageRange other)
		{
			// Ranges in different address spaces never overlap, whatever their addresses.
			if (Location.AddressSpace != other.Location.AddressSpace)
			{
				//can't be an overlap here
				return false;
			}

			// For property spaces the address is only meaningful within one object and property,
			// so both must match before addresses are compared.
			if (Location.AddressSpace == AddressSpace.AppProperty
			|| Location.AddressSpace == AddressSpace.SystemProperty)
			{
				if (Location.InterfaceObjectRef != other.Location.InterfaceObjectRef)
				{
					//can't be an overlap here either
					return false;
				}
			}
			if (Location.AddressSpace == AddressSpace.AppProperty
			|| Location.AddressSpace == AddressSpace.SystemProperty)
			{
				if (Location.PropertyID != other.Location.PropertyID)
				{
					// nope, still no overlap possible
					return false;
				}
			}

			// Half-open intervals: a range at 0x10 of size 4 overlaps one starting at 0x13 but not
			// one starting at 0x14. A size of zero never overlaps anything.
			return Location.StartAddress < (other.Location.StartAddress + other.Size)
			&& other.Location.StartAddress < (Location.StartAddress + Size);
		}

		/// <summary>
		/// Returns whether some <code>ResourceLocation</code> is contained within this range.
		/// </summary>
		public bool Contains(
			ResourceLocation loc
			)
		{
			// Same address-space, object and property rules as Overlaps, but only the start of loc
			// is tested, not its extent.
			if (Location.AddressSpace != loc.AddressSpace)
			{
				//can't be an overlap here
				return false;
			}

			if (Location.AddressSpace == AddressSpace.AppProperty
			|| Location.AddressSpace == AddressSpace.SystemProperty)
			{
				if (Location.InterfaceObjectRef != loc.InterfaceObjectRef)
				{
					//can't be an overlap here either
					return false;
				}
			}
			if (Location.AddressSpace == AddressSpace.AppProperty
			|| Location.AddressSpace == AddressSpace.SystemProperty)
			{
				if (Location.PropertyID != loc.PropertyID)
				{
					// nope, still no overlap possible
					return false;
				}
			}

			// A location at the end address is outside: start 0x10 size 4 contains 0x13 but not
			// 0x14.
			return Location.StartAddress <= loc.StartAddress
			&& loc.StartAddress < (Location.StartAddress + Size);
		}

		/// <summary>
		/// Converts this object into a readable string.
		/// </summary>
		public override string ToString()
		{
			if (Size == 0)
			{
				return string.Format("{0}[empty @${1:X4}]", Location.FormatAddressSpace(), Location.StartAddress);
			}
			else if (Size == 1)
			{
				return string.Format("{0}[${1:X4}]", Location.FormatAddressSpace(), Location.StartAddress);
			}
			else
			{
				// The end shown is inclusive, so start 0x10 size 4 prints as $0010-$0013.
				return string.Format("{0}[${1:X4}-${2:X4}]", Location.FormatAddressSpace(),
					Location.StartAddress, Location.StartAddress + Size - 1);
			}
		}
	}

	/// <summary>
	/// This can hold a single coherent part of an APPIMAGE.
	/// </summary>
	public class HawkImageSegment : ICloneable
	{
		private readonly ResourceLocation _location;
		private byte[] _data;
		private byte[] _mask;

		/// <summary>
		/// Creates an <code>HawkImageSegment</code> with arbitrary data and mask.
		/// </summary>
		public HawkImageSegment(
			ResourceLocation location,
			byte[] data,
			byte[] mask
			)
		{
			// Either array may be null; lengths are checked only when both are present.
			if (data != null && mask != null)
			{
				if (data.Length != mask.Length)
				{
					throw new ArgumentException("different data and mask lengths");
				}
			}

			this._location = location;
			this._data = data;
			this._mask = mask;
		}

		/// <summary>
		/// Creates a <code>HawkImageSegment</code> with all-zero mask.
		/// </summary>
		public HawkImageSegment(
			ResourceLocation location,
			uint size
			) : this(location, new byte[size], new byte[size])
		{
		}

		/// <summary>
		/// Creates a <code>HawkImageSegment</code> that optionally has a mask.
		/// </summary>
		public HawkImageSegment(
			ResourceLocation location,
			uint size,
			bool withMask
			) : this(location, new byte[size], withMask ? new byte[size] : null)
		{
		}

		/// <summary>
		/// Creates a <code>HawkImageSegment</code> without Data and without Mask.
		/// </summary>
		public HawkImageSegment(
            ResourceLocation location
			) : this(location, null, null)
		{
		}

		/// <summary>
		/// The <code>ResourceLocation</code>.
		/// </summary>
		public ResourceLocation Location { get { return _location; } }

		/// <summary>
		/// The data of this segment. Setting it to <code>null</code> makes the
		/// size zero.
		/// </summary>
		public byte[] Data
		{
			get { return _data; }
			set { _data = value; }
		}

		/// <summary>
		/// The mask of this segment. Setting it to <code>null</code> is permitted.
		/// On retrieving the bytes of the mask, <code>0xFF</code>s are used for
		/// <code>null</code>.
		/// </summary>
		public byte[] Mask
		{
			get { return _mask; }
			set { _mask = value; }
		}

		/// <summary>
		/// Returns the size of this segment in bytes.
		/// </summary>
		public uint Size
		{
			get
			{
				if (Data == null)
				{
					// no data -> size zero
					return 0;
				}
				else
				{
					return (uint)Data.Length;
				}
			}
		}

		/// <summary>
		/// Returns the equivalent <code>HawkImageRange</code>.
		/// </summary>
		public HawkImageRange Range
		{
			get
			{
				return new HawkImageRange(Location, Size);
			}
		}

		/// <summary>
		/// Converts this object into a readable string. Specifically, it gives the
		/// location and size of this segment.
		/// </summary>
		public override string ToString()
		{
			return Range.ToString();
		}

		/// <summary>
		/// Converts the bytes of this segment into a readable string. A standard
		/// pattern of hexadecimal-point-hexadecimal-dash is used, but any bits not
		/// masked as significant are printed as binary.
		/// </summary>
		public string FormatData()
		{
			return FormatData(0, Size);
		}
		/// <summary>
		/// Converts the bytes of this segment into a readable string. A standard
		/// pattern of hexadecimal-point-hexadecimal-dash is used, but any bits not
		/// masked as significant are printed as binary.
		/// </summary>
		public string FormatData(uint offset, uint length)
		{
			if (Data == null || offset >= Size)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder(3 * (int)length);
			for (int i = 0; i < length; ++i)
			{
				if (offset + i >= Size)
				{
					break;
				}

				byte cData = Data[offset + i];
				// A missing mask counts as all bits significant.
				byte cMask = (Mask == null) ? (byte)0xFF : Mask[offset + i];

				if (cMask == 0xFF)
				{
					// all bits significant
					// => hexadecimal
					sb.AppendFormat("{0:X2} ", cData);
				}
				else if (cMask == 0x00)
				{
					// no bits significant
					// =>
					sb.Append("-- ");
				}
				else if (cMask == 0xF0)
				{
					// only the high nibble is significant
					// => one hexadecimal and a dash
					sb.AppendFormat("{0:X1}- ", cData >> 4);
				}
				else if (cMask == 0x0F)
				{
					// only the low nibble is significant
					// => a dash and one hexadecimal
					sb.AppendFormat("-{0:X1} ", cData & 0x0F);
				}
				else
				{
					// some bits are masked
					// => print bit by bit

					for (byte j = 0x80; j != 0; j >>= 1)
					{
						if ((cMask & j) != 0)
						{
							sb.Append((cData & j) != 0 ? '1' : '0');
						}
						else
						{
							sb.Append('-');
						}
					}

					sb.Append(' ');
				}
			}

			// Drops the trailing space after the last byte.
			return sb.ToString().TrimEnd();
		}

		#region ICloneable Members
		object ICloneable.Clone()
		{
			return Clone();
		}
		/// <summary>
		/// Clones this <code>HawkImageSegment</code>.
		/// </summary>
		public HawkImageSegment Clone()
		{
			return new HawkImageSegment(
				Location.Clone(),
				(Data == null) ? null : (byte[])Data.Clone(),
				(Mask == null) ? null : (byte[])Mask.Clone()
				);
		}
		#endregion
	}

	/// <summary>
	/// An <code>HawkImage</code> is a sequence of <code>HawkImageSegments</code>.
	/// </summary>
	internal class HawkImage : List<HawkImageSegment>, ICloneable
	{
		public HawkImage()
			: base()
		{
		}
		public HawkImage(
			int capacity
			)
			: base(capacity)
		{
		}

		/// <summary>
		/// Returns the segment to which a given resource belongs.
		/// </summary>
		public int FindSegmentIndex(ResourceLocation loc)
		{
			for (int i = 0; i < this.Count; ++i)
			{
				HawkImageSegment segment = this[i];
				// Returns the first segment whose address space matches and whose half-open range
				// covers the start address; -1 if none does.
				if (segment.Location.EqualAddressSpace(loc))
				{
					if ((loc.StartAddress >= segment.Location.StartAddress)
					&& (loc.StartAddress < segment.Location.StartAddress + segment.Size))
					{
						return i;
					}
				}
			}

			return -1;
		}

		#region ICloneable Members
		object ICloneable.Clone()
		{
			return Clone();
		}
		/// <summary>
		/// Clones this <code>HawkImage</code>.
		/// </summary>
		public HawkImage Clone()
		{
			HawkImage newImage = new HawkImage(Count);
			foreach (HawkImageSegment segment in this)
			{
				newImage.Add(segment.Clone());
			}
			return newImage;
		}
		#endregion
	}
}
