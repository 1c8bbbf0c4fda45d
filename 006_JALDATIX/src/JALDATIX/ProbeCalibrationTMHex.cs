/*
 * Reads and writes a versioned binary calibration record holding two uncertainties, probe
 * geometry, a calibration date and a distance matrix. The layout is two ushort version numbers,
 * one byte each for rows and columns, five floats, seven date bytes, then the rows×cols matrix
 * floats in column order, and finally a CRC16 over everything before it.
 * ProbeCalibrationTMHexFromBinary checks length, CRC, version and exact size in that order before
 * decoding anything. Serialize emits the same layout, with GetData and DistanceArrayFromBinary as
 * mirror images for the matrix.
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
    public class ProbeCalibrationTMHex : ProbeCalibrationTM
    {
        public const ushort calVersionMajor = 1;
        public const ushort calVersionMinor = 0;

        public double EvaluationPosition = 0.0075;
        public double Diameter = 0.01;
        public double Length = 0.0203;

        public double T_uncertainty = 0;
        public double rH_uncertainty = 0;
        public DateTime? LastCalibrationDate = null;

        public ProbeCalibrationTMHex()
        {
        }

        public ProbeCalibrationTMHex(uint rows, uint cols)
            : base(rows, cols)
        {
        }

        public static ProbeCalibrationTMHex ProbeCalibrationTMHexFromBinary(byte[] data)
        {
            // 35 bytes is the size of a record with an empty matrix: 4 version bytes, 2 dimension
            // bytes, 20 float bytes, 7 date bytes and 2 CRC bytes.
            if (data.Length < 4 + 1 + 1 + 5 * 4 + 7 + 2)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text039());
            // The CRC covers every byte except the final two, which hold the stored value. It is
            // checked before the version, so damaged data is reported as corruption rather than as
            // a version mismatch.
            ushort crc_own = Crc16.ComputeCrc16(data.Take(data.Length - 2).ToArray());
            ushort crc_got = BitConverter.ToUInt16(data, data.Length-2);
            if (crc_own != crc_got)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text040());

            ushort v1 = BitConverter.ToUInt16(data, 0);
            ushort v2 = BitConverter.ToUInt16(data, 2);
            // Only version 1.0 is accepted; any other major or minor number throws with both the
            // found and the supported versions.
            if (v1 != calVersionMajor || v2 != calVersionMinor )
                throw new TewameterHex.TewameterHexCalibrationVersionMissmatchException(v1, v2, calVersionMajor, calVersionMinor);

            ushort iRows = data[4];
            ushort iCols = data[5];
            // Each dimension comes from a single byte, so it is 0 to 255. A 3×2 matrix needs
            // exactly 35 + 24 = 59 bytes.
            if (data.Length != 4 + 1 + 1 + 5 * 4 + 7 + 2 + iRows * iCols * 4)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text041());
            ProbeCalibrationTMHex cal;
            cal = new ProbeCalibrationTMHex(iRows, iCols);
            cal.rH_uncertainty = BitConverter.ToSingle(data, 6);
            cal.T_uncertainty = BitConverter.ToSingle(data, 10);
            cal.EvaluationPosition = BitConverter.ToSingle(data, 14);
            cal.Diameter = BitConverter.ToSingle(data, 18);
            cal.Length = BitConverter.ToSingle(data, 22);

            cal.LastCalibrationDate = Util.BytesToDateTime(data, 26);
            // The matrix starts at byte 33, directly after the seven date bytes at 26 to 32.
            cal.dist = DistanceArrayFromBinary(data, iRows, iCols, 4+ 1*1 + 1 * 1 + 4 * 5 + 7);
            return cal;
        }

        /// <summary>
        /// Belegt die vorhandene Distanzmatrix zeilenweise mit gleichmäßig gestaffelten Abständen.
        /// </summary>
        /// <param name="zOffset">Abstand der ersten Sensorreihe von der Basis ["Length"]</param>
        /// <param name="zDistance">Abstand zwischen den Sensorreihen [m]</param>
        public void SetDefaultDistance(double zOffset, double zDistance)
        {
            // Throws if there are no rows or no columns. Every column of row i gets zOffset +
            // zDistance·i, so zOffset 0.002 and zDistance 0.003 give 0.008 in row 2.
            if (nRows < 1 || nCols < 1)
                throw new TewameterHex.TewameterHexNotCalibratedException(ResourceStrings.Text042());

            for (uint i = 0; i < nRows; i++)
            {
                for (uint j = 0; j < nCols; j++)
                {
                    dist[i, j] = zOffset + zDistance * i;
                }
            }
        }

        public void SetGeometry(double newDiameter, double newLength)
        {
            Diameter = newDiameter;
            Length = newLength;
        }

        /// <summary>
        /// Wandelt die Distanzmatrix in ein Binärformat, wie es im Hexsteward verwendet wird.
        /// </summary>
        /// <returns>Die Daten als Byte-Array</returns>
        /// <seealso cref="DistanceArrayFromBinary"/>
        private byte[] GetData()
        {
            IEnumerable<byte> binData = new byte[0];

            // Columns form the outer loop, so floats are written as (0,0), (1,0) and so on, the
            // order DistanceArrayFromBinary reads. Values are narrowed to float and byte-swapped
            // on big-endian machines, so the matrix is always stored little-endian.
            for (uint j = 0; j < nCols; j++)
            {
                for (uint i = 0; i < nRows; i++)
                {
                    byte[] flt = BitConverter.GetBytes((float)dist[i, j]);
                    if (!(BitConverter.IsLittleEndian))
                    {
                        Array.Reverse(flt);
                    }
                    binData = binData.Concat(flt);
                }
            }

            return binData.ToArray();
        }
        private static double[,] DistanceArrayFromBinary(byte[] data, uint rows, uint cols, int offset = 0)
        {
            if (data.Length < 4 * rows * cols)
                throw new TewameterHex.TewameterHexCalibrationCorruptException(ResourceStrings.Text043());
            double[,] distArr = new double[rows, cols];
            int co = offset;
            for (uint j = 0; j < cols; j++)
            {
                for (uint i = 0; i < rows; i++)
                {
                    byte[] flt = new byte[4];
                    Array.Copy(data, co, flt, 0, 4);
                    if (!(BitConverter.IsLittleEndian))
                    {
                        Array.Reverse(flt);
                    }
                    // Each float widens to double, so a round trip keeps only float precision.
                    distArr[i, j] = BitConverter.ToSingle(flt, 0);
                    co += 4;
                }
            }

            return distArr;
        }

        public byte[] Serialize()
        {
            IEnumerable<byte> data;
            data = BitConverter.GetBytes(calVersionMajor);
            data = data.Concat(BitConverter.GetBytes(calVersionMinor));
            // The byte casts keep only the low eight bits of nRows and nCols, matching the single
            // bytes the reader takes from offsets 4 and 5.
            data = data.Concat(new byte[] { (byte)nRows });
            data = data.Concat(new byte[] { (byte)nCols });
            data = data.Concat(BitConverter.GetBytes((float)rH_uncertainty));
            data = data.Concat(BitConverter.GetBytes((float)T_uncertainty));
            data = data.Concat(BitConverter.GetBytes((float)EvaluationPosition));
            data = data.Concat(BitConverter.GetBytes((float)Diameter));
            data = data.Concat(BitConverter.GetBytes((float)Length));
            data = data.Concat(Util.DateTimeToBytes(LastCalibrationDate));
            data = data.Concat(GetData());
            // The CRC is computed over the assembled bytes and appended last, where the reader
            // looks for it.
            ushort crc = Crc16.ComputeCrc16(data.ToArray());
            data = data.Concat(BitConverter.GetBytes(crc));
            return data.ToArray();
        }
    }
}
