/*
 * Checks the static conversion helpers of Colormeter, Thermometer and Tewameter against fixed
 * inputs. Each test calls one helper and compares its out value or return value with the expected
 * result, either exactly or to a set number of decimal places.
 */
using JALDATIX;
using Xunit;

namespace Tests.Device
{
    /// <summary>J11: colour, temperature and sweat-loss conversions.</summary>
    public class ConversionTests
    {
        [Theory]
        [InlineData(20, 30, 10, 61.65, -37.32, 43.65)]
        [InlineData(0.5, 0.5, 0.5, 4.52, 1.01, 0.64)] // below 216/24389: the linear part
        public void XYZ2Lab(double x, double y, double z, double l, double a, double b)
        {
            Colormeter.XYZ2Lab(x, y, z, out var L, out var A, out var B);

            // The tuple comparison is exact, so the test passes only if the helper's L*, a*, b*
            // equal these two-decimal numbers exactly.
            Assert.Equal((l, a, b), (L, A, B));
        }

        [Theory]
        [InlineData(20, 30, 10, 104, 164, 67)]
        [InlineData(0, 0, 0, 0, 0, 0)]
        public void XYZ2RGB(double x, double y, double z, double r, double g, double b)
        {
            Colormeter.XYZ2RGB(x, y, z, out var R, out var G, out var B);

            // This comparison is also exact, so R, G and B must come out as these whole numbers.
            Assert.Equal((r, g, b), (R, G, B));
        }

        [Theory]
        [InlineData(60, 10, 45)]
        [InlineData(60, -5, 89.427061)] // b below 0.1 taken as 0.1: atan(100)
        public void LAB2ITA(double l, double b, double expected)
        {
            Colormeter.LAB2ITA(l, b, out var ita);

            // Compared to six decimal places, since atan(100) in degrees has no short exact form.
            Assert.Equal(expected, ita, 6);
        }

        [Theory]
        [InlineData(37, 98.6)]
        public void CelsiusToFahrenheit(double celsius, double expected)
        {
            Thermometer.CelsiusToFahrenheit(celsius, out var fahrenheit);

            // Compared to nine decimal places, since 37 * 9 / 5 + 32 may differ from 98.6 in its
            // last bits.
            Assert.Equal(expected, fahrenheit, 9);
        }

        [Theory]
        [InlineData(new[] { 2.0, 4, 6 }, 8.0 / 3600 * 3)] // trapezoids 3 + 5
        [InlineData(new[] { 5.0 }, 5.0 / 3600)] // one sample taken as it is
        [InlineData(new double[0], 0)]
        public void GetSSWLPerSec(double[] samples, double expected)
        {
            // Compared to twelve decimal places, so rounding in the division by 3600 does not fail
            // the test.
            Assert.Equal(expected, Tewameter.GetSSWLPerSec(samples), 12);
        }
    }
}
