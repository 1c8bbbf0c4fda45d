using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using JALDATIX;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// Detect (J1), poll (J3), sebum (J4) and error texts (J7) on simulated adapters; every value
    /// is the library's own reading of the bytes in the adapter file.
    /// </summary>
    [Collection(SimulatedAdapterCollection.Name)]
    public class DeviceJobTests
    {
        private static readonly string Tw24Version = "B5 0E EE EE = 00 03 04";

        [Fact]
        public void DetectProbes_ListsEachProbeWithItsIdentity()
        {
            using var sim = new SimulatedMpa(new[] {
                "probe 1 00012345 12", "probe 99 0000AAAA 10", "probe 9 00054321 10",
                "probe 61 ABCDEF01 20", Tw24Version, "probe 6 0BADCAFE 25" });
            var probes = sim.Mpa.ProbeList;

            // Type 99 is no probe the Factory makes: it is left out, its address 162 used up.
            Assert.Equal(new[] { typeof(Corneometer), typeof(Thermometer), typeof(TW24), typeof(Mexameter) }, probes.Select(p => p.GetType()));
            Assert.Equal(new[] { ResourceStrings.Text070(), ResourceStrings.Text082(), ResourceStrings.Text089(), ResourceStrings.Text075() }, probes.Select(p => p.Name));
            Assert.Equal(new[] { "1 00012345 1.2 1.2. 161", "9 00054321 1.0 1.0. 163", "61 ABCDEF01 2.0 2.0.3.4 164", "6 0BADCAFE 2.5 2.5. 165" },
                probes.Select(p => $"{p.TypeId} {p.SerialNumber} {p.Version} {p.FullVersion} {p.Address}"));
            Assert.Equal(string.Format(ResourceStrings.Text057(), ResourceStrings.Text070(), 161, 1, "1.2", "00012345"), probes[0].ToString());
        }

        [Fact]
        public void ProbeCommand_AfterClose_FailsInsteadOfHanging()
        {
            using var sim = new SimulatedMpa(new[] { "probe 1 00000001 10", "select 00" });
            var probe = sim.Mpa.ProbeList[0];
            sim.Mpa.Close();

            var select = System.Threading.Tasks.Task.Run(() => probe.SelectProbe());

            var ex = Assert.Throws<AggregateException>(() => select.Wait(10000));
            Assert.StartsWith(ResourceStrings.Text031(), ex.InnerException.Message);
        }

        [Fact]
        public void DetectProbes_AdapterWithoutProbes_GivesEmptyList()
        {
            using var sim = new SimulatedMpa(new[] { "# no probes" });

            Assert.Empty(sim.Mpa.ProbeList);
        }

        // Each probe reports a reed switch change (state 02); answers are the bytes after the echo.
        [Theory]
        [InlineData(1, "10", "B1 = 00 F4 01", new[] { 50.0 })] // Corneometer: 0..1200 onto 0..120
        [InlineData(1, "10", "B1 = 00 14 05", new[] { 120.0 })] // 1300 gives 130, clamped
        [InlineData(3, "10", "B1 = 00 D5 02", new[] { 7.25 })] // Phmeter: hundredths
        [InlineData(6, "10", "B1 = 00 2C 01 FF FF", new[] { 300.0, 0 })] // Mexameter: unscaled here, -1 set to 0
        [InlineData(8, "10", "B1 = 00 8F 19 D2 04 0C FE", new[] { 65.43, 12.34, -5 })] // Colormeter L*, a*, b*
        [InlineData(9, "10", "B1 = 00 42 0E", new[] { 36.5 })] // Thermometer
        [InlineData(18, "21", "B1 = 00 E7 00 C7 01", new[] { 23.1, 45.5 })] // ThermoHygrometer: tenths
        [InlineData(24, "10", "B1 = 00 90 01", new[] { 400.0 })] // Frictiometer
        [InlineData(27, "10", "B1 = 00 64 00 C8 00", new[] { 100.0, 200, 0 })] // Glossymeter, two raw values
        [InlineData(27, "11", "B1 = 00 D2 04 37 02 59 00", new[] { 12.34, 56.7, 0.89 })] // Glossymeter 1.1, three scaled
        [InlineData(65, "10", "B1 = 00 C4 09", new[] { 0.25 })] // Indentometer: 1/10000
        [InlineData(5, "10", "B1 = 00 80 0C 70 17 C6 11 DC 05 C4 09", new[] { 32, 50, 45.5, 15, 25 })] // Tewameter, rH back capped
        [InlineData(68, "10", "B1 = 00 E2 04|B1 03 = 00 A8 11 1C 0C 70 17 B8 0B", new[] { 12.5, 45.2, 31, 50, 30 })] // TewameterNano
        [InlineData(41, "10", "B1 = 00 64 00 C8 00 2C 01|B2 = 00 01 00 02 00 03 00 04 00 05 00 06 00 07 00 08 00 09 00 0A 00 0B 00 0C 00",
            new[] { 1, .01, .02, .03, .04, 2, .05, .06, .07, .08, 3, .09, .10, .11, .12 })] // TewameterTriple
        [InlineData(54, "10", "B1 = 00 D2 04|B2 = 00 E8 03 B8 0B 70 17 28 23", new[] { 12.34, 10, 30, 50, 90 })] // InvitroTewameter, temp capped
        [InlineData(60, "10", "B1 = 00 D2 04|B2 = 00 E8 03 B8 0B 70 17 28 23", new[] { 12.34, 10, 30, 50, 90 })] // TewameterProviskin
        public void Polling_ReadingArrivesAsProbeMeasurement(int typeId, string version, string answers, double[] expected)
        {
            using var sim = new SimulatedMpa(new[] { $"probe {typeId} 00000001 {version}", "select 02" }.Concat(answers.Split('|')));

            var reading = sim.Poll(e => e.Any()).OfType<SimpleProbeMeasureValueEventArgs>().First();

            Assert.Same(sim.Mpa.ProbeList[0], reading.Probe);
            Assert.Equal(expected, reading.MeasureValue.Value.Select(v => Math.Round(v, 6)));
        }

        [Fact]
        public void Polling_Tw24Reading_PutsEachSensorInItsPlace()
        {
            // TEWL of the sensors in the probe's order: 0.01, 0.02, ...; then 96 values 10.00, 10.01, ...
            var tewl = string.Join(" ", Enumerable.Range(1, 24).Select(v => $"{v:X2} 00"));
            var climate = string.Join(" ", Enumerable.Range(1000, 96).Select(v => $"{v & 0xFF:X2} {v >> 8:X2}"));
            using var sim = new SimulatedMpa(new[] { "probe 61 00000001 20", Tw24Version, "select 02", "B1 = 00 " + tewl, "B1 03 = 00 " + climate });

            var value = sim.Poll(e => e.Any()).OfType<SimpleProbeMeasureValueEventArgs>().First().MeasureValue.Value;

            Assert.Equal(120, value.Length);
            // Sensor i goes to 4 * (i % 6) + i / 6: the 2nd to B1 (4), the 7th to B1... A2 (1), the 24th to D6 (23).
            Assert.Equal(new[] { 0.01, 0.02, 0.07, 0.08, 0.24 }, new[] { 0, 4, 1, 5, 23 }.Select(i => Math.Round(value[i], 6)));
            // 24 (T1, rH1) pairs, then 24 (T2, rH2) pairs into the blocks T1, T2, rH1, rH2
            Assert.Equal(new[] { 10.00, 10.48, 10.10, 10.01, 10.49 }, new[] { 24, 48, 29, 72, 96 }.Select(i => Math.Round(value[i], 6)));
        }

        [Theory]
        [InlineData("select 40", "B6 = 0D")] // error bit on selection
        [InlineData("select 02|B1 = 40 F4 01", "B6 = 0D")] // error bit in the reading
        public void Polling_ErrorBit_GivesProbeErrorInstead(string answers, string error)
        {
            using var sim = new SimulatedMpa(new[] { "probe 1 00000001 10", error }.Concat(answers.Split('|')));

            var events = sim.Poll(e => e.Any());

            var probeError = Assert.IsType<ProbeErrorEventArgs>(events.First());
            Assert.Equal(13, probeError.Error.ErrorCode);
            Assert.Equal(ResourceStrings.Text149(), probeError.Error.ErrorMessage);
            Assert.DoesNotContain(events, e => e is SimpleProbeMeasureValueEventArgs);
        }

        [Fact]
        public void Polling_IdleProbe_GivesNoEvent()
        {
            // The Corneometer's reed switch is active but unchanged; the ThermoHygrometer measures
            // continuously, so its readings show the passes went by.
            using var sim = new SimulatedMpa(new[] {
                "probe 1 00000001 10", "select 01", "B1 = 00 F4 01",
                "probe 18 00000002 21", "select 00", "B1 = 00 E7 00 C7 01" });

            var events = sim.Poll(e => e.Count >= 3);

            Assert.Equal(3, events.Count);
            Assert.All(events, e => Assert.IsType<ThermoHygrometer>(((SimpleProbeMeasureValueEventArgs)e).Probe));
        }

        [Fact]
        public void SebumPolling_GivesStartTicksAndEndWithValue()
        {
            using var sim = new SimulatedMpa(new[] { "probe 2 00000001 10", "select 02 08 08 00", "B2 = 00", "B1 = 00 7B 00" });

            var steps = sim.Poll(e => e.OfType<SebumMeasurementEventArgs>().Any(s => s.step == SebumMeasurementEventArgs.StepType.End), 2)
                .Cast<SebumMeasurementEventArgs>().ToList();

            Assert.Equal(new[] { "Start 0 2", "Tick 1 2", "Tick 2 2", "End 0 2" }, steps.Select(s => $"{s.step} {s.tickCounter} {s.maxTicks}"));
            Assert.Equal(new[] { 123.0 }, steps.Last().measureValue.Value);
        }

        [Fact]
        public void ReadError_GivesTheTypesOwnTextsAndTheGenericTextOtherwise()
        {
            var cases = new (int type, byte code, string text)[] {
                (1, 13, ResourceStrings.Text149()), (2, 10, ResourceStrings.Text096()), (3, 16, ResourceStrings.Text180()),
                (6, 10, ResourceStrings.Text181()), (24, 6, ResourceStrings.Text135()), (27, 11, ResourceStrings.Text134()),
                (65, 25, ResourceStrings.Text060()), (5, 14, ResourceStrings.Text144()), (54, 10, ResourceStrings.Text138()),
                (61, 37, ResourceStrings.Text207()), (18, 11, ResourceStrings.Text209()), (9, 2, ResourceStrings.Text060()) };
            // Each probe answers its first error read with the code above, every later one with 99.
            using var sim = new SimulatedMpa(cases.SelectMany((c, i) => new[] {
                $"probe {c.type} {i:X8} 20", Tw24Version, "select 00", $"B6 = {c.code:X2}", "B6 = 63" }));
            Assert.Equal(cases.Select(c => c.type), sim.Mpa.ProbeList.Select(p => p.TypeId));

            foreach (var (probe, c) in sim.Mpa.ProbeList.Zip(cases, (p, c) => (p, c)))
            {
                probe.SelectProbe();
                var own = probe.ReadError();
                var other = probe.ReadError();
                Assert.Equal((c.code, c.text), (own.ErrorCode, own.ErrorMessage));
                Assert.Equal((99, ResourceStrings.Text067()), (other.ErrorCode, other.ErrorMessage));
            }
        }
    }
}
