using System;
using System.Collections.Generic;
using System.Linq;
using JALDATIX.Algorithms.MPA580;
using JALDATIX.Algorithms.MPA580.CutometerModels;
using JALDATIX.Algorithms.MPA580.CutometerParameters;
using Xunit;

namespace Tests.Algorithms
{
    // One class: Cutometer keeps its samples in static fields, so these tests must not run in parallel.
    public class CutometerTests
    {
        // Two cycles of 1 s suction on / 1 s off at 100 Hz; depth (mm) is linear between the knots (s, mm):
        // fast rise (slope 2) to 0.4 at 0.2 s, creep to 0.48 at 1 s, fast fall (slope -2) to 0.08 at 1.2 s,
        // slow fall to 0.04 at 2 s; the second cycle peaks at 0.53 (3 s) and ends at 0.08 (4 s).
        static readonly double[,] Knots = { { 0, 0 }, { 0.2, 0.4 }, { 1, 0.48 }, { 1.2, 0.08 }, { 2, 0.04 }, { 2.2, 0.44 }, { 3, 0.53 }, { 3.2, 0.13 }, { 4, 0.08 } };

        static double Depth(int i)
        {
            double t = i / 100.0;
            int k = 0;
            while (t > Knots[k + 1, 0]) k++;
            return Knots[k, 1] + (Knots[k + 1, 1] - Knots[k, 1]) * (t - Knots[k, 0]) / (Knots[k + 1, 0] - Knots[k, 0]);
        }

        // Pressure 450 while suction is on (on-end sample included), 50 while off.
        static List<CutometerSample> Curve() =>
            Enumerable.Range(0, 401).Select(i => new CutometerSample { Count = i, Depth = Depth(i), Pressure = i % 200 <= 100 ? 450 : 50 }).ToList();

        static List<Depth_Time_Sample> Depths() => Curve().Select(s => new Depth_Time_Sample { Count = s.Count, Depth = s.Depth }).ToList();

        static List<Pressure_Depth_Sample> Pressures(int n = 401) =>
            Curve().Take(n).Select(s => new Pressure_Depth_Sample { Depth = s.Depth, Pressure = s.Pressure }).ToList();

        static Cutometer Make(int repetition = 2) => new Cutometer(Depths(), Pressures(), repetition, 1, 1);

        static void Near(double? actual, double expected) => Assert.Equal(expected, actual.Value, 4);

        // Sums over 0.01 s samples: on phase (samples 0..98) 0.38481; off phase (99..198) 0.110585, from 100: 0.105795.
        // F0 = 1 * 0.48 - 0.38481; F1 = sum - 1 * 0.04.
        static void AssertF(FParameters f, double f1)
        {
            Near(f.ParamF0, 0.0952);
            Near(f.ParamF1, f1);
        }

        // R0 depth at 1 s, R1 at 2 s, R2 = 0.44 / 0.48, R3 highest depth from 1 s on (0.53),
        // R4 = pressure of the last sample at least 0.48 deep (3.02 s, off: 50) / pressure at 1 s (450), R8 = 0.48 - 0.04.
        static void AssertR(RParameters r)
        {
            Near(r.ParamR0, 0.48); Near(r.ParamR1, 0.04); Near(r.ParamR2, 0.917);
            Near(r.ParamR3, 0.53); Near(r.ParamR4, 0.111); Near(r.ParamR8, 0.44);
        }

