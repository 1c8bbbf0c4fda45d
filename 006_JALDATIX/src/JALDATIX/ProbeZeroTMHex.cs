/*
 * Reads and writes a versioned binary zero-offset record holding rH_std, T_std and TEWL_std, a
 * date, and two offset matrices that fill the inherited Toffs and rHoffs. The layout is two ushort
 * version numbers, one byte each for rows and columns, three floats, seven date bytes, the full
 * Toffs block, the full rHoffs block, and a CRC16 over everything before it. Each block holds
 * rows×cols floats in column order. ProbeZeroTMHexFromBinary validates length, CRC, version and
 * exact size before decoding, and Serialize writes the same order through GetOffsetData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeNo;
using Acquisition;
using App.Resources;

namespace JALDATIX
{
    public class ProbeZeroTMHex : ProbeCalibrationTM
    {
        public const ushort calVersionMajor = 1;
        public const ushort calVersionMinor = 0;

        /// <summary>
        /// NaN marks a value not loaded yet; ProbeZeroTMHexFromBinary sets all three.
        /// </summary>
        public double T_std = Double.NaN;

        public double rH_std = Double.NaN;

        public double TEWL_std = Double.NaN;

        public DateTime? LastZeroOffsetDate = null;

        public ProbeZeroTMHex()
        {
            // Code reading dist must allow null for this type, since both constructors clear it.
            dist = null; //no geometrical zeroing
        }

        public ProbeZeroTMHex(uint nrows, uint ncols) : base(nrows, ncols)
        {
            dist = null; //no geometrical zeroing
        }

        public static ProbeZeroTMHex ProbeZeroTMHexFromBinary(byte[] data)
        {
            // This 25-byte minimum covers the header, the three floats and the date, but not the
            // CRC.
            if (data.Length < 4 + 1 + 1 + 3 * 4 + 7)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text044());
            // As in the calibration record, the CRC is checked before the version, so damaged data
            // reports corruption first.
            ushort crc_own = Crc16.ComputeCrc16(data.Take(data.Length - 2).ToArray());
            ushort crc_got = BitConverter.ToUInt16(data, data.Length - 2);
            if (crc_own != crc_got)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text045());

            ushort v1 = BitConverter.ToUInt16(data, 0);
            ushort v2 = BitConverter.ToUInt16(data, 2);
            if (v1 != calVersionMajor || v2 != calVersionMinor)
                throw new TewameterHex.TewameterHexCalibrationVersionMissmatchException(v1, v2, calVersionMajor, calVersionMinor);
            ushort iRows = data[4];
            ushort iCols = data[5];
            // Two matrices of rows×cols floats follow the 25 header bytes, then 2 CRC bytes, so a
            // 2×3 record must be 25 + 48 + 2 = 75 bytes.
            if (data.Length != 4 + 1 + 1 + 3 * 4 + 7 + 2 + 2 * iRows * iCols * 4)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text041());
            ProbeZeroTMHex zero;

            zero = new ProbeZeroTMHex(iRows, iCols);

            zero.rH_std = BitConverter.ToSingle(data, 6);
            zero.T_std = BitConverter.ToSingle(data, 10);
            zero.TEWL_std = BitConverter.ToSingle(data, 14);
            zero.LastZeroOffsetDate = Util.BytesToDateTime(data, 18);
            double[,] ox, oy;
            // Matrix data starts at byte 25, right after the date at bytes 18 to 24. The first
            // block becomes Toffs and the second becomes rHoffs.
            OffsetArrayFromBinary(data, iRows, iCols, out ox, out oy, 4 + 1 * 1 + 1 * 1 + 3 * 4 + 7);
            zero.Toffs = ox;
            zero.rHoffs = oy;
            return zero;
        }

        private static void OffsetArrayFromBinary(byte[] data, uint rows, uint cols, out double[,] oX, out double[,] oY, int offset = 0)
        {
            if (data.Length < 8 * rows * cols)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text001());
            oY = new double[rows, cols];
            oX = new double[rows, cols];
            int co = offset;
            // ro starts one whole block after co, and both advance together. With offset 25 and 6
            // elements, X is read from byte 25 and Y from byte 49.
            int ro = offset + (int)(rows * cols) * 4;
            for (uint j = 0; j < cols; j++)
            {
                for (uint i = 0; i < rows; i++)
                {
                    byte[] fx = new byte[4];
                    byte[] fy = new byte[4];
                    Array.Copy(data, co, fx, 0, 4);
                    Array.Copy(data, ro, fy, 0, 4);
                    if (!(BitConverter.IsLittleEndian))
                    {
                        Array.Reverse(fx);
                        Array.Reverse(fy);
                    }
                    oX[i, j] = BitConverter.ToSingle(fx, 0);
                    oY[i, j] = BitConverter.ToSingle(fy, 0);
                    co += 4;
                    ro += 4;
                }
            }
        }

        /// <summary>
        /// Wandelt die Offsetmatrix in ein Binärformat, wie es im Hexsteward verwendet wird.
        /// </summary>
        /// <returns>Die Daten als Byte-Array</returns>
        /// <seealso cref="OffsetArrayFromBinary"/>
        private byte[] GetOffsetData()
        {
            IEnumerable<byte> binDataX = new byte[0];
            IEnumerable<byte> binDataY = new byte[0];

            // Toffs and rHoffs must both be non-null and at least nRows×nCols. The whole X block
            // is emitted before the Y block, in the column order the reader expects.
            for (uint j = 0; j < nCols; j++)
            {
                for (uint i = 0; i < nRows; i++)
                {
                    byte[] flx = BitConverter.GetBytes((float)Toffs[i, j]);
                    byte[] fly = BitConverter.GetBytes((float)rHoffs[i, j]);
                    if (!(BitConverter.IsLittleEndian))
                    {
                        Array.Reverse(flx);
                        Array.Reverse(fly);
                    }
                    binDataX = binDataX.Concat(flx);
                    binDataY = binDataY.Concat(fly);
                }
            }

            return binDataX.Concat(binDataY).ToArray();
        }

        public byte[] Serialize()
        {
            IEnumerable<byte> data;
            data = BitConverter.GetBytes(calVersionMajor);
            data = data.Concat(BitConverter.GetBytes(calVersionMinor));
            // The byte casts keep only the low eight bits, so dimensions above 255 would not
            // survive a round trip.
            data = data.Concat(new byte[] { (byte)nRows });
            data = data.Concat(new byte[] { (byte)nCols });
            data = data.Concat(BitConverter.GetBytes((float)rH_std));
            data = data.Concat(BitConverter.GetBytes((float)T_std));
            data = data.Concat(BitConverter.GetBytes((float)TEWL_std));
            data = data.Concat(Util.DateTimeToBytes(LastZeroOffsetDate));
            data = data.Concat(GetOffsetData());
            // The CRC over all preceding bytes goes last, where ProbeZeroTMHexFromBinary reads it.
            ushort crc = Crc16.ComputeCrc16(data.ToArray());
            data = data.Concat(BitConverter.GetBytes(crc));
            return data.ToArray();
        }
    }

}
