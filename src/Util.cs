/*
 * Splits a 16-bit word into its high and low bytes and joins them back. Note that MakeWord takes
 * the low byte first: MakeWord(0x34, 0x12) returns 0x1234.
 */
namespace Braroren.OptimizeDownload.Plugin
{
    internal static class Util
    {
        public static byte HiByte(ushort w)
        {
            return (byte)(w >> 8);
        }

        public static byte LoByte(ushort w)
        {
            return (byte)(w & 0xFF);
        }

        public static ushort MakeWord(byte lo, byte hi)
        {
            return (ushort)((hi << 8) | lo);
        }
    }
}
