using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JALDATIX;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// J5 (suction measurement with StartPolling) and J6 (StartMPACTPolling) on simulated adapters.
    /// Events are logged as short texts so a whole run is compared at once.
    /// </summary>
    [Collection(SimulatedAdapterCollection.Name)]
    public class CutoAndMpactTests
    {
        private readonly List<string> log = new List<string>();

        // J5: Cutometer (type 4) and AirControl (type 12) polled with StartPolling. The baseline
        // readings are skipped (state 00), 1000, then 2125 repeating: (1000 + 8 * 2125) / 9 / 1000
        // = 2. Frames: B3, ms lo/hi, pressure/2, state, stretch lo/hi; B4 ends the run; a stray
        // byte between frames is passed over. No baseline reading OK (state 00) fails the run.
        [Theory]
        [InlineData("02 00 00", "04", "B3 64 00 64 04 DC 05 B3 C8 00 96 04 C4 09 B4 00", "Cuto Start 2|Cuto 100 200 1.5|Cuto 200 300 2.5|Cuto End")]
        [InlineData("02 00 00", "04", "B3 64 00 64 04 DC 05 00 B3 C8 00 96 04 C4 09 B4 00", "Cuto Start 2|Cuto 100 200 1.5|Cuto 200 300 2.5|Cuto End")]
        [InlineData("02 00 00", "04", "B3 64 00 64 04 FF FF B3 C8 00 96 04 C4 09 B4 00", "Cuto Start 2|Cuto Failure")]
        [InlineData("02 00 00", "00", "B4 00", "Cuto Failure")]
        [InlineData("02 40 00", "04", "B4 00", "Error 10")]
        public void StartPolling_ReedSwitchChange_RunsSuctionMeasurement(string cutoSelect, string state, string frames, string expected)
        {
            Run($@"
probe 4 04000001 10
select {cutoSelect}
B2 = 00
B3 = 00 00 00
B3 = {state} E8 03
B3 = {state} 4D 08
B4 =
B6 = 0A
B6 = 0B
probe 12 0C000001 10
select 00
B2 01 01 C8 2C 01 2C 01 = 00 {frames}", m => m.StartPolling(), expected.Split('|').Last());

            Assert.Equal(expected, Logged());
        }

        // J6: the timed runs have the hub to themselves: the Meibometer starts only after the
        // sebum End. Sebumeter (2): StartMPACTPolling(2) gives MaxTicks 2, value 0x00A0 = 160. Meibometer (33): the result is
        // the largest tick reading. Without an air box no CutoDual and no baseline seeking.
        [Fact]
        public void StartMPACTPolling_SebumThenMeibometerRun()
        {
            var mpa = Run(@"
probe 2 02000001 10
select 02 08 08 00
B2 = 00
B1 = 04 A0 00
probe 33 21000001 10
select 02 00 00 00 02 00
B2 = 00
B1 = 04 64 00
B1 = 04 2C 01
B1 = 04 C8 00", m =>
            {
                m.StartMPACTPolling(2);
            }, "Meibo End 0  300");

            Assert.False(mpa.IsCutoDualAvailable);
            Assert.Equal("Sebum Start 0/2 |Sebum Tick 1/2 |Sebum Tick 2/2 |Sebum End 0/2 160|" +
                "Meibo Start 0  0|Meibo Tick 1 100 0|Meibo Tick 2 300 0|Meibo Tick 3 200 0|Meibo End 0  300", Logged());
        }

        // J6: a Cutometer (4, version 2.2: its B8 reply gives diameter 0x55 / 10 = 8.5) with an air box (17). Its pressure request: the box reads 0x64 * 2 =
        // 200 below the 300 asked, opens a valve until it reads 300. The CutoDual run: baseline
        // (1000 + 9 * 2000) / 10 / 1000 = 1.9; frames B3, test mode lo/hi, repeats (sent doubled),
        // state, pressure lo/hi (/1000; test mode 0 gives the baseline), 0xFFFF marks failure.
        // Close vents the box from 300 to 0. A stray byte between frames is passed over; no
        // baseline reading OK (state 00) fails the run.
        [Theory]
        [InlineData("04", "B3 01 00 02 04 DC 05 B3 00 00 03 04 00 00 B4 00", "Cuto Start 1.9|Cuto 1 4 1.5|Cuto 0 6 1.9|Cuto End")]
        [InlineData("04", "B3 01 00 02 04 DC 05 00 B3 00 00 03 04 00 00 B4 00", "Cuto Start 1.9|Cuto 1 4 1.5|Cuto 0 6 1.9|Cuto End")]
        [InlineData("04", "B3 01 00 02 04 FF FF B3 00 00 03 04 00 00 B4 00", "Cuto Start 1.9|Cuto Failure")]
        [InlineData("00", "B4 00", "Cuto Failure")]
        public void StartMPACTPolling_CutoDualThroughAirBox(string state, string frames, string expected)
        {
            var mpa = Run($@"
probe 4 04000001 22
select 00
B8 = 00 00 00 55 E8 07 03 0F 0A 14 1E
B1 = 04 E8 03
B0 = 00
B2 = 00
B3 = {state} E8 03
B3 = {state} D0 07
B4 =
probe 17 11000001 10
select 04
B1 = 00 64
B1 = 00 96
B1 = 00 96
B1 = 00 00
B4 01 = 00
B4 = 00
B5 = 00
B5 01 = 00
B5 03 = 00
B2 01 01 96 64 00 64 00 = 00 {frames}", m =>
            {
                var cuto = m.ProbeList.OfType<Cutometer>().Single();
                cuto.RequestSetPressure = true;
                cuto.RequestStartMeasurement = true;
                m.StartMPACTPolling(30);
            }, expected.Split('|').Last());

            Assert.True(mpa.IsCutoDualAvailable);
            Assert.Equal(8.5, mpa.ProbeList.OfType<Cutometer>().Single().Diameter);
            Assert.Equal(expected, Logged("Cuto"));
            Assert.Equal("Offset 1", Logged("Offset").Split('|')[0]);
            Assert.Equal("Box MeasureValues 200|Box MeasureValues 300|Box End 300|Box MeasureValues 300|Box MeasureValues 0|Box End 0", Logged("Box"));
        }

        // J6: ColorimeterFlex (71) requests and a Frictiometer (24) speed request and run. The
        // zero-offset write carries the current UTC time, so the file answers it for each second
        // of the run: values /100, then the probe's verdicts (before 00 although inside the band,
        // after 01 although Z is outside). The friction speed 300 goes out clamped to FF.
        [Fact]
        public void StartMPACTPolling_ColorimeterFlexAndFrictiometerRequests()
        {
            string Zeros(int n) => string.Concat(Enumerable.Repeat(" 00", n));
            var writes = string.Concat(Enumerable.Range(-2, 33).Select(k => DateTime.UtcNow.AddSeconds(k)).Select(t =>
                $"\nCB {t.Year & 0xFF:X2} {t.Year >> 8:X2} {t.Month:X2} {t.Day:X2} {t.Hour:X2} {t.Minute:X2} {t.Second:X2} 64 00 C8 00 2C 01 = " +
                $"00 6E 00 D2 00 36 01{Zeros(12)} 64 00 C8 00 F4 01{Zeros(12)} 0A 00{Zeros(10)} 00 01"));
            var mpa = Run($@"
probe 71 47000001 25
select 00
B4 0B 05 = 00
B3 07 = 00 01
B3 07 = 00 02
B8 ={Zeros(45)}
B8 = 2C 10 F4 01{Zeros(32)} FF FF E8 07 03 0F 0A 14 1E
B3 05 = 00 E8 07 03 0F 0A 14 1E{Zeros(7)}
B4 07 02 = 00 00{writes}
probe 24 18000001 10
select 02 02 00
B2 FF = 00
B1 = 04 2C 01
B3 = 00", m =>
            {
                var flex = m.ProbeList.OfType<ColorimeterFlex>().Single();
                flex.SetZeroOffset(1.0, 2.0, 3.0, 0.5);
                flex.WriteCalibrationDataPending = flex.IsSetConeHeadPending = flex.IsReadCalibrationDataPending = true;
                var f = m.ProbeList.OfType<Frictiometer>().Single();
                f.MotorSpeed = 300;
                f.SetSpeedPending = true;
                m.StartMPACTPolling(30);
            }, "71 Head changed", "24 ended");
            var cfp = mpa.ProbeList.OfType<ColorimeterFlex>().Single();
            var friction = mpa.ProbeList.OfType<Frictiometer>().Single();

            Assert.Equal("24 300|71 Head changed|24 ended", Logged());
            Assert.False(cfp.WriteCalibrationDataPending || cfp.IsReadCalibrationDataPending || cfp.IsReadHeadTypePending || friction.SetSpeedPending);
            Assert.True(cfp.IsConeHeadMounted);
            var date = new DateTime(2024, 3, 15, 10, 20, 30);
            Assert.Equal(new DateTime?[] { date, null }, new[] { cfp.LastDateZeroOffsetCheckCalCone, cfp.LastDateZeroOffsetCheckCalCylinder }); // cone date first
            var cal = cfp.CalibrationData;
            Assert.Equal((44u, 16u, 500.0, -1.0, date), (cal.DEC_44, cal.LED_Brightness, cal.Offset_X, cal.ZZ_Factor, cal.LastCalibrationDate.Value));
            var z = cfp.ZeroOffsets;
            Assert.Equal((1.1, 2.1, 5.0, 0.1, false, true), (z.XValueBeforeZeroCalibration, z.YValueBeforeZeroCalibration,
                z.ZValueAfterZeroCalibration, z.DiffXBeforeZeroCalibration, z.IsResultBeforeZeroOffsetOK, z.IsResultAfterZeroOffsetOK));
        }

        private void Log(FormattableString line)
        {
            lock (log) log.Add(FormattableString.Invariant(line));
        }

        private string Logged(string prefix = "")
        {
            lock (log) return string.Join("|", log.Where(l => l.StartsWith(prefix)));
        }

        private SimulatedMpa Open(string adapter)
        {
            var sim = new SimulatedMpa(adapter.Split('\n'));
            var b = sim.Broadcast;
            b.CutoMeasurement += (s, e) =>
            {
                if (e.step == CutometerMeasurementEventArgs.StepType.Start) Log($"Cuto Start {e.offset}");
                else if (e.step == CutometerMeasurementEventArgs.StepType.MeasureValues) Log($"Cuto {e.counter} {e.pressure} {e.value}");
                else if (e.step == CutometerMeasurementEventArgs.StepType.OffsetUpdate) Log($"Offset {e.offset}");
                else Log($"Cuto {e.step}");
            };
            b.ProbeError += (s, e) => Log($"Error {e.Error.ErrorCode}");
            b.AirBoxMeasurement += (s, e) => Log($"Box {e.step} {e.pressure}");
            b.SebumMeasurement += (s, e) => Log($"Sebum {e.step} {e.tickCounter}/{e.maxTicks} {e.measureValue?.Value[0]}");
            b.MeibometerMeasurement += (s, e) => Log($"Meibo {e.step} {e.tickCounter} {e.measureValue?.Value[0]} {e.MeasurementResult}");
            b.ProbeMeasurement += (s, e) => Log($"{e.Probe.TypeId} {e.MeasureValue.Value[0]}");
            b.ContinuousMeasurementEnded += (s, e) => Log($"{e.Probe.TypeId} ended");
            b.SimpleMessageEx += (s, e) => Log($"{e.Probe.TypeId} {e.Message}");
            b.CriticalMessage += (s, e) => Log($"Critical {e.Ex.Message}");
            return sim;
        }

        /// <summary>
        /// Opens the adapter, starts it, waits (5 s at most) until each of the lines is logged, then
        /// closes it (with an air box, Close seeks the baseline pressure).
        /// </summary>
        private JALDATIX.MPA Run(string adapter, Action<JALDATIX.MPA> start, params string[] lines)
        {
            using (var sim = Open(adapter))
            {
                start(sim.Mpa);
                var end = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < end && !lines.All(l => Logged().Split('|').Contains(l)))
                    Thread.Sleep(20);
                return sim.Mpa;
            }
        }
    }
}
