/*
 * Tests PredictSkinTemperature on a noisy rise toward 34 °C, fed either all at once or one reading
 * at a time. It also checks the refusal of mismatched or missing input and the sTEWL conversions.
 */
using System;
using System.Linq;
using AldeNo.PredictionTemperature;
using AldeNo.StandardisedTEWL;
using Xunit;

namespace Tests.AldeNo
{
    public class SkinTemperatureTests
    {
        // 30 °C rising toward 34 °C at rate 0.02/s, with +-0.01 alternating noise
        static double Reading(double t, int i) => 30 + 4 * (1 - Math.Exp(-0.02 * t)) + (i % 2 == 0 ? 0.01 : -0.01);

        [Fact]
        public void BulkFitPredictsTheTarget()
        {
            double[] t = Enumerable.Range(1, 20).Select(i => 3.0 * i).ToArray();
            // Select passes each time together with its 0-based index, so the noise alternates,
            // starting at +0.01.
            var p = new PredictSkinTemperature(t, t.Select(Reading).ToArray());
            Assert.Equal(34, p.T1.Single(), 2);
            // nValid shows that all 20 readings were kept for the fit.
            Assert.Equal(20, p.nValid.Single());
        }

        [Fact]
        public void UpsideErrorIsAboveAndDownsideBelowTheTarget()
        {
            double[] t = Enumerable.Range(1, 20).Select(i => 3.0 * i).ToArray();
            var p = new PredictSkinTemperature(t, t.Select(Reading).ToArray());
            // Only signs are checked: each of the four T1Err1 variants is positive and each T1Err2
            // variant is negative.
            Assert.All(new[] { p.T1Err1, p.T1Err1_1, p.T1Err1_2, p.T1Err1_3 }, e => Assert.True(e.Single() > 0));
            Assert.All(new[] { p.T1Err2, p.T1Err2_1, p.T1Err2_2, p.T1Err2_3 }, e => Assert.True(e.Single() < 0));
        }

        [Fact]
        public void StreamingKeepsOnlyTheWindow()
        {
            var p = new PredictSkinTemperature(tau: 0.02, tMax: 30);
            for (int i = 1; i <= 35; i++)
                p.AddValue(2.0 * i, Reading(2.0 * i, i));
            // Of 35 added readings, 26 left an entry in T1; the samples list keeps all 35 but
            // marks only the newest 30 valid.
            Assert.Equal(26, p.T1.Count);
            Assert.Equal(34, p.T1.Last(), 2);
            Assert.Equal(Enumerable.Repeat(false, 5).Concat(Enumerable.Repeat(true, 30)), p.DataSamples.Select(s => s.IsValid));
            Assert.Equal(30, p.nValid.Last());
        }

        [Fact]
        public void BadInputIsRefusedAndFewReadingsAreNotFitted()
        {
            // Time and reading arrays of different lengths, or a null time array, make the
            // constructor throw.
            Assert.Throws<ArgumentException>(() => new PredictSkinTemperature(new double[3], new double[4]));
            Assert.Throws<ArgumentException>(() => new PredictSkinTemperature(null, new double[4]));
            // Two readings are accepted but are too few to fit, so T1 stays null.
            Assert.Null(new PredictSkinTemperature(new double[] { 1, 2 }, new double[] { 30, 31 }).T1);
        }

        [Fact]
        public void StandardisedTewl()
        {
            // D = 2.49e-5 m²/s at 25 °C and 1013 mbar; flux = 3600 * D / 0.01 m * 10 = 89.64
            Assert.Equal(89.64, sTEWL.StandardizedTEWL(0, 0.01, 10, 25, 25, 0), 9);
            // saturated air at 0 °C: 100 * 18.016 / 8.31446 * 6.1078 / 273.15
            Assert.Equal(4.845156293, sTEWL.Rh2Concentration(0, 100), 8);
            // Zero relative humidity gives zero concentration, here at 20 °C.
            Assert.Equal(0, sTEWL.Rh2Concentration(20, 0));
        }
    }
}
