/*
 * Holds zero-offset calibration for a probe: a temperature matrix, a relative-humidity matrix,
 * three standard deviations and the date of the last zero offset. Serialize writes a version
 * header, the row and column counts, the three values as floats, the date, both matrices and a
 * trailing CRC16. ProbeZeroTMTripleFromBinary reads the same layout back at fixed offsets and
 * takes the matrices from byte 25. Both matrix helpers walk the cells column by column and put all
 * temperature cells before all humidity cells, so their loops must keep the same order.
 */
using AldeNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static JALDATIX.TewameterHex;
using App.Resources;
using Acquisition;

namespace JALDATIX
{
    public class ProbeZeroTMTriple : ProbeCalibrationTM
    {
        public const ushort calVersionMajor = 1;
        public const ushort calVersionMinor = 0;

        public double TemperatureStd = double.NaN;
        public double RelativeHumidityStd = double.NaN;
        public double TEWL_std = double.NaN;
        public DateTime? LastZeroOffsetDate = null;

        public ProbeZeroTMTriple() : base()
        {
            dist = null;
        }

        public ProbeZeroTMTriple(uint rows, uint cols) : base(rows, cols)
        {
            dist = null;
        }
        /// <summary>
        /// Create a ProbeZeroTMTriple Object from binary data
        /// </summary>
        public static  ProbeZeroTMTriple ProbeZeroTMTripleFromBinary(byte[] data)
        {
            // Bytes 0 to 3 hold the two version numbers and are skipped; rows and cols are single
            // bytes, so each is at most 255.
            ushort rows = data[4];
            ushort cols = data[5];


            ProbeZeroTMTriple zero = new ProbeZeroTMTriple(rows, cols);
            zero.RelativeHumidityStd = BitConverter.ToSingle(data, 6);
            zero.TemperatureStd = BitConverter.ToSingle(data, 6 + 4);
            zero.TEWL_std = BitConverter.ToSingle(data, 6 + 4 + 4);
            // The floats fill bytes 6 to 17 and the date starts at 18; reading the matrices from
            // 25 assumes the date block fills bytes 18 to 24.
            zero.LastZeroOffsetDate = Util.BytesToDateTime(data, 6 + 4 + 4 + 4);

            double[,] Ot, OrH;
            BytesToOffsets(data, rows, cols, out Ot, out OrH, 25);
            zero.Toffs = Ot;
            zero.rHoffs = OrH;

            return zero;
        }

        private static void BytesToOffsets(byte[] data, uint rows, uint cols, out double[,] Ot, out double[,] OrH, int startIndex = 0)
        {
            // The check counts the two matrices of 4 bytes per cell and the header before them.
            if(data.Length < startIndex + 8 * rows * cols)
                throw new TewameterHexCalibrationCorruptException(ResourceStrings.Text001());
                
            OrH = new double[rows, cols];
            Ot = new double[rows, cols];
            int tIndex = startIndex;                                                                                  // start of T values
            // Humidity values follow the whole temperature block. For example, rows 2 and cols 3
            // with startIndex 25 put T at bytes 25 to 48 and rH at bytes 49 to 72, and Ot[1,0]
            // comes from bytes 29 to 32.
            int rhIndex = startIndex + (int)(rows * cols) * sizeof(float);                       // start of rH values
            for (uint c = 0; c < cols; ++c)
            {
                for (uint r = 0; r < rows; r++)
                {
                    byte[] tBytes = new byte[4];
                    byte[] rHBytes = new byte[4];
                    System.Array.Copy(data, tIndex, tBytes, 0, 4);
                    System.Array.Copy(data, rhIndex, rHBytes, 0, 4);
                    // Cell bytes are stored little-endian, so they are reversed before conversion
                    // only on a big-endian machine.
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tBytes);
                        Array.Reverse(rHBytes);
                    }

                    Ot[r, c] = BitConverter.ToSingle(tBytes, 0);
                    OrH[r, c] = BitConverter.ToSingle(rHBytes, 0);

                    tIndex += 4; // next position 
                    rhIndex += 4;
                }
            }
        }

        public byte[] Serialize()
        {
            IEnumerable<byte> data = BitConverter.GetBytes(calVersionMajor)
            .Concat(BitConverter.GetBytes(calVersionMinor))
            .Concat(new byte[] { (byte)nRows })
            .Concat(new byte[] { (byte)nCols })
            .Concat(BitConverter.GetBytes((float)RelativeHumidityStd))
            .Concat(BitConverter.GetBytes((float)TemperatureStd))
            .Concat(BitConverter.GetBytes((float)TEWL_std))
            .Concat(Util.DateTimeToBytes(LastZeroOffsetDate))
            .Concat(SerializeMatrices());

            // The CRC covers every byte before it and is appended in the platform byte order that
            // BitConverter uses.
            ushort crc = Crc16.ComputeCrc16(data.ToArray());
            data = data.Concat(BitConverter.GetBytes(crc));
            return data.ToArray();
        }


        private byte[] SerializeMatrices()
        {
            int SizeOfMatrix = (int)(nRows * nCols) * sizeof(float);
            IEnumerable<byte> tempData = new byte[0];
            IEnumerable<byte> rHData = new byte[0];
            //Serialize the matrices t and rH.
            //Read matrix by columns first, then by rows.
            for (uint c = 0; c < nCols; ++c)
            {
                for (uint r = 0; r < nRows; ++r)
                {
                    //taking the bytes of the doubles in the matrices
                    byte[] tempBytes = BitConverter.GetBytes((float)Toffs[r, c]);
                    // Offsets are narrowed from double to float, so any precision beyond single
                    // precision is lost on a round trip.
                    byte[] rHBytes = BitConverter.GetBytes((float)rHoffs[r, c]);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tempBytes);
                        Array.Reverse(rHBytes);
                    }

                    //then we concatenate it to the existing byte stream
                    tempData = tempData.Concat(tempBytes);
                    rHData = rHData.Concat(rHBytes);
                }
            }

            return tempData.Concat(rHData).ToArray();
        }


    }
}
