/*
 * Holds a byte table that the static constructor transforms in place, then hands out eleven
 * strings. Each string is read on first request as a UTF-8 slice of that table and kept in a slot
 * of ct. Each public accessor returns its slot if it is already filled, and otherwise asks
 * GetCachedString to read its fixed offset and length. The runtime runs the static constructor
 * before any accessor, so every slice is read from transformed bytes.
 */
using System.Runtime.InteropServices;
namespace j
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class o
    {
        /// <summary>
        /// Byte table shared by every accessor; after the static constructor it holds the
        /// transformed bytes, not the literal values.
        /// </summary>
        internal static byte[] cs;
        /// <summary>
        /// One cache slot per accessor, indexed 0 to 10; a null slot means that string has not been
        /// read yet.
        /// </summary>
        internal static string[] ct;

        static o()
        {
            ct = new string[11];
            cs = new byte[] { 235, 217, 218, 200, 215, 143, 207, 194, 204, 215, 193, 200, 200, 212, 132, 203, 213, 155, 206, 216, 210, 214, 216, 157, 214, 210, 196, 208, 150, 159, 250, 212, 196, 171, 254, 232, 226, 250, 233, 254, 162, 236, 238, 237, 255, 174, 165, 210, 251, 233, 246, 240, 240, 248, 166, 189, 220, 252, 176, 231, 247, 251, 253, 241, 202, 130, 134, 153, 155, 155, 204, 137, 131, 151, 129, 193, 128, 136, 150, 197, 168, 148, 154, 140, 141, 139, 172, 146, 158, 138, 182, 152, 130, 223, 221, 212, 146, 246, 147, 229, 238, 197, 149, 240, 153, 148, 161, 179, 168, 174, 170, 162, 224, 251, 150, 182, 254, 175, 179, 177, 171, 189, 191, 188, 191, 182, 184, 245, 88, 78, 91, 92, 66, 91, 12, 75, 77, 81, 0, 115, 73, 69, 81, 86, 78, 107, 87, 85, 71, 121, 85, 73, 26, 26, 16, 70, 95, 67, 92, 21, 110, 110, 111, 123, 107, 106, 44, 44, 111, 118, 61, 33, 38, 116, 109, 98, 119, 122, 37, 93, 127, 107, 125, 61, 113, 124, 101, 125, 114, 55, 122, 122, 30, 75, 10, 12, 78, 1, 25, 1, 14, 77, 36, 0, 18, 6, 68, 8, 15, 8, 12, 89, 22, 30, 10, 24, 82, 7, 24, 20, 86, 4, 21, 24, 47, 107, 38, 60, 35, 45, 41, 63, 98, 44, 38, 97, 62, 103, 37, 43, 62, 123, 33, 121, 46, 48, 53, 51, 38, 32, 126 };
            for (int i = 0; i < cs.Length; i++)
            {
                // Each byte is XORed with its own index and with 170, so the result depends on
                // position as well as value.
                cs[i] = (byte)(cs[i] ^ i ^ 170);
            }
        }
        /// <summary>
        /// Slices sit back to back: A reads bytes 0 to 46, a starts at 47 (0+47) and reads 49 bytes
        /// through 95, and B starts at 96.
        /// </summary>
        public static string A()
        {
            return ct[0] ?? GetCachedString(0, 0, 47);
        }
        public static string a()
        {
            return ct[1] ?? GetCachedString(1, 47, 49);
        }
        public static string B()
        {
            return ct[2] ?? GetCachedString(2, 96, 3);
        }
        public static string b()
        {
            return ct[3] ?? GetCachedString(3, 99, 2);
        }
        public static string C()
        {
            return ct[4] ?? GetCachedString(4, 101, 4);
        }
        public static string c()
        {
            return ct[5] ?? GetCachedString(5, 105, 62);
        }
        public static string D()
        {
            return ct[6] ?? GetCachedString(6, 167, 1);
        }
        public static string d()
        {
            return ct[7] ?? GetCachedString(7, 168, 3);
        }
        public static string E()
        {
            return ct[8] ?? GetCachedString(8, 171, 8);
        }
        public static string e()
        {
            return ct[9] ?? GetCachedString(9, 179, 23);
        }
        public static string F()
        {
            return ct[10] ?? GetCachedString(10, 202, 49);
        }
        /// <summary>
        /// Concurrent first calls may both decode the same slice; each writes an equal string to
        /// the same slot.
        /// </summary>
        private static string GetCachedString(int slot, int offset, int length)
        {
            string text = System.Text.Encoding.UTF8.GetString(cs, offset, length);
            ct[slot] = text;
            return text;
        }
    }
}
