/*
 * Checks HuberKEstimator's robust mean mu and spread sigma on small samples. It also checks
 * RobustPolyFit in its matrix form, with a per-cell valid mask and residuals, and in its array
 * form, against values that can be worked out by hand.
 */
using System.Linq;
using AldeNo;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Tests.AldeNo
{
    public class HuberKEstimatorTests
    {
        [Fact]
        public void OutlierBarelyMovesTheRobustMean()
        {
            // median 3, MAD 1; clipped residuals -1.34, -1, 0, 1, 1.34 balance, so mu stays 3
            var h = new HuberKEstimator(new double[] { 1, 2, 3, 4, 100 }, AccuracyOfMean: 1e-4, ConstantK: 1.34);
            Assert.Equal(3, h.mu, 12);
            Assert.Equal(1, h.sigma, 12);
        }

        [Fact]
        public void NaNsAreDroppedAndAllNaNGivesNaN()
        {
            var h = new HuberKEstimator(new[] { 1, double.NaN, 2, 3, 4, 5 });
            // With the NaN dropped the data are 1..5: median 3, and the absolute deviations 2, 1,
            // 0, 1, 2 have median 1. The residuals are symmetric, so mu stays 3 and sigma is 1.
            Assert.Equal(3, h.mu, 12);
            Assert.Equal(1, h.sigma, 12);
            var none = new HuberKEstimator(new[] { double.NaN, double.NaN });
            // An all-NaN sample leaves nothing to estimate; both results come out NaN rather than
            // throwing.
            Assert.True(double.IsNaN(none.mu));
            Assert.True(double.IsNaN(none.sigma));
        }

        [Fact]
        public void RobustPolyFitRejectsTheOutlier()
        {
            // y = 1 + 2x with one wild point at x = 3, as two calibrator columns
            var x = Matrix<double>.Build.DenseOfArray(new double[,] { { 0, 3 }, { 1, 4 }, { 2, 5 } });
            var y = Matrix<double>.Build.DenseOfArray(new double[,] { { 1, 50 }, { 3, 9 }, { 5, 11 } });
            HuberKEstimator.RobustPolyFit(x, y, 1, out bool[,] valid, out double[] p, out double sigma, out Matrix<double> residuals);
            // p lists coefficients lowest order first: p[0] is the intercept, p[1] the slope.
            Assert.Equal(1, p[0], 9);
            Assert.Equal(2, p[1], 9);
            // The mask has the shape of y; only the point x = 3, y = 50 is rejected.
            Assert.Equal(new[,] { { true, false }, { true, true }, { true, true } }, valid);
            // The residual is the fitted value minus the reading: 1 + 2 * 3 = 7, and 7 - 50 = -43.
            Assert.Equal(-43, residuals[0, 1], 9);
        }

        [Fact]
        public void RobustPolyFitMapsBackOtherDegrees()
        {
            // y = 1 + x^3 +- 0.1 as a cubic, all points kept; y = 1, 2, 3 as a constant (their mean)
            double[] x = { 0, 1, 2, 3, 4, 5, 6, 7 }, y = x.Select(v => 1 + v * v * v + (v % 2 == 0 ? 0.1 : -0.1)).ToArray();
            HuberKEstimator.RobustPolyFit(x, y, 3, out _, out double[] p, out _, out _);
            Assert.Equal(MathNet.Numerics.Fit.Polynomial(x, y, 3).Select(c => System.Math.Round(c, 9)), p.Select(c => System.Math.Round(c, 9)));
            HuberKEstimator.RobustPolyFit(new double[] { 0, 1, 2 }, new double[] { 1, 2, 3 }, 0, out _, out p, out _, out _);
            // With degree 0, p holds exactly one coefficient, or Single would throw.
            Assert.Equal(2, p.Single(), 9);
        }

        [Fact]
        public void RobustPolyFitWithNoPointsGivesNaN()
        {
            HuberKEstimator.RobustPolyFit(new double[0], new double[0], 2, out bool[] valid, out double[] p, out double sigma, out double[] residuals);
            Assert.True(double.IsNaN(sigma));
            // Even with no points, p has degree + 1 entries, here 3.
            Assert.Equal(3, p.Length);
            Assert.True(double.IsNaN(p[0]));
        }
    }
}
