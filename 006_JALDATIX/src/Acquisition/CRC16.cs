/*
 * Computes a 16-bit CRC over a byte array, starting from zero, with a 256-entry table that the
 * static constructor fills once before first use. Each step XORs the next byte into the CRC's low
 * byte to pick a table entry, then XORs that entry with the CRC shifted right eight bits. An empty
 * array gives 0.
 */
using System;

namespace Acquisition
{
    internal static class Crc16
    {
        private const UInt16 Polynomial = 0xA001;

        private static readonly UInt16[] table = new UInt16[256];

        public static UInt16 ComputeCrc16(Byte[] bytes)
        {
            UInt16 crc = 0;

            for (int i = 0; i < bytes.Length; ++i)
            {
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }
            return crc;
        }

        static Crc16()
        {
            UInt16 i;
            for (i = 0; i < table.Length; ++i)
            {
                var value = 0;
                var temp = i;
                for (byte bit = 0; bit < 8; ++bit)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = ((value >> 1) ^ Polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = (UInt16)value;
            }
        }
    }
}
