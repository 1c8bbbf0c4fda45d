using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Resources;

namespace JALDATIX
{
    public static class Util
    {
        /// <summary>
        /// Compares two Byte arrays
        /// </summary>
        /// <param name="byteArray_A">Byte array A</param>
        /// <param name="byteArray_B">Byte array B</param>
        /// <returns></returns>
        public static bool ByteArrayCompare(byte[] byteArray_A, byte[] byteArray_B)
        {
            if (byteArray_A.Length != byteArray_B.Length)
                return false;

            for (int index = 0; index < byteArray_A.Length; index++)
                if (byteArray_A[index] != byteArray_B[index])
                    return false;

            return true;
        }

        public static string BufferToString(byte[] Buffer)
        {
            if (Buffer == null) return string.Empty;
            var stringBuilder = new StringBuilder();
            foreach (var b in Buffer)
                stringBuilder.Append(string.Format(ResourceStrings.Text094(), b));
            return stringBuilder.ToString();
        }

        public static string BufferToString(List<byte> Buffer)
        {
            return BufferToString(Buffer.ToArray());
        }

        /// <summary>
        /// True when each byte is the bitwise complement of its partner, e.g. 0x12 with 0xED.
        /// </summary>
        public static bool CollisionCheck(byte lo, byte _lo, byte hi, byte _hi)
        {
            return ((lo ^ _lo) == 0xFF && (hi ^ _hi) == 0xFF);
        }
        #region conversion & calculation

        public static string VersionByteToString(Byte b)
        {
            // The separator is inserted after the first formatted character.
            return b.ToString(ResourceStrings.Text095()).Insert(1, ResourceStrings.Text056());
        }

        /// <summary>
        /// Builds the number from bytes 4, 3, 2, 1, high byte first; byte 0 is ignored. Needs at
        /// least 5 bytes.
        /// </summary>
        public static string FullSerialNumber(Byte[] b)
        {
            var device = b[4].ToString(ResourceStrings.Text095());
            var version = b[3].ToString(ResourceStrings.Text095());
            var number = b[2].ToString(ResourceStrings.Text095()) + b[1].ToString(ResourceStrings.Text095());

            return device + version + number;
        }
        public static bool IsBitSet(byte Byte, int BitIndex)
        {
            return (Byte & (1 << BitIndex)) != 0;
        }

        public static int IntFromTwoByte(byte lo, byte hi)
        {
            // The Int16 cast makes the result signed: 0xFF,0xFF gives -1, not 65535.
            return (Int16)(hi << 8 | lo);
        }

        public static byte[] TwoBytesFromInt(int i)
        {
            var result = new byte[2];
            // Only the low 16 bits are kept; -1 gives FF FF.
            result[0] = (byte)(i & 0x00FF);
            result[1] = (byte)((i & 0xFF00) >> 8);
            return result;
        }

        /// <summary>
        /// Scales by 100 and adds 0.5 before rounding down, so 1.235 becomes 124, 1.234 becomes
        /// 123 and -1.234 becomes -123. Values above 327.67 do not fit in Int16. BitConverter
        /// writes the bytes in machine order.
        /// </summary>
        public static byte[] TwoBytesFromDecimal(double source)
        {
            // Rundungsfehler auf zwei Stellen ⇒ + 0.005 !
            Int16 val = (Int16)Math.Floor((source * 100.0) + 0.5);
            var returnValue = BitConverter.GetBytes(val);


            // Can lose an precision, so the userinterface can be informed wich value was realy used.
            double result = val / 100.0;

            return returnValue;
        }

        public static double LinearInterPolation(double x1, double y1, double x2, double y2, double x)
        {
            // x1 equal to x2 divides by zero, which gives Infinity or NaN for doubles instead of
            // throwing.
            return y1 + ((x - x1) * (y2 - y1)) / (x2 - x1);
        }
        #endregion

        #region alg. helper

        /// <summary>
        /// Limits the value to the range between min and max.
        /// </summary>
        /// <param name="min">Min value</param>
        /// <param name="max">Max value</param>
        /// <param name="val">Input value</param>
        /// <returns></returns>
        public static double Clamp(double min, double max, double val)
        {
            return (val < min) ? min : (val > max) ? max : val;
        }

