/*
 * Each test writes the text file of one simulated adapter holding a single probe, builds a
 * SimulatedMpa from it and drives the detected probe. A line "cmd = answer" makes the adapter
 * reply to exactly those command bytes with their echo followed by the answer. Several lines for
 * one command answer in turn, the last one repeating. The helpers turn floats, zero runs and
 * calibration blocks into such lines, so each test states the bytes a probe exchanges and checks
 * what the probe class makes of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using JALDATIX;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// TewameterHex readings, zero calibration and blocks (J8) and the other probes' calibration
    /// commands (J9), through the probes DetectProbes makes on a simulated adapter.
    /// </summary>
    [Collection(SimulatedAdapterCollection.Name)]
    public class CalibrationJobTests
    {
        /// <summary>
        /// Two upper-case hex digits per byte, separated by spaces: the same form the adapter uses
        /// for its command keys, so a written command must match byte for byte.
        /// </summary>
        private static string Hex(IEnumerable<byte> bytes) => string.Join(" ", bytes.Select(b => b.ToString("X2")));

        /// <summary>
        /// Four bytes per float from BitConverter, in the machine's byte order.
        /// </summary>
        private static string Floats(params float[] values) => Hex(values.SelectMany(BitConverter.GetBytes));

        private static string Zeros(int count) => Hex(new byte[count]);

        /// <summary>
        /// Assert.Single fails the test unless the probe list holds exactly one probe.
        /// </summary>
        private static Probe Detect(SimulatedMpa sim) => Assert.Single(sim.Mpa.ProbeList);

        /// <summary>A 5x6 grid read (B1 03): column by column, temperatures then humidities.</summary>
        private static string Grid(Func<int, int, float> t, Func<int, int, float> rH)
        {
            // Index w runs down each column: w = 7 is row 2, column 1, so the 30 cells go column
            // by column, 5 rows each.
            var cells = Enumerable.Range(0, 30).Select(w => (row: w % 5, col: w / 5)).ToList();
            // The answer is state 00, then 30 temperatures, then 30 humidities: 60 floats in all.
            return "B1 03 = 00 " + Floats(cells.Select(c => t(c.row, c.col)).Concat(cells.Select(c => rH(c.row, c.col))).ToArray());
        }

        /// <summary>
        /// TMHex 9.9 with sub-version 1.37. With no blocks given the probe reports an empty zero
        /// block, refuses the fresh one the constructor writes (state 40) and is sized by a grid read.
        /// </summary>
        private static List<string> TMHex(params string[] lines)
        {
            // Type 63, serial 12345678 and version byte 99; each selection answers state 00, and
            // the answer 01 25 to B5 0E EE EE is the sub-version.
            var file = new List<string> { "probe 63 12345678 99", "select 00", "B5 0E EE EE = 00 01 25", "B6 = 00" };
            // A test that answers the length query B5 0F itself must bring its own write and grid
            // lines, since these defaults fit only the empty block.
            if (!lines.Any(l => l.StartsWith("B5 0F")))
                file.AddRange(new[] { "B5 0F FF FF = 00 00 00", Write(new ProbeZeroTMHex(5, 6)) + " = 40", Grid((r, c) => 0, (r, c) => 0) });
            // The test's lines follow the defaults, so for a command both answer, such as B1 03,
            // the default grid is used first, by the constructor's sizing read, and the test's
            // grids come after it.
            file.AddRange(lines);
            return file;
        }

        /// <summary>
        /// The exact bytes of a zero-block write; its 0B 01 are the two bytes the length query
        /// returns for a present block.
        /// </summary>
        private static string Write(ProbeZeroTMHex zero) => "B5 11 12 12 0B 01 " + Hex(zero.Serialize());

        [Fact]
        public void TewameterHex_Created_ReadsVersionAndBothBlocks()
        {
            // A present zero block and its contents (B5 0F, B5 10), then the calibration block's
            // answers (B5 11 12 13, B5 11 12 14), built from the reference blocks of
            // TMHexBlockTests.
            using var sim = new SimulatedMpa(TMHex("B5 0F FF FF = 00 0B 01", "B5 10 11 11 = 00 " + Hex(TMHexBlockTests.Zero().Serialize()),
                "B5 11 12 13 = 00 9B 00", "B5 11 12 14 = 00 " + Hex(TMHexBlockTests.Cal().Serialize())));
            var hex = Assert.IsType<TewameterHex>(Detect(sim));

            // Version byte 99 gives 9 and 9; the sub-version answer 01 25 gives 1 and 37.
            Assert.Equal(new byte[] { 9, 9, 1, 37 }, hex.FullVersion);
            Assert.Equal("1.37", hex.Subversion);
            Assert.Equal(new[] { 0.75, -1.5, 2 }, new[] { hex.ZeroOffsets.Toffs[1, 2], hex.ZeroOffsets.rHoffs[4, 5], hex.ZeroOffsets.TEWL_std });
            Assert.Equal(new[] { -0.5, 0.5 }, new[] { hex.CalData.dist[2, 3], hex.CalData.Diameter });
        }

        [Fact]
        public void TewameterHex_WithoutBlocks_FallsBackToNaNCalibration()
        {
            using var sim = new SimulatedMpa(TMHex());
            var hex = (TewameterHex)Detect(sim);

            Assert.Equal(0, hex.ZeroOffsets.Toffs[0, 0]);
            // With an empty zero block, the grid read alone gives the calibration data its 5 by 6
            // size.
            Assert.Equal(new[] { 5u, 6u }, new[] { hex.CalData.nRows, hex.CalData.nCols });
            Assert.True(double.IsNaN(hex.CalData.dist[4, 5]));
        }

        [Fact]
        public void TewameterHex_CorruptTEWLTable_LeavesTheStoredZeroOffsets()
        {
            // a distance of 2 lies outside -1..1; the probe would take a write of fresh offsets
            var cal = TMHexBlockTests.Cal();
            cal.dist[0, 0] = 2;
            using var sim = new SimulatedMpa(TMHex("B5 0F FF FF = 00 0B 01", "B5 10 11 11 = 00 " + Hex(TMHexBlockTests.Zero().Serialize()),
                "B5 11 12 13 = 00 9B 00", "B5 11 12 14 = 00 " + Hex(cal.Serialize()), Write(new ProbeZeroTMHex(5, 6)) + " = 00", Grid((r, c) => 0, (r, c) => 0)));
            var hex = (TewameterHex)Detect(sim);

            // The read block's 0.75 stays, not the zeros of a fresh block, even though the probe
            // would accept that write.
            Assert.Equal(0.75, hex.ZeroOffsets.Toffs[1, 2]);
            // One distance out of range makes the whole table NaN: this cell was -0.5 in the valid
            // block.
            Assert.True(double.IsNaN(hex.CalData.dist[2, 3]));
        }

        [Fact]
        public void TewameterHex_ReadMeasureValue_KeepsTheProbesTEWL()
        {
            // T0..T3 filtered temperature and humidity, main temperature, then TEWL 12.5
            using var sim = new SimulatedMpa(TMHex("B1 = 04 " + Floats(30.5f, 40.5f, 31, 41, 32, 42, 33, 43, 34, 12.5f)));
            var value = (ProbeMeasureValueTMHex)((TewameterHex)Detect(sim)).ReadMeasureValue();

            // TEWL is the tenth float of the B1 answer, taken as sent.
            Assert.Equal(12.5, value.TEWL);
            Assert.True(value.State.isMeasurementOK);
            // Without the raw grid read, the cells hold NaN.
            Assert.True(double.IsNaN(value.GetT(0, 0)));
        }

        [Fact]
        public void TewameterHex_ReadMeasureValueIncludingRawData_MapsTheGrid()
        {
            // cell (row, col) is sent as number col*5+row: temperature w, humidity 100+w
            using var sim = new SimulatedMpa(TMHex("B1 = 00 " + Floats(0, 0, 0, 0, 0, 0, 0, 0, 0, 9.5f), Grid((r, c) => c * 5 + r, (r, c) => 100 + c * 5 + r)));
            var value = (ProbeMeasureValueTMHex)((TewameterHex)Detect(sim)).ReadMeasureValueIncludingRawData();

            // GetT takes (row, col): cell (2, 1) was sent as 1*5+2 = 7 with humidity 107, (4, 5)
            // as 29 and (0, 1) as 5.
            Assert.Equal(new[] { 7.0, 107, 29, 5, 9.5 }, new[] { value.GetT(2, 1), value.GetrH(2, 1), value.GetT(4, 5), value.GetT(0, 1), value.TEWL });
        }

        [Fact]
        public void TewameterHex_ZeroCalibrationCalc_GivesRelativeCellOffsets()
        {
            // Three readings drifting as a whole (30, 31, 32 degrees; 40, 42, 44 %): columns 0-2 run
            // 0.5 degrees warm, the others 0.5 cool; humidity is +1 on cells with even row+col, -1
            // on the others. The probe's TEWL reads 10, 12, 14: Huber mean 12, spread 2.
            var lines = new List<string> { "B1 = 00 " + Floats(30.5f, 0, 0, 0, 0, 0, 0, 0, 0, 10), "B1 = 00 " + Floats(30.5f, 0, 0, 0, 0, 0, 0, 0, 0, 12), "B1 = 00 " + Floats(30.5f, 0, 0, 0, 0, 0, 0, 0, 0, 14) };
            for (int k = 0; k < 3; k++)
                lines.Add(Grid((r, c) => 30 + k + (c < 3 ? 0.5f : -0.5f), (r, c) => 40 + 2 * k + ((r + c) % 2 == 0 ? 1 : -1)));
            using var sim = new SimulatedMpa(TMHex(lines.ToArray()));
            var hex = (TewameterHex)Detect(sim);
            // Each raw read takes the next B1 answer and the next grid in turn.
            var readings = Enumerable.Range(0, 3).Select(i => (ProbeMeasureValueTMHex)hex.ReadMeasureValueIncludingRawData()).ToList();

            var spreads = hex.ZeroCalibrationCalc(readings);

            var z = hex.ZeroOffsets;
            // Each reading's grid averages 30 + k, with half the columns 0.5 above and half 0.5
            // below, so columns 0-2 get +0.5 and columns 3-5 get -0.5.
            Assert.Equal(new[] { 0.5, 0.5, -0.5, -0.5 }, new[] { z.Toffs[0, 0], z.Toffs[4, 2], z.Toffs[0, 3], z.Toffs[4, 5] });
            // 15 cells have an even row + col and 15 an odd one, so the mean is 40 + 2k and the
            // offset is +1 on even cells and -1 on odd ones.
            Assert.Equal(new[] { 1.0, -1, -1, 1 }, new[] { z.rHoffs[0, 0], z.rHoffs[0, 1], z.rHoffs[1, 0], z.rHoffs[4, 4] });
            // Each cell's offset is the same in all three readings, so the T and rH spreads are 0;
            // the TEWL readings 10, 12, 14 give 2.
            Assert.Equal(new[] { 2.0, 0, 0 }, new[] { z.TEWL_std, z.T_std, z.rH_std });
            // The first two returned matrices, added cell by cell, have no cell above 0.
            Assert.Equal(0, spreads[0].Add(spreads[1]).Enumerate().Max());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TewameterHex_WriteCalibrationOffset_WritesTheZeroBlockAndReadsItBack(bool differs)
        {
            var zero = TMHexBlockTests.Zero();
            var stored = TMHexBlockTests.Zero();
            if (differs) stored.Toffs[0, 0] = 0.25;
            // the constructor's two length queries find nothing; the third, after the write, the block
            using var sim = new SimulatedMpa(TMHex("B5 0F FF FF = 00 00 00", "B5 0F FF FF = 00 00 00", "B5 0F FF FF = 00 0B 01",
                Write(new ProbeZeroTMHex(5, 6)) + " = 40", Grid((r, c) => 0, (r, c) => 0), Write(zero) + " = 00", "B5 10 11 11 = 00 " + Hex(stored.Serialize())));
            var hex = (TewameterHex)Detect(sim);

            hex.SetCalibrationData(zero);
            Assert.True(hex.WriteCalibrationDataPending);

            if (differs)
                Assert.Equal(ResourceStrings.Text160(), Assert.Throws<Exception>(() => hex.WriteCalibrationOffset()).Message);
            else
                Assert.False(hex.WriteCalibrationOffset().isError);
        }

        [Theory]
        [InlineData(5)]  // Tewameter
        [InlineData(68)] // TewameterNano
        [InlineData(41)] // TewameterTriple
        [InlineData(54)] // InvitroTewameter
        [InlineData(60)] // TewameterProviskin
        public void TewameterFamily_ZeroOffsets(int typeId)
        {
            // 1234, 100, -1234, -100 hundredths: the first of each pair, then the second
            using var sim = new SimulatedMpa(new[] { $"probe {typeId} 00000001 10", "select 00", "B3 = 00 04", "B3 01 = 00 D2 04 2E FB 64 00 9C FF" });
            // dynamic lets one body call the same methods on five probe classes; the calls bind at
            // run time and fail only then if a member is missing.
            dynamic probe = Detect(sim);

            Assert.Equal(4, ((ProbeState)probe.DoZeroCalibrationOffset()).StateByte);
            // Rounding to 6 places absorbs the binary error of scaling hundredths.
            Assert.Equal(new[] { 12.34, 1, -12.34, -1 }, ((ProbeMeasureValue)probe.ReadZeroOffsets()).Value.Select(v => Math.Round(v, 6)));
        }

        private static TW24 Tw24(SimulatedMpa sim) => Assert.IsType<TW24>(Detect(sim));

        private static string[] Tw24File(params string[] lines) =>
            new[] { "probe 61 ABCDEF01 10", "select 00", "B5 0E EE EE = 00 02 1B" }.Concat(lines).ToArray();

        [Fact]
        public void TW24_CheckAvailableSlots()
        {
            using var sim = new SimulatedMpa(Tw24File("B3 26 = 00 01 00 00 00 00 05"));
            var tw24 = Tw24(sim);
            var slots = new List<bool>();

            Assert.False(tw24.CheckAvailableSlots(ref slots).isError);

            // After state 00 comes one byte per slot; the 01 and the 05 mark slots 0 and 5 as
            // filled.
            Assert.Equal(new[] { true, false, false, false, false, true }, slots);
            // slot i holds sensors 4i..4i+3: A1-D1 and A6-D6
            Assert.Equal(new[] { 0, 1, 2, 3, 20, 21, 22, 23 }, tw24.AvailableSensors.Select(s => (int)s));
        }

        [Fact]
        public void TW24_DoZeroCal_MeasuresThenZeroesTheSensor()
        {
            // sensor B2 (5) goes out as 2 + 5 = 7
            using var sim = new SimulatedMpa(Tw24File("B1 = 00 " + Zeros(48), "B1 03 = 00 " + Zeros(192), "B3 07 = 44"));

            // B1 and B1 03 are answered with zero-filled data, and the answer 44 to B3 07 comes
            // back as the state byte.
            Assert.Equal(0x44, Tw24(sim).DoZeroCal(5).StateByte);
        }

        [Fact]
        public void TW24_ReadZeroOffsets_InSensorOrder()
        {
            // the probe sends slot by slot per position: pair 7 is slot 2's second sensor, B2; 1.50 and -2.50
            var pairs = new byte[96];
            // Pair 7 starts at byte 28: 96 00 is 150 hundredths and 06 FF is -250, both
            // little-endian and signed.
            new byte[] { 0x96, 0x00, 0x06, 0xFF }.CopyTo(pairs, 7 * 4);
            using var sim = new SimulatedMpa(Tw24File("B3 01 = 00 " + Hex(pairs)));

            var offsets = Tw24(sim).ReadZeroOffsets().Value;

            Assert.Equal(1.5, offsets[(int)TW24.Sensor.B2]);
            // The second value of each sensor sits 24 entries after its first.
            Assert.Equal(-2.5, offsets[24 + (int)TW24.Sensor.B2]);
            Assert.Equal(2, offsets.Count(v => v != 0));
        }

        [Fact]
        public void TW24_ReadFWSubVersion()
        {
            using var sim = new SimulatedMpa(Tw24File());
            var tw24 = Tw24(sim);

            Assert.False(tw24.ReadFWSubVersion(out byte sub1, out byte sub2).isError);

            Assert.Equal(new byte[] { 2, 27 }, new[] { sub1, sub2 });
            // FullVersion joins the version byte's digits 1 and 0 with the sub-version's 2 and 27.
            Assert.Equal(new byte[] { 1, 0, 2, 27 }, tw24.FullVersion);
        }

        [Fact]
        public void Phmeter_WriteCalibration_SendsHundredthsAndReadsTenths()
        {
            // pH 10 goes out as 1000 (E8 03); the probe answers state 00, then 10.0 and 7.0
            using var sim = new SimulatedMpa(new[] { "probe 3 00000003 10", "select 00", "B2 E8 03 = 00 64 00 46 00" });
            var result = ((Phmeter)Detect(sim)).WriteCalibration(10);

            Assert.False(result.State.isError);
            // The answer's 64 00 and 46 00 are 100 and 70 tenths.
            Assert.Equal(new[] { 10.0, 7.0 }, result.Value);
        }

        [Fact]
        public void ThermoHygrometer_ReadAirPressure()
        {
            // version 5.0 has a barometer; 10132500 in ten-thousandths of hPa
            using var sim = new SimulatedMpa(new[] { "probe 18 00000018 50", "select 00", "B5 1B 1C 23 = 00 " + Floats(10132500) });
            var thermoHygrometer = (ThermoHygrometer)Detect(sim);

            Assert.False(thermoHygrometer.ReadAirPressure().isError);
            // 10132500 is exact as a float and divided by 10000 gives 1013.25 hPa.
            Assert.Equal(1013.25, thermoHygrometer.AirPressure);
        }

        [Fact]
        public void ColorimeterFlex_WriteCalibrationOffset_SendsTheZeroOffsetAndKeepsTheResults()
        {
            // X -1.234 goes out rounded to -1.23 (-123: 85 FF), Y 2.5 (FA 00), Z 0.5 (32 00), after
            // the UTC time stamp; the probe answers state 00, X/Y/Z before (-1.00, 2.00, 0.50), six
            // raw values, X/Y/Z after (-1.23, 2.50, 0.50), twelve more and two flags.
            string answer = "00 9C FF C8 00 32 00 " + Zeros(12) + " 85 FF FA 00 32 00 " + Zeros(24) + " 01 01";
            var now = DateTime.UtcNow;
            var lines = new List<string> { "probe 71 00000071 25", "select 00", "B4 0B 05 = 00" };
            // The command carries a UTC stamp taken at write time and keys must match exactly, so
            // the file answers the stamps of six consecutive seconds around now.
            for (int s = -1; s < 5; s++)
                lines.Add("CB " + Hex(Util.DateTimeToBytes(now.AddSeconds(s))) + " 85 FF FA 00 32 00 = " + answer);
            using var sim = new SimulatedMpa(lines);
            var flex = (ColorimeterFlex)Detect(sim);

            flex.SetZeroOffset(-1.234, 2.5, 0.5, 1);
            Assert.False(flex.WriteCalibrationOffset().isError);

            var z = flex.ZeroOffsets;
            // The before values come from the answer's first three words, the after values from
            // the three that follow the twelve raw bytes.
            Assert.Equal(new[] { -1.0, 2, 0.5, -1.23, 2.5, 0.5 }, new[] { z.XValueBeforeZeroCalibration, z.YValueBeforeZeroCalibration, z.ZValueBeforeZeroCalibration, z.XValueAfterZeroCalibration, z.YValueAfterZeroCalibration, z.ZValueAfterZeroCalibration });
            Assert.NotNull(z.LastZeroOffsetDate);
        }

        [Fact]
        public void ColorimeterFlex_SetHead_GivesTheProbesState()
        {
            using var sim = new SimulatedMpa(new[] { "probe 71 00000071 25", "select 00", "B4 07 01 = 40 00", "B4 07 02 = 04 00" });
            var flex = (ColorimeterFlex)Detect(sim);

            // Answer state 40 counts as an error, the same byte the TMHex probe gives when
            // refusing a write.
            Assert.True(flex.SetCylinderHead().isError);
            Assert.Equal(4, flex.SetConeHead().StateByte);
        }
    }
}
