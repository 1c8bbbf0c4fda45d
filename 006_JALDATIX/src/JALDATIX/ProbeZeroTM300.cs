/*
 * Holds zero-offset calibration for a probe: three reference values, the date of the last zeroing,
 * and temperature and humidity offset matrices inherited from ProbeCalibrationTM. Serialize writes
 * a byte block that ProbeZeroTM300FromBinary reads back. The block holds two version ushorts, row
 * and column counts as single bytes, three floats, the date, both offset matrices as column-major
 * floats, and finally a CRC16 over everything before it. Doubles are narrowed to float on the way
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeNo;
using System.Collections;
using App.Resources;

namespace JALDATIX
{
    public class ProbeZeroTM300 : ProbeCalibrationTM
    {
        /// <summary>
        /// These two ushorts form the first four bytes of Serialize output; the reader skips them
        /// and starts at byte 4.
        /// </summary>
        public const ushort calVersionMajor = 1;
        public const ushort calVersionMinor = 0;

        //from TM200 original calibration file
        public double T_std = double.NaN;
        public double rH_std = double.NaN;
        public double TEWL_std = double.NaN;
        //variables for Zeroing
        public DateTime? LastZeroOffsetDate = null;

        /// <summary>
        /// generate an empty dummy
        /// </summary>
        public ProbeZeroTM300() : base()
        {
            dist = null;
        }

        /// <summary>
        /// reserve place for bad cal
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="cols"></param>
        public ProbeZeroTM300(uint rows, uint cols) : base(rows, cols)
        {
            this.dist = null;
        }
        public static ProbeZeroTM300 ProbeZeroTM300FromBinary(byte[] data)
        {
            // The counts are single bytes, matching the byte casts in Serialize, so neither can
            // exceed 255.
            ushort nRows = data[4];
            ushort nCols = data[5];

            ProbeZeroTM300 ret = new ProbeZeroTM300(nRows, nCols);
            // The reader takes rH, T and TEWL at offsets 6, 10 and 14, the same order Serialize
            // writes them.
            ret.rH_std = BitConverter.ToSingle(data, 6);
            ret.T_std = BitConverter.ToSingle(data, 10);
            ret.TEWL_std = BitConverter.ToSingle(data, 14);
            // The date starts at byte 18, and the reader assumes it takes seven bytes.
            ret.LastZeroOffsetDate = Util.BytesToDateTime(data, 6 + 4 + 4 + 4);

            // The matrices start at byte 25, which is 6 + 3 * 4 + 7.
            DoubleArrayFromBinary(data, nRows, nCols, out double[,] toffs, out double[,] rhoffs, 6 + 4 + 4 + 4 + 7);
            ret.Toffs = toffs;
            ret.rHoffs = rhoffs;
            return ret;
        }


        private static void DoubleArrayFromBinary(byte[] adata, uint nRows, uint nCols, out double[,] toffs, out double[,] rhoffs, int offs = 0)
        {
            // The length check counts the header bytes before offs as well as both arrays.
            if (adata.Length < offs + (2 * 4 * nRows * nCols)) throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text001());
            // With 3 rows and 2 columns, the check above needs offs + 48 bytes: 24 for each
            // matrix.
            rhoffs = new double[nRows, nCols];
            toffs = new double[nRows, nCols];

            int soffs = offs;
            // The humidity block starts right after the temperature block, which holds nRows *
            // nCols floats of four bytes each.
            int srhoffs = offs + (int)(nRows * nCols) * 4;

            // The outer loop runs over columns, so consecutive floats fill one column top to
            // bottom; DoubleArrayToBinary writes in this same order.
            for (uint j = 0; j < nCols; j++)
            {

                for (uint i = 0; i < nRows; i++)
                {
                    byte[] tBytes = new byte[4];
                    byte[] rhBytes = new byte[4];
                    Array.Copy(adata, soffs, tBytes, 0, 4);
                    Array.Copy(adata, srhoffs, rhBytes, 0, 4);
                    // Stored floats are little-endian, so on a big-endian host each four-byte
                    // group is reversed before conversion.
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tBytes);
                        Array.Reverse(rhBytes);
                    }

                    toffs[i, j] = BitConverter.ToSingle(tBytes, 0);
                    rhoffs[i, j] = BitConverter.ToSingle(rhBytes, 0);
                    soffs += 4;
                    srhoffs += 4;
                }
            }
        }


        public byte[] Serialize()
        {
            // The field order here must match the offsets read in ProbeZeroTM300FromBinary.
            IEnumerable<byte> tr = new byte[0]
           .Concat(BitConverter.GetBytes(calVersionMajor))
           .Concat(BitConverter.GetBytes(calVersionMinor))
           .Concat(new byte[] { (byte)this.nRows })
           .Concat(new byte[] { (byte)this.nCols })
           .Concat(BitConverter.GetBytes((float)this.rH_std))
           .Concat(BitConverter.GetBytes((float)this.T_std))
           .Concat(BitConverter.GetBytes((float)this.TEWL_std))
           .Concat(Util.DateTimeToBytes(this.LastZeroOffsetDate))
           .Concat(this.DoubleArrayToBinary());

            // The CRC covers every byte written so far and is appended in the machine's byte order
            // as the last two bytes.
            UInt16 crc16 = Acquisition.Crc16.ComputeCrc16(tr.ToArray());
            tr = tr.Concat(BitConverter.GetBytes(crc16));


            return tr.ToArray();

        }


        /// <summary>
        /// Both matrices are collected in the same column-major loop, and the temperature block is
        /// placed before the humidity block, as DoubleArrayFromBinary expects.
        /// </summary>
        private byte[] DoubleArrayToBinary()
        {
            IEnumerable<byte> toffs = new byte[0], rhoffs = new byte[0];
            for (uint j = 0; j < nCols; j++)
            {
                for (uint i = 0; i < nRows; i++)
                {
                    byte[] toffbytes = BitConverter.GetBytes((float)this.Toffs[i, j]);
                    byte[] rhoffbytes = BitConverter.GetBytes((float)this.rHoffs[i, j]);
                    // Bytes are reversed on big-endian hosts so the block is always little-endian.
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(toffbytes);
                        Array.Reverse(rhoffbytes);
                    }

                    toffs = toffs.Concat(toffbytes);
                    rhoffs = rhoffs.Concat(rhoffbytes);

                }
            }
           
            return toffs.Concat(rhoffs).ToArray();
        }
    }
}
