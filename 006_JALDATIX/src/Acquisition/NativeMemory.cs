/*
 * Copies unmanaged memory at a pointer into managed arrays and reads the bytes as a GUID, a list
 * of UTF-16 strings, a UTC FILETIME or a binary security descriptor; all readers but the FILETIME
 * one copy through CopyFromPointer at offset zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Acquisition {
    internal static class NativeMemory
    {
        public static byte[] CopyFromPointer(IntPtr source, int startIndex, int length)
        {
            byte[] buffer = new byte[length];
            // startIndex is an offset into the new array, not into the source, so startIndex plus
            // length must not exceed length.
            Marshal.Copy(source, buffer, startIndex, length);
            return buffer;
        }
        public static byte[] ReadBytes(IntPtr source, int length) {
            return CopyFromPointer(source, 0, length);
        }

        public static Guid ReadGuid(IntPtr source, int length)
        {
            byte[] buffer = CopyFromPointer(source, 0, length);
            // The Guid constructor needs exactly 16 bytes, so length must be 16.
            return new Guid(buffer);
        }

        public static string[] ReadMultiString(IntPtr source, int length)
        {
            byte[] buffer = CopyFromPointer(source, 0, length);
            string strData = Encoding.Unicode.GetString(buffer, 0, length);
            List<string> strList = new List<string>();
            int idx = 0;
            int next = strData.IndexOf('\u0000', idx);
            // Splitting stops at the first empty string or when no further NUL follows, so
            // "a\0bc\0\0" yields ["a", "bc"] and text after the last NUL is dropped.
            while (next > idx)
            {
                strList.Add(strData.Substring(idx, next - idx));
                idx = next + 1;
                next = strData.IndexOf('\u0000', idx);
            }
            return strList.ToArray();
        }

        public static DateTime ReadFileTimeUtc(IntPtr source)
        {
            long ft = System.Runtime.InteropServices.Marshal.ReadInt64(source);
            return DateTime.FromFileTimeUtc(ft);
        }

        public static RawSecurityDescriptor ReadSecurityDescriptor(IntPtr source, int length)
        {
            byte[] descBytes = CopyFromPointer(source, 0, length);
            return new RawSecurityDescriptor(descBytes, 0);
        }
    }
}
