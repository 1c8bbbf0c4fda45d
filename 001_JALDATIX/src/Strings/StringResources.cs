/*
 * Serves a fixed set of strings from one byte table. The static constructor restores the table in
 * place once, before any getter runs. Each GetString method decodes its own slice as UTF-8 on
 * first use and caches the result, so later calls return the cached string.
 */
using System;
using System.Runtime.InteropServices;

namespace Strings
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringResources
    {
        internal static byte[] stringBytes;
        internal static string[] cachedStrings;

        /// <summary>
        /// Decodes len bytes starting at offset into a string and stores it in slot index. Because
        /// each getter tests its slot with ??, decoding happens again only while that slot is still
        /// null.
        /// </summary>
        private static string String(int index, int offset, int len)
        {
            string str = System.Text.Encoding.UTF8.GetString(stringBytes, offset, len);
            cachedStrings[index] = str;
            return str;
        }

        /// <summary>
        /// Each getter hard-codes a slice that starts where the previous one ends: 0 + 41 = 41, 41
        /// + 37 = 78, and so on up to 607 + 27 = 634. Changing the length of one string means
        /// shifting the offsets of all later getters and changing the cache size.
        /// </summary>
        public static string GetString0() { return cachedStrings[0] ?? String(0, 0, 41); }
        public static string GetString1() { return cachedStrings[1] ?? String(1, 41, 37); }
        public static string GetString2() { return cachedStrings[2] ?? String(2, 78, 41); }
        public static string GetString3() { return cachedStrings[3] ?? String(3, 119, 51); }
        public static string GetString4() { return cachedStrings[4] ?? String(4, 170, 38); }
        public static string GetString5() { return cachedStrings[5] ?? String(5, 208, 54); }
        public static string GetString6() { return cachedStrings[6] ?? String(6, 262, 37); }
        public static string GetString7() { return cachedStrings[7] ?? String(7, 299, 44); }
        public static string GetString8() { return cachedStrings[8] ?? String(8, 343, 49); }
        public static string GetString9() { return cachedStrings[9] ?? String(9, 392, 30); }
        public static string GetString10() { return cachedStrings[10] ?? String(10, 422, 36); }
        public static string GetString11() { return cachedStrings[11] ?? String(11, 458, 48); }
        public static string GetString12() { return cachedStrings[12] ?? String(12, 506, 38); }
        public static string GetString13() { return cachedStrings[13] ?? String(13, 544, 63); }
        public static string GetString14() { return cachedStrings[14] ?? String(14, 607, 27); }

        /// <summary>
        /// Allocates one cache slot per getter, 15 in all. A GetString method added later also
        /// needs its index to fit here.
        /// </summary>
        static StringResources()
        {
            cachedStrings = new string[15];
            stringBytes = new byte[] { 227, 197, 216, 220, 218, 143, 233, 130, 246, 131, 195, 212, 212, 209, 193, 133, 217, 212, 205, 213, 218, 152, 210, 201, 146, 209, 213, 145, 216, 194, 216, 217, 170, 228, 250, 169, 235, 226, 252, 249, 251, 202, 238, 241, 243, 243, 164, 230, 239, 233, 238, 252, 190, 252, 243, 232, 254, 247, 183, 255, 226, 183, 246, 240, 202, 133, 157, 133, 130, 207, 131, 159, 194, 134, 141, 145, 146, 158, 173, 139, 138, 142, 140, 217, 187, 208, 172, 221, 145, 134, 130, 135, 147, 215, 151, 154, 191, 167, 172, 238, 160, 187, 236, 175, 167, 227, 174, 180, 170, 171, 228, 170, 168, 251, 189, 180, 174, 171, 165, 158, 167, 161, 166, 180, 165, 247, 185, 160, 89, 95, 8, 65, 79, 89, 73, 13, 86, 75, 69, 1, 85, 70, 73, 64, 26, 85, 77, 84, 92, 90, 78, 29, 93, 85, 16, 73, 22, 86, 90, 81, 42, 114, 40, 121, 97, 102, 98, 121, 113, 45, 68, 96, 114, 102, 36, 108, 105, 59, 118, 108, 114, 115, 60, 116, 124, 51, 87, 116, 98, 94, 122, 115, 6, 14, 11, 29, 7, 0, 2, 61, 13, 10, 14, 21, 35, 31, 16, 68, 63, 3, 12, 28, 16, 12, 21, 18, 28, 83, 25, 31, 16, 27, 17, 22, 62, 34, 39, 39, 110, 63, 35, 36, 44, 55, 96, 39, 41, 50, 42, 33, 122, 58, 44, 121, 6, 58, 36, 41, 111, 40, 96, 44, 122, 119, 13, 48, 210, 223, 149, 210, 159, 210, 232, 204, 214, 194, 128, 200, 213, 135, 202, 208, 214, 215, 152, 208, 208, 159, 219, 216, 198, 225, 213, 210, 255, 217, 210, 217, 239, 243, 225, 230, 224, 223, 227, 228, 236, 247, 161, 200, 232, 225, 232, 224, 249, 239, 241, 246, 240, 191, 236, 242, 251, 253, 228, 177, 240, 248, 225, 251, 142, 203, 137, 157, 206, 183, 158, 136, 129, 222, 155, 209, 155, 203, 196, 188, 136, 158, 155, 196, 133, 206, 129, 185, 147, 135, 145, 209, 155, 130, 135, 129, 234, 163, 169, 191, 171, 239, 184, 165, 167, 227, 179, 160, 171, 162, 228, 171, 175, 182, 186, 188, 172, 255, 179, 187, 242, 171, 240, 176, 184, 179, 244, 172, 10, 91, 71, 64, 64, 91, 95, 3, 102, 66, 84, 64, 6, 87, 75, 76, 84, 79, 24, 88, 76, 77, 93, 68, 18, 94, 69, 66, 66, 23, 86, 80, 42, 57, 40, 113, 46, 65, 126, 104, 114, 102, 116, 104, 114, 110, 107, 107, 58, 118, 109, 106, 106, 63, 126, 120, 50, 116, 98, 116, 119, 99, 113, 103, 74, 31, 0, 8, 0, 79, 22, 8, 16, 12, 37, 25, 18, 2, 10, 22, 19, 20, 22, 89, 23, 17, 26, 17, 23, 16, 4, 24, 25, 25, 84, 5, 37, 34, 38, 61, 110, 41, 35, 56, 44, 39, 96, 32, 50, 103, 28, 120, 33, 107, 37, 117, 126, 6, 97, 38, 99, 46, 25, 63, 48, 59, 49, 54, 222, 194, 199, 199, 142, 223, 195, 196, 204, 215, 128, 199, 201, 210, 202, 193, 154, 218, 204, 153, 230, 130, 199, 141, 207, 159, 144, 232, 139, 204, 133, 200, 203, 249, 237, 232, 174, 222, 188, 173, 191, 248, 176, 252, 166, 141, 164, 196, 232, 254, 249, 185, 207, 250, 183, 204, 228, 179, 173, 177, 237, 166, 233, 181, 224, 203, 169, 155, 139, 142, 204, 188, 135, 195, 221, 193, 157, 213, 153, 197, 240, 219, 185, 139, 155, 158, 220, 172, 132, 206, 208, 138, 197, 138, 212, 160, 172, 246, 179, 249, 179, 239, 153, 191, 255, 184, 241, 188, 230, 146, 161, 248, 161, 233, 165, 249, 139, 169, 225, 166, 225, 174 };
            for (int i = 0; i < stringBytes.Length; i++)
            {
                // Each byte is XORed with the low 8 bits of its index and with 0xaa. XOR undoes
                // itself, so a table entry is made by applying the same step to the UTF-8 byte at
                // the same position. The stored table must be left unchanged until this loop has
                // run.
                stringBytes[i] = (byte)(stringBytes[i] ^ i ^ 0xaa);
            }
        }
    }
}
