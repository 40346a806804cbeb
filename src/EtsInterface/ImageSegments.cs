/*
 * Wraps a native IMAGE_SEGMENTS struct and converts it to and from managed HawkImageSegment
 * collections. The struct holds a count and a pointer to a back-to-back array of IMAGE_SEGMENT
 * elements, each pointing to CoTaskMem data and an optional mask buffer. AddSegment grows that
 * array and allocates zero-filled buffers, SetData fills them, GetData and ToHawkImage read them
 * back, and the indexer marshals single elements in and out. The _ownsMemory flag decides whether
 * Clear, which the finalizer also runs, frees the buffers and the array. Detach hands the struct
 * out and drops ownership so that nothing is freed here.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using EIBA.Interop.EtecHawk;

namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
    class ImageSegments
    {
        /// <summary>
        /// Native struct being wrapped; cSegments elements of Marshal.SizeOf(IMAGE_SEGMENT) bytes
        /// each start at pSegments.
        /// </summary>
        EIBA.Interop.EtecHawk.IMAGE_SEGMENTS _image;
        /// <summary>
        /// When true, Clear frees the array and every element's data and mask buffers; AddSegment
        /// sets it because it allocates them.
        /// </summary>
        bool _ownsMemory;

        public ImageSegments()
        {
            
        }

        public ImageSegments (EIBA.Interop.EtecHawk.IMAGE_SEGMENTS image, bool ownsMemory)
        {
            Attach (image, ownsMemory);
        }

        public ImageSegments (System.Collections.Generic.IEnumerable<HawkImageSegment> image)
        {
            // A default struct has count 0 and a zero pointer, so the first AddSegment takes its
            // AllocCoTaskMem branch.
            Attach (default (EIBA.Interop.EtecHawk.IMAGE_SEGMENTS), true);

            foreach (HawkImageSegment segment in image) {
                int index = AddSegment (
                    new EIBA.Interop.EtecHawk.RESOURCE_LOCATION () {
                        addrSpace = (ADDRESS_SPACE)segment.Location.AddressSpace,
                        wObjectIdx = segment.Location.InterfaceObjectRef,
                        wPropertyId = segment.Location.PropertyID,
                        dwStartAddr = segment.Location.StartAddress
                    },
                    segment.Size, (segment.Mask != null));
                // The indexer returns a copy, but SetData only writes through the buffer pointers
                // AddSegment stored, so the copy need not be assigned back.
                SetData (this[index], 0, segment.Data, segment.Mask);
            }
        }

        /// <summary>
        /// Releases owned memory at finalization if it was neither cleared nor detached.
        /// </summary>
        ~ImageSegments ()
        {
            Clear ();
        }

        public uint Count {
            get {
                return _image.cSegments;
            }
        }

        /// <summary>
        /// Replaces the wrapped struct and flag as given; whatever was held before is not freed
        /// here.
        /// </summary>
        public void Attach (EIBA.Interop.EtecHawk.IMAGE_SEGMENTS image, bool ownsMemory)
        {
            _image = image;
            _ownsMemory = ownsMemory;
        }

        public void Clear ()
        {
            // A non-owning wrapper frees nothing, but the count and pointer are still reset, so
            // Count then returns 0 and the indexer throws.
            if (_ownsMemory && _image.pSegments != IntPtr.Zero) {
                for (int index = 0; index < _image.cSegments; ++index) {
                    EIBA.Interop.EtecHawk.IMAGE_SEGMENT imageSegment = this[index];

                    if (imageSegment.pData != IntPtr.Zero)
                        Marshal.FreeCoTaskMem (imageSegment.pData);

                    if (imageSegment.pMask != IntPtr.Zero)
                        Marshal.FreeCoTaskMem (imageSegment.pMask);
                }

                Marshal.FreeCoTaskMem (_image.pSegments);
            }
            _image.pSegments = IntPtr.Zero;
            _image.cSegments = 0;
        }

        public static void Clear (EIBA.Interop.EtecHawk.IMAGE_SEGMENTS image)
        {
            // The struct arrives by value, so the caller's copy keeps its old pointer value after
            // the memory is freed.
            new ImageSegments (image, true).Clear ();
        }

        /// <summary>
        /// Zeroing the fields and ownership means a later Clear or the finalizer frees nothing; the
        /// returned struct's memory becomes the receiver's to free.
        /// </summary>
        public EIBA.Interop.EtecHawk.IMAGE_SEGMENTS Detach ()
        {
            EIBA.Interop.EtecHawk.IMAGE_SEGMENTS segs = _image;
            _image.cSegments = 0;
            _image.pSegments = IntPtr.Zero;
            _ownsMemory = false;
            return segs;
        }

        public HawkImage ToHawkImage ()
        {
            HawkImage hawkImage = new HawkImage ((int)Count);

            for (int index = 0; index < (int)Count; ++index) {
                EIBA.Interop.EtecHawk.IMAGE_SEGMENT imageSegment = this[index];

                ResourceLocation loc = new ResourceLocation (
                    imageSegment.loc.addrSpace,
                    imageSegment.loc.wObjectIdx,
                    imageSegment.loc.wPropertyId,
                    imageSegment.loc.dwStartAddr);

                byte[] mask;
                // Reads all cbData bytes; mask comes back null for a segment without a mask
                // buffer.
                byte[] data = GetData (imageSegment, 0, imageSegment.cbData, out mask);

                hawkImage.Add (new HawkImageSegment (loc, data, mask));
            }

            return hawkImage;
        }

        /// <summary>
        /// Appends a segment and returns its index, which is the count before the append; data and,
        /// if requested, mask get size zeroed bytes.
        /// </summary>
        public int AddSegment (EIBA.Interop.EtecHawk.RESOURCE_LOCATION loc, uint size, bool withMask)
        {
            int segmentCount = (int)_image.cSegments;

            EIBA.Interop.EtecHawk.IMAGE_SEGMENT segment = new EIBA.Interop.EtecHawk.IMAGE_SEGMENT ();
            segment.loc = loc;
            segment.cbData = size;
            segment.pData = Marshal.AllocCoTaskMem ((int)size);
            // AllocCoTaskMem does not initialize memory, so the buffer is cleared explicitly.
            Marshal.Copy (new byte[size], 0, segment.pData, (int)size);

            segment.pMask = withMask ? Marshal.AllocCoTaskMem ((int)size) : IntPtr.Zero;
            if (withMask)
                Marshal.Copy (new byte[size], 0, segment.pMask, (int)size);

            // The first segment gets one element; later ones resize, e.g. with 2 segments the
            // array becomes 3 * SizeOf bytes and may move, so pSegments is only updated after the
            // new element is written.
            IntPtr newPtr =
                (segmentCount == 0)
                ? Marshal.AllocCoTaskMem (Marshal.SizeOf (typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT)))
                : Marshal.ReAllocCoTaskMem (_image.pSegments, (segmentCount + 1) * Marshal.SizeOf (typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT)));

            // Address arithmetic follows the pointer width; the new element sits at segmentCount *
            // SizeOf, i.e. offset 2 * SizeOf in the example above.
            IntPtr destination = (IntPtr.Size == 4)
                ? new IntPtr (newPtr.ToInt32 () + segmentCount * Marshal.SizeOf (typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT)))
                : new IntPtr (newPtr.ToInt64 () + segmentCount * Marshal.SizeOf (typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT)));

            // fDeleteOld is false because the destination is new memory with no prior struct in
            // it.
            Marshal.StructureToPtr (segment, destination, false);

            _image.pSegments = newPtr;
            ++_image.cSegments;

            _ownsMemory = true;

            return segmentCount;
        }

        /// <summary>
        /// Returns the first segment whose address space matches and whose range [start, start +
        /// cbData) holds loc's start, else -1; a segment at 0x100 with cbData 0x20 matches 0x11F
        /// but not 0x120.
        /// </summary>
        public int FindSegmentIndex (EIBA.Interop.EtecHawk.RESOURCE_LOCATION loc)
        {
            for (int index = 0; index < _image.cSegments; ++index) {
                EIBA.Interop.EtecHawk.IMAGE_SEGMENT imageSegment = this[index];

                if (EqualAddressSpace (imageSegment.loc, loc) &&
                    loc.dwStartAddr >= imageSegment.loc.dwStartAddr &&
                    loc.dwStartAddr < (imageSegment.loc.dwStartAddr + imageSegment.cbData)) {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Spaces must be equal; for EEPROM, PROGMEM and RAMSERIAL the object index and property id
        /// must also match, and RAMSERIAL further needs the same top address byte, so 0x01000010
        /// and 0x02000010 differ. Other spaces compare only addrSpace.
        /// </summary>
        public static bool EqualAddressSpace (EIBA.Interop.EtecHawk.RESOURCE_LOCATION loc1, EIBA.Interop.EtecHawk.RESOURCE_LOCATION loc2)
        {
            if (loc1.addrSpace != loc2.addrSpace)
                return false;

            if (loc1.addrSpace == ADDRESS_SPACE.AS_EEPROM ||
                loc1.addrSpace == ADDRESS_SPACE.AS_PROGMEM ||
                loc1.addrSpace == ADDRESS_SPACE.AS_RAMSERIAL) {
                if (loc1.wObjectIdx != loc2.wObjectIdx ||
                    loc1.wPropertyId != loc2.wPropertyId) {
                    return false;
                }

                if (loc1.addrSpace == ADDRESS_SPACE.AS_RAMSERIAL &&
                    (loc1.dwStartAddr & 0xFF000000) != (loc2.dwStartAddr & 0xFF000000)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a copy marshalled from unmanaged memory, so changes to the returned struct are
        /// not written back to the array until it is assigned back.
        /// </summary>
        public EIBA.Interop.EtecHawk.IMAGE_SEGMENT this[int index] {
            get {
                if (index < 0 || index >= _image.cSegments)
                    throw new IndexOutOfRangeException ();
                IntPtr ptr = (IntPtr.Size == 4) ?
                    new IntPtr (_image.pSegments.ToInt32 () + index * Marshal.SizeOf (typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT))) :
                    new IntPtr (_image.pSegments.ToInt64 () + index * Marshal.SizeOf (typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT)));
                return (EIBA.Interop.EtecHawk.IMAGE_SEGMENT)Marshal.PtrToStructure (ptr, typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT));
            }
            set {
                if (index < 0 || index >= _image.cSegments)
                    throw new IndexOutOfRangeException ();
                // Overwrites the element in place with value's fields, including its buffer
                // pointers.
                Marshal.StructureToPtr (value, new IntPtr (_image.pSegments.ToInt64 () + index * Marshal.SizeOf (typeof (EIBA.Interop.EtecHawk.IMAGE_SEGMENT))), false);
            }
        }

        /// <summary>
        /// The segment's pointers are updated in place; a segment read from the indexer is assigned
        /// back so that the array and Clear see them.
        /// </summary>
        public static void Realloc (ref EIBA.Interop.EtecHawk.IMAGE_SEGMENT segment, uint size, bool withMask)
        {
            // A zero pointer gets a new block and an existing one is resized, possibly moving;
            // cbData is not changed here, so the caller keeps it in step with size.
            segment.pData = segment.pData == IntPtr.Zero
                      ? Marshal.AllocCoTaskMem ((int)size)
                      : Marshal.ReAllocCoTaskMem (segment.pData, (int)size);

            if (withMask) {
                segment.pMask = segment.pMask == IntPtr.Zero
                    ? Marshal.AllocCoTaskMem ((int)size)
                    : Marshal.ReAllocCoTaskMem (segment.pMask, (int)size);
            }
            else {
                // Without a mask the existing buffer is freed and zeroed, so SetData and GetData
                // then treat the segment as unmasked.
                if (segment.pMask != IntPtr.Zero) {
                    Marshal.FreeCoTaskMem (segment.pMask);
                    segment.pMask = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Copies data at offset and, when a mask buffer exists, sets the matching mask bytes to
        /// 0xFF; 4 bytes at offset 8 mark mask bytes 8 to 11.
        /// </summary>
        public static void SetData (EIBA.Interop.EtecHawk.IMAGE_SEGMENT segment, uint offset, byte[] data)
        {
            IntPtr destination = (IntPtr.Size == 4)
                ? new IntPtr (segment.pData.ToInt32 () + offset)
                : new IntPtr (segment.pData.ToInt64 () + offset);

            Marshal.Copy (data, 0, destination, data.Length);

            if (segment.pMask != IntPtr.Zero) {
                byte[] mask = new byte[data.Length];
                for (int index = 0; index < data.Length; ++index)
                    mask[index] = 0xFF;

                destination = (IntPtr.Size == 4)
                    ? new IntPtr (segment.pMask.ToInt32 () + offset)
                    : new IntPtr (segment.pMask.ToInt64 () + offset);
                Marshal.Copy (mask, 0, destination, mask.Length);
            }
        }

        /// <summary>
        /// Like the overload above, but the caller's mask is copied at offset, with its own length
        /// rather than data's.
        /// </summary>
        public static void SetData (EIBA.Interop.EtecHawk.IMAGE_SEGMENT segment, uint offset, byte[] data, byte[] mask)
        {
            IntPtr destination = (IntPtr.Size == 4)
                ? new IntPtr (segment.pData.ToInt32 () + offset)
                : new IntPtr (segment.pData.ToInt64 () + offset);

            Marshal.Copy (data, 0, destination, data.Length);

            if (segment.pMask != IntPtr.Zero) {
                destination = (IntPtr.Size == 4)
                    ? new IntPtr (segment.pMask.ToInt32 () + offset)
                    : new IntPtr (segment.pMask.ToInt64 () + offset);
                Marshal.Copy (mask, 0, destination, mask.Length);
            }
        }

        /// <summary>
        /// Copies size bytes starting at offset; mask stays null unless the segment has a mask
        /// buffer.
        /// </summary>
        public static byte[] GetData (EIBA.Interop.EtecHawk.IMAGE_SEGMENT segment, uint offset, uint size, out byte[] mask)
        {
            byte[] data = new byte[size];

            IntPtr source;

            mask = null;

            // An empty segment with no data buffer returns an empty array without touching any
            // pointer.
            if (size == 0 && segment.pData == IntPtr.Zero) {
                return data;
            }

            source = (IntPtr.Size == 4)
                ? new IntPtr (segment.pData.ToInt32 () + offset)
                : new IntPtr (segment.pData.ToInt64 () + offset);

            Marshal.Copy (source, data, 0, data.Length);

            if (segment.pMask != IntPtr.Zero) {
                mask = new byte[size];
                source = (IntPtr.Size == 4)
                    ? new IntPtr (segment.pMask.ToInt32 () + offset)
                    : new IntPtr (segment.pMask.ToInt64 () + offset);
                Marshal.Copy (source, mask, 0, mask.Length);
            }

            return data;
        }
    }
}
