/*
 * Checks that zero-offset blocks and calibration blocks serialize to fixed-size byte arrays ending
 * in a checksum, read back to the same values, and are rejected when damaged. Zero and Cal build
 * the 5 by 6 fixtures that each test serializes. Crc16 recomputes checksums, so a test can forge a
 * block that passes the checksum check but fails a later one.
 */
using System;
using System.Linq;
using System.Text;
using JALDATIX;
using Xunit;

namespace Tests.Device
{
    public class TMHexBlockTests
    {
        /// <summary>
        /// Looks up the type Acquisition.Crc16 in the assembly that holds TewameterHex and invokes
        /// its static ComputeCrc16 method. If either name is not found, the lookup yields null and
        /// the call throws NullReferenceException.
        /// </summary>
        internal static ushort Crc16(byte[] data) =>
            (ushort)typeof(TewameterHex).Assembly.GetType("Acquisition.Crc16").GetMethod("ComputeCrc16").Invoke(null, new object[] { data });

        internal static ProbeZeroTMHex Zero()
        {
            // Only Toffs[1,2] and rHoffs[4,5] are nonzero, so the round trip can also check that
            // the mirrored cell Toffs[2,1] still reads 0.
            var z = new ProbeZeroTMHex(5, 6) { T_std = 0.25, rH_std = 0.5, TEWL_std = 2, LastZeroOffsetDate = new DateTime(2024, 3, 5, 6, 7, 8, DateTimeKind.Utc) };
            z.Toffs[1, 2] = 0.75;
            z.rHoffs[4, 5] = -1.5;
            return z;
        }

        internal static ProbeCalibrationTMHex Cal()
        {
            var c = new ProbeCalibrationTMHex(5, 6) { rH_uncertainty = 0.5, T_uncertainty = 0.25, EvaluationPosition = 0.125, Diameter = 0.5, Length = 0.75 };
            c.dist[2, 3] = -0.5;
            return c;
        }

        /// <summary>
        /// "123456789" is the usual check input for a CRC, and 0xBB3D is the CRC-16/ARC result for
        /// it.
        /// </summary>
        [Fact]
        public void Crc16_IsArcChecksum() => Assert.Equal(0xBB3D, Crc16(Encoding.ASCII.GetBytes("123456789")));

        [Fact]
        public void ZeroBlock_RoundTrip()
        {
            byte[] data = Zero().Serialize();
            // 4 version + 2 size + 12 spreads + 7 date + 2*30*4 offsets + 2 CRC
            Assert.Equal(267, data.Length);
            // The checksum covers everything before the last two bytes and is stored there, low
            // byte first.
            Assert.Equal(Crc16(data.Take(265).ToArray()), BitConverter.ToUInt16(data, 265));

            var z = ProbeZeroTMHex.ProbeZeroTMHexFromBinary(data);
            // Expecting 0 at Toffs[2,1] shows that rows and columns are not swapped when the block
            // is read.
            Assert.Equal(new double[] { 5, 6, 0.25, 0.5, 2, 0.75, -1.5, 0 }, new double[] { z.nRows, z.nCols, z.T_std, z.rH_std, z.TEWL_std, z.Toffs[1, 2], z.rHoffs[4, 5], z.Toffs[2, 1] });
            Assert.Equal(new DateTime(2024, 3, 5, 6, 7, 8, DateTimeKind.Utc), z.LastZeroOffsetDate);
        }

        [Fact]
        public void CalibrationBlock_RoundTrip()
        {
            byte[] data = Cal().Serialize();
            // 4 version + 2 size + 20 floats + 7 date + 30*4 distances + 2 CRC
            Assert.Equal(155, data.Length);

            var c = ProbeCalibrationTMHex.ProbeCalibrationTMHexFromBinary(data);
            Assert.Equal(new double[] { 5, 6, 0.5, 0.25, 0.125, 0.5, 0.75, -0.5, 0 }, new double[] { c.nRows, c.nCols, c.rH_uncertainty, c.T_uncertainty, c.EvaluationPosition, c.Diameter, c.Length, c.dist[2, 3], c.dist[3, 2] });
            // The fixture sets no calibration date, so the 7 date bytes read back as null.
            Assert.Null(c.LastCalibrationDate);
        }

        [Theory]
        [InlineData(false, "crc", typeof(TewameterHex.TewameterHexCalibrationCorruptException))]
        [InlineData(false, "version", typeof(TewameterHex.TewameterHexCalibrationVersionMissmatchException))]
        [InlineData(false, "short", typeof(TewameterHex.TewameterHexCalibrationCorruptException))]
        [InlineData(false, "length", typeof(TewameterHex.TewameterHexCalibrationCorruptException))]
        [InlineData(true, "crc", typeof(TewameterHex.TewameterHexCalibrationCorruptException))]
        [InlineData(true, "version", typeof(TewameterHex.TewameterHexCalibrationVersionMissmatchException))]
        [InlineData(true, "short", typeof(TewameterHex.TewameterHexCalibrationCorruptException))]
        [InlineData(true, "length", typeof(TewameterHex.TewameterHexCalibrationCorruptException))]
        public void Block_WithFault_Throws(bool calibration, string fault, Type expected)
        {
            byte[] data = calibration ? Cal().Serialize() : Zero().Serialize();
            // Byte 30 lies inside the payload of both blocks, so flipping one bit there breaks the
            // stored checksum.
            if (fault == "crc") data[30] ^= 0x01;
            // 20 bytes is less than the 4 version bytes, 2 size bytes and the first values that
            // follow.
            if (fault == "short") data = data.Take(20).ToArray();
            if (fault == "version" || fault == "length")
            {
                // a valid CRC over version 1.1, or over a block one row short
                if (fault == "version") data[2] = 1; else data[4] = 4;
                ushort crc = Crc16(data.Take(data.Length - 2).ToArray());
                // The checksum is written low byte first, the same order in which the round-trip
                // tests read it.
                data[data.Length - 2] = (byte)crc;
                data[data.Length - 1] = (byte)(crc >> 8);
            }

            Action read = calibration ? () => ProbeCalibrationTMHex.ProbeCalibrationTMHexFromBinary(data) : () => ProbeZeroTMHex.ProbeZeroTMHexFromBinary(data);
            // Record.Exception returns null when nothing is thrown, and IsType then fails. IsType
            // requires the exact exception type, not a subclass.
            Assert.IsType(expected, Record.Exception(read));
        }

        /// <summary>
        /// The result is read back as a 16-bit integer in hundredths: -1.234 gives -123 and 1.235
        /// gives 124.
        /// </summary>
        [Theory]
        [InlineData(-1.234, -123)]
        [InlineData(1.235, 124)]
        public void TwoBytesFromDecimal_RoundsToHundredths(double value, short expected) =>
            Assert.Equal(expected, BitConverter.ToInt16(Util.TwoBytesFromDecimal(value), 0));
    }
}
