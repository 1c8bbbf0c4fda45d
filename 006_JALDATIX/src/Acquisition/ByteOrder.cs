/*
 * Reverses the four bytes of a 32-bit value, so 0x11223344 becomes 0x44332211.
 */
namespace Acquisition {
    internal static class ByteOrder
    {
        public static uint SwapUInt32Bytes(uint value)
        {
            return ((value & 0x000000FF) << 24 | (value & 0x0000FF00) << 8 | (value & 0x00FF0000) >> 8 | (value & 0xFF000000) >> 24);
        }
    }
}
