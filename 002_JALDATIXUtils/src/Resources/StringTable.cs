/*
 * Holds a fixed set of strings packed into one UTF-8 byte table and hands each one out through an
 * accessor that decodes its slice on first use and caches it. The static constructor sizes the
 * cache and transforms every byte in place before any accessor reads the table.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Resources
{
    [StructLayout( LayoutKind.Auto, CharSet = CharSet.Auto )]
    internal class StringTable
    {
        /// <summary>
        /// After the static constructor runs, each string is a contiguous slice of this table.
        /// </summary>
        internal static Byte[] encodedBytes;
        /// <summary>
        /// One slot per accessor; a null slot means that string has not been decoded yet.
        /// </summary>
        internal static String[] cachedStrings;

        /// <summary>
        /// Decodes the slice as UTF-8 and stores it at index, so later calls return the cached
        /// value.
        /// </summary>
        static String GetString( int index, int offset, int length )
        {
            String value = Encoding.UTF8.GetString( encodedBytes, offset, length );
            cachedStrings[index] = value;
            return value;
        }

        public static String StringAt0()
        {
            // Slices sit back to back: StringAt1 starts at offset 28, where the 28 bytes of
            // StringAt0 end.
            return cachedStrings[0] ?? GetString( 0, 0, 28 );
        }

        public static String StringAt1()
        {
            return cachedStrings[1] ?? GetString( 1, 28, 1 );
        }

        public static String StringAt2()
        {
            return cachedStrings[2] ?? GetString( 2, 29, 1 );
        }

        public static String StringAt3()
        {
            return cachedStrings[3] ?? GetString( 3, 30, 17 );
        }

        public static String StringAt4()
        {
            return cachedStrings[4] ?? GetString( 4, 47, 2 );
        }

        public static String StringAt5()
        {
            return cachedStrings[5] ?? GetString( 5, 49, 34 );
        }

        public static String StringAt6()
        {
            return cachedStrings[6] ?? GetString( 6, 83, 1 );
        }

        public static String StringAt7()
        {
            return cachedStrings[7] ?? GetString( 7, 84, 0 );
        }

        static StringTable()
        {
            cachedStrings = new String[8];
            encodedBytes = new Byte[]{209, 208, 136, 231, 207, 194, 201, 141, 159, 131, 219, 145, 219, 139, 132, 241, 195, 203, 221, 153, 131, 159, 199, 140, 207, 147, 205, 204, 150, 149, 234, 238, 235, 166, 242, 200, 163, 213, 188, 160, 187, 223, 243, 173, 219, 173, 160, 181, 170, 206, 246, 242, 240, 240, 235, 243, 178, 192, 228, 227, 255, 249, 243, 216, 139, 159, 139, 129, 135, 129, 139, 160, 135, 151, 136, 142, 130, 199, 146, 132, 150, 142, 157, 211};
            // Byte i becomes byte ^ i ^ 170, so the same stored value yields different results at
            // different positions.
            for( int i = 0; i < encodedBytes.Length; i++ )
                encodedBytes[i] = (Byte)(encodedBytes[i] ^ i ^ 170);
        }
    }
}
