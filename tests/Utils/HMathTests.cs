/*
 * Checks HMath's sorting, mean, standard deviation, finite-difference derivatives, bounding box
 * and linear interpolation on small inputs whose results can be worked out by hand.
 */
using System.Collections.Generic;
using System.Drawing;
using JALDATIX.Utils;
using Xunit;

namespace Tests.Utils
{
    public class HMathTests
    {
        [Fact]
        public void SortsAveragesDifferentiatesAndBoundsPoints()
        {
            double[] x = { 3, 6, 1, 2 };
            HMath.QuickSort(ref x);
            Assert.Equal(new double[] { 1, 2, 3, 6 }, x);
            Assert.True(HMath.IsSorted(x));
            double[] none = { };
            // An empty array must sort without error and stay empty.
            HMath.QuickSort(ref none);
            Assert.Empty(none);
            // The mean of 1, 2, 3 and 6 is 12 / 4 = 3.
            Assert.Equal(3, HMath.Mean(x));
            // values 1 and 3 with probability 0.5 each: E[x^2] = 5, E[x] = 2, sd = 1
            Assert.Equal(1, HMath.StdDev(new List<double> { 1, 3 }, 0.5), 12);
            // y = x^2 sampled at 0..4: y' = 4 and y'' = 2 at x = 2
            double[] y = { 0, 1, 4, 9, 16 };
            // The samples come from a quadratic, so the expected values are exact, and 12 decimal
            // places leave room only for rounding error.
            Assert.Equal(4, HMath.DerivativeOh4Central1(y, 2, 1), 12);
            Assert.Equal(2, HMath.DerivativeOh4Central2(y, 2, 1), 12);
            // The points (1,5) and (3,2) span x from 1 to 3 and y from 2 to 5, which gives a box
            // at (1,2) with width 2 and height 3.
            Assert.Equal(new RectangleF(1, 2, 2, 3), HMath.BoundingBox(new List<PointF> { new PointF(1, 5), new PointF(3, 2) }));
        }

        [Theory]
        [InlineData(0.5, 5)]
        [InlineData(1, 10)]
        [InlineData(2, 30)]   // exactly the last knot
        [InlineData(3, 0)]    // outside the knots
        public void LinearInterpolationOverKnots(double xval, double expected)
        {
            // At 0.5, halfway between 0 and 10, the result is 5. The last knot gives its own
            // value, 30. Past the last knot the result is 0, not an extrapolated value.
            Assert.Equal(expected, HMath.LinearInterpolation(new double[] { 0, 1, 2 }, new double[] { 0, 10, 30 }, xval), 12);
        }

        [Fact]
        public void DerivativesAreNaNWithoutEnoughPoints()
        {
            double[] y = { 0, 1, 4, 9, 16 };
            // Index 1 has only one sample before it, and a step of 0 cannot be divided by. The
            // third derivative at index 3 has only one sample after it. Each case must give NaN.
            Assert.True(double.IsNaN(HMath.DerivativeOh4Central1(y, 1, 1)));
            Assert.True(double.IsNaN(HMath.DerivativeOh4Central1(y, 2, 0)));
            Assert.True(double.IsNaN(HMath.DerivativeOh4Central3(y, 3, 1)));
        }
    }
}