        /// <summary>
        /// Limits the value to the range between min and max.
        /// </summary>
        /// <param name="min">Min value</param>
        /// <param name="max">Max value</param>
        /// <param name="val">Input value</param>
        /// <returns></returns>
        public static int Clamp(int min, int max, int val)
        {
            return (val < min) ? min : (val > max) ? max : val;
        }

        /// <summary>
        /// Add an IEnumerable<T> to the the end of this <see cref="System.Collections.Generic.Queue{T}"/>.
        /// </summary>
        /// <param name="queue">The <see cref="System.Collections.Generic.Queue{T}"/> this method extends.</param>
        /// <param name="range">The <see cref="IEnumerable{T}"/> holding the elements to add.</param>
        public static void EnqueueRange<T>(this Queue<T> queue, IEnumerable<T> range)
        {
            foreach (var item in range)
                queue.Enqueue(item);
        }

        /// <summary>
        /// Remove count element from the Queue and returns them as a list.
        /// </summary>
        /// <param name="queue">The <see cref="System.Collections.Generic.Queue{T}"/> this method extends.</param>
        /// <param name="count">The count of elements to remove and return.</param>
        /// <returns>A list holding the elements.</returns>
        public static List<T> DequeueRange<T>(this Queue<T> queue, int count)
        {
            var tmp = new List<T>();
            // Throws InvalidOperationException once the queue runs out; elements already taken
            // stay removed.
            for (int i = 0; i < count; i++)
                tmp.Add(queue.Dequeue());
            return tmp;
        }

        #endregion


        #region Conversion of Date & Time
        /// <summary>
        /// Convert a DateTime to a 7-byte UTC date/time representation.
        /// Bytes are ordered year lo/hi, month, day, hour, minute, second (with year LSB first).
        /// </summary>
        /// <param name="val">DateTime value. Can be null, will return all-0xFF bytes.</param>
        /// <returns>7-byte array containing the representing the given time in UTC.</returns>
        public static byte[] DateTimeToBytes(DateTime? val)
        {
            if (!val.HasValue) {
                // 0xFF datetime, as specified in MPA protocol
                return new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            }
            
            // A DateTime of Unspecified kind is treated as local time here.
            var utcTime = val.Value.ToUniversalTime();
        
            // The year is written as two bytes, low byte first on little-endian machines, then one
            // byte each for month, day, hour, minute and second.
            return BitConverter.GetBytes((ushort) utcTime.Year)
                .Concat(new[] { (byte) utcTime.Month })
                .Concat(new[] { (byte) utcTime.Day })
                .Concat(new[] { (byte) utcTime.Hour })
                .Concat(new[] { (byte) utcTime.Minute })
                .Concat(new[] { (byte) utcTime.Second })
                .ToArray();
        }
        
        /// <summary>
        /// Convert a byte stream into a DateTime object.
        /// Bytes are assumed as complying with MPA protocol layout, i.e.:offsset 0,1: year (LSB first);
        /// 2,3,4: month, day, hour; 5,6: minute and second; all in UTC.
        /// Returns value as UTC time.
        /// </summary>
        /// <param name="data">Input data array</param>
        /// <param name="offset">Offset in the array</param>
        /// <returns>Date/Time as UTC value, or null if phisically impossible.</returns>
        public static DateTime? BytesToDateTime(byte[] data, int offset = 0)
        {
            // Needs 7 bytes from offset onwards.
            if(7 > data.Length - offset){
                return null;
            }
            
            int year = BitConverter.ToUInt16(data, offset);
            int month  = data[offset+2];
            int day    = data[offset+3];
            int hour   = data[offset+4];
            int minute = data[offset+5];
            int second = data[offset+6];

            try {
                // Impossible fields such as month 0 or all 0xFF give null, so the null marker from
                // DateTimeToBytes reads back as null.
                return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
            } catch(ArgumentOutOfRangeException) {
                return null;
            } catch(Exception) {
                throw;
            }
        }
        #endregion
    }
}
