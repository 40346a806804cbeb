/*
 * Mirrors an unmanaged record for marshalling. Sequential layout with 4-byte packing puts the
 * fields at offsets 0, 4, 6, 8 and 10, giving a total size of 12.
 */
using System.Runtime.InteropServices;

namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct GROUP_OBJECT_ENTRY_EX
    {
        public int bPresent;
        public ushort wFlags;
        public ushort wDataPointType;
        public ushort wDataPointSubtype;
        public byte byLengthInBits;
    }
}
