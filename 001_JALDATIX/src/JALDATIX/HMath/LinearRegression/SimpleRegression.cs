using System.Linq;
using MathNet.Numerics;

namespace JALDATIX.HMath.LinearRegression
{
    /// <summary>
    /// Ordinary least-squares line y = intercept + slope * x, with its R².
    /// </summary>
    public static class SimpleRegression
    {
        public static void Fit(double[] x, double[] y, out double rSquared, out double intercept, out double slope)
        {
            var line = MathNet.Numerics.Fit.Line(x, y);
            intercept = line.Item1;
            slope = line.Item2;
            var a = intercept;
            var b = slope;
            rSquared = GoodnessOfFit.RSquared(x.Select(v => a + b * v), y);
        }
    }
}