        [Fact]
        public void Mode1_GivesRFAndQFromTheInflectionPoints()
        {
            var c = Make();
            c.ComputeMode1();
            var q = c.Qparams;
            // Extension line: the rise, depth = 2t, ends at (0.2, 0.4); recovery line: the fall, depth = 2.48 - 2t, ends at (1.2, 0.08).
            Assert.Equal(2, q.CorelineExtC1, 6); Assert.Equal(2.48, q.CorelineRecC0, 6); Assert.Equal(-2, q.CorelineRecC1, 6);
            // Q0 = 1 s * 0.48; area under the off phase 0.056 + 0.048, AreaB = 0.376; AreaBe = 0.4 * (1 - 0.2 / 2) = 0.36.
            Near(q.ParamQ0, 0.48); Near(q.ParamQ1, 0.7833); Near(q.ParamQ2, 0.75); Near(q.ParamQ3, 0.0333);
            var r = c.Rparams;
            Near(r.ParamR0, 0.48); Near(r.ParamR1, 0.04); Near(r.ParamR2, 0.917); Near(r.ParamR3, 0.53); Near(r.ParamR4, 0.08);
            // R5 = (0.48 - 0.08) / 0.4, R6 = (0.48 - 0.4) / 0.4, R7 = 0.4 / 0.48, R9 = 0.53 - 0.48, R10 = 0.08 - 0.04.
            Near(r.ParamR5, 1); Near(r.ParamR6, 0.2); Near(r.ParamR7, 0.833); Near(r.ParamR8, 0.44); Near(r.ParamR9, 0.05); Near(r.ParamR10, 0.04);
            AssertF(c.Fparams, 0.0706);
            Assert.Null(c.Fparams.ParamF2);
        }

        [Fact]
        public void Mode2_GivesRWithPressureRatioAndF()
        {
            var c = Make();
            c.ComputeMode2();
            AssertR(c.Rparams);
            Assert.Null(c.Rparams.ParamR6);
            AssertF(c.Fparams, 0.0706);
        }

        [Fact]
        public void Mode3_GivesR6FromTheExtensionPoint()
        {
            var c = Make();
            c.ComputeMode3();
            AssertR(c.Rparams);
            // Extension point at 0.2 s, depth 0.4: R6 = (0.48 - 0.4) / 0.4.
            Near(c.Rparams.ParamR6, 0.2);
            AssertF(c.Fparams, 0.0658);
        }

        [Fact]
        public void Mode4_GivesR7FromTheRecoveryPoint()
        {
            var c = Make();
            c.ComputeMode4();
            AssertR(c.Rparams);
            // Recovery point depth 0.08: R7 = (0.48 - 0.08) / 0.48.
            Near(c.Rparams.ParamR7, 0.833);
            AssertF(c.Fparams, 0.0658);
        }

        [Fact]
        public void EachInstanceComputesOnItsOwnSamples()
        {
            var c = Make();
            // A second measurement, twice as deep, is taken before the first one computes.
            new Cutometer(Curve().Select(s => new CutometerSample { Count = s.Count, Depth = 2 * s.Depth, Pressure = s.Pressure }).ToList(), 2, 1, 1);
            c.ComputeMode3();
            AssertR(c.Rparams);
        }

        [Fact]
        public void RefusesBadArguments()
        {
            Assert.Throws<ArgumentException>(() => new Cutometer(null, null, 2, 1, 1));
            Assert.Throws<ArgumentException>(() => new Cutometer(new List<Depth_Time_Sample>(), null, 2, 1, 1));
            Assert.Throws<ArgumentException>(() => new Cutometer((IList<CutometerSample>)null, 2, 1, 1));
            Assert.Throws<ArgumentException>(() => new Cutometer(new List<CutometerSample>(), 2, 1, 1));
            // Mode 2 needs as many pressures as depths.
            Assert.Throws<ArgumentException>(() => new Cutometer(Depths(), null, 2, 1, 1).ComputeMode2());
            Assert.Throws<ArgumentException>(() => new Cutometer(Depths(), Pressures(0), 2, 1, 1).ComputeMode2());
            Assert.Throws<ArgumentException>(() => new Cutometer(Depths(), Pressures(400), 2, 1, 1).ComputeMode2());
            // Repetition 0: refused by the F (mode 1) and R (mode 3) parameters.
            Assert.Throws<ArgumentException>(() => Make(0).ComputeMode1());
            Assert.Throws<ArgumentException>(() => Make(0).ComputeMode3());
            // Curves need two rows (time, depth) of the same length.
            foreach (var curve in new[] { new[] { new double[3], new double[2] }, new[] { new double[2], new double[2], new double[2] } })
            {
                Assert.Throws<ArgumentException>(() => new QParameters(curve, 1, 1, 1));
                Assert.Throws<ArgumentException>(() => new FParameters(curve, 1, 1, 1));
                Assert.Throws<ArgumentException>(() => new RParameters(curve, null, 1, 1, 1));
            }
        }
    }
}
