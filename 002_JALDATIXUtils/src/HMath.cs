using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace JALDATIX.Utils
{
    /// <summary>
    /// Mathematical functions and operations with matrices
    /// </summary>
    public class HMath
    {
        /// <summary>
        /// Sorting a vector of real numbers (IN PLACE)
        /// </summary>
        /// <param name="x">Vector of numbers</param>
        static public void QuickSort(ref double[] x)
        {
            // Empty arrays are left alone. The ref is never reassigned, so the caller's own array
            // is sorted.
            if (x.Length > 0) QuickSortRange(x, 0, x.Length - 1);
        }
        /// <summary>
        /// Вспомогательная рекурсивная функция для сортировки вектора по алгоритму быстрой сортировки
        /// </summary>
        /// <param name="x">Сортируемый вектор</param>
        /// <param name="left">Левый конец рекурсивного подъема подвектора, инициализация 0</param>
        /// <param name="right">Правый конец рекурсивного подъема подвектора, инициализация — последний элемент x</param>
        static internal void QuickSortRange(double[] x, int left, int right)
        {
            int i = left, j = right;
            double tmp;

            // Pivot is the middle element, e.g. left 0 and right 5 pick index 2.
            double pivot = x[(left + right) / 2];

            /* partition */
            while (i <= j)
            {
                while (x[i] < pivot && i < right) i++;
                while (pivot < x[j] && j > left) j--;
                // Swap while the scans have not crossed. Stepping both indices after each swap
                // keeps the loop moving even when both values equal the pivot.
                if (i <= j)
                {
                    tmp = x[i];
                    x[i] = x[j];
                    x[j] = tmp;
                    i++;
                    j--;
                }
            }
            /* recursion */
            if (left < j)
                QuickSortRange(x, left, j);
            // After partitioning, [left, j] holds values no greater than the pivot and [i, right]
            // values no smaller. Ranges of one element are not recursed into.
            if (i < right)
                QuickSortRange(x, i, right);
        }

        /// <summary>
        /// Проверяет является ли вектор отсортированным
        /// </summary>
        /// <param name="arr">Проверяемый вектор</param>
        /// <returns>true - если вектор отсортирован</returns>
        static public bool IsSorted(double[] arr)
        {
            // Checks non-decreasing order, so equal neighbours count as sorted. Empty and
            // single-element arrays return true.
            for (int i = 1; i < arr.Length; i++)
            {
                if (arr[i - 1] > arr[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Вычисляет максимальное число среди аргументов [.Net 3.5]
        /// </summary>
        /// <param name="args">Набор значений</param>
        /// <returns>Максимальное число</returns>
        static public double? Max(params double?[] args)
        {
            // Null arguments are ignored. If every argument is null, or there are none, the result
            // is null. E.g. Max(3, null, 7) = 7.
            var values = args
                .Where(c => c.HasValue)
                .Select(c => c.Value);
            if (values.Any())
            {
                return values.Max();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Вычисляет минимальное число среди аргументов [.Net 3.5]
        /// </summary>
        /// <param name="args">Набор значений</param>
        /// <returns>Минимальное число</returns>
        static public double? Min(params double?[] args)
        {
            // Null arguments are ignored. If every argument is null, or there are none, the result
            // is null.
            var values = args
                .Where(c => c.HasValue)
                .Select(c => c.Value);
            if (values.Any())
            {
                return values.Min();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Ограничивает число диапазоном [min;max]
        /// </summary>
        /// <param name="val">Число</param>
        /// <param name="min">Минимальное число</param>
        /// <param name="max">Максимальное число</param>
        /// <returns>Число, ограниченное диапазоном [min;max]</returns>
        static public double Saturate(double val, double min, double max)
        {
            // min is tested first. If min > max, values below min give min and all others give
            // max. E.g. Saturate(5, 0, 3) = 3.
            if (val < min) return min;
            if (val > max) return max;
            return val;
        }
        /// <summary>
        /// Вычисляет среднее значение по массиву
        /// </summary>
        /// <param name="data">Массив</param>
        /// <returns>Среднее значение</returns>
        static public double Mean(double[] data)
        {
            double sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                sum += data[i];
            }
            // An empty array gives 0/0 = NaN rather than an exception.
            return sum / (1.0 * data.Length);
        }

        /// <summary>
        /// Calculate n points on ellipse
        /// </summary>
        /// <param name="count">Count points</param>
        /// <param name="center">Center ellips</param>
        /// <param name="radius">Radius ellipse (width/2,height/2)</param>
        static public List<PointF> EllipsePoints(int count, PointF center, SizeF radius)
        {
            // Points are spaced by 2π/count, starting at angle 0 (center.X + radius.Width,
            // center.Y). The start is not repeated at the end. count 4 gives angles 0°, 90°, 180°,
            // 270°. count 0 gives an empty list. A negative count makes Enumerable.Range throw.
            return Enumerable.Range(0, count)
                .Select(i => new PointF(center.X + radius.Width * (float)(Math.Cos(2 * Math.PI * i / count)),
                    center.Y + radius.Height * (float)(Math.Sin(2 * Math.PI * i / count))))
                .ToList();
        }

        /// <summary>
        /// Calculate quadratic interpolation
        /// </summary>
        /// <param name="x1">Argument for first point (P = (x1,y1), x1 != x2)</param>
        /// <param name="y1">Value for first point</param>
        /// <param name="x2">Argument for second point (Q = (x2,y2), x1 != x2)</param>
        /// <param name="y2">Value for second point</param>
        /// <param name="x">Argument for interpolation</param>
        /// <returns>Y value for x</returns>
        static public float QuadraticInterpolation(float x1, float y1, float x2, float y2, float x)
        {
            // Fits y = a·x² + b, with no linear term, so the curve is symmetric about x = 0. It
            // needs x1² ≠ x2², so also x1 ≠ -x2. E.g. (1,2) and (2,5) give a = 1, b = 1, and x = 3
            // gives 10. Float division by zero yields Infinity or NaN, not an exception.
            float a = (y1 - y2) / (x1 * x1 - x2 * x2);
            float b = y1 - a * x1 * x1;
            return a * x * x + b;
        }

        /// <summary>
        /// Calculate linear interpolation of vectors (x,y) for array of values xval
        /// </summary>
        /// <param name="x">Array of arguments</param>
        /// <param name="y">Array of values</param>
        /// <param name="xval">Argument for interpolate</param>
        /// <returns>Value of xval</returns>
        static public double LinearInterpolation(double[] x, double[] y, double xval)
        {
            double r = 0;
            // x must be ascending. An xval outside [x[0], x[last]] returns 0, as do arrays with
            // fewer than two points. The loop does not stop at a match, so at a shared knot the
            // later segment wins. E.g. x {0,10}, y {0,100}, xval 2.5 gives 25.
            for (int i = 0; i < x.Length - 1; i++)
            {
                if (xval >= x[i] && xval <= x[i + 1])
                {
                    r = y[i] + (xval - x[i]) * (y[i + 1] - y[i]) / (x[i + 1] - x[i]);
                }
            }
            return r;
        }

        /// <summary>
        /// Calculate linear interpolate of vectors (x,y) for array of values xvals
        /// </summary>
        /// <param name="x">Array of arguments</param>
        /// <param name="y">Array of values</param>
        /// <param name="xvals">Array of arguments for interpolate</param>
        /// <returns>Array of values xvals in (x,y)</returns>
        static public double[] LinearInterpolation(double[] x, double[] y, double[] xvals)
        {
            double[] r = new double[xvals.Length];
            for (int i = 0; i < xvals.Length; i++)
            {
                r[i] = LinearInterpolation(x, y, xvals[i]);
            }
            return r;
        }

        /// <summary>
        /// Calculate linear interpolation of vectors (x,y) for (x)
        /// </summary>
        /// <param name="x1">Argument for first point (P = (x1,y1), x1 != x2)</param>
        /// <param name="y1">Value for first point</param>
        /// <param name="x2">Argument for second point (Q = (x2,y2), x1 != x2)</param>
        /// <param name="y2">Value for second point</param>
        /// <param name="x">Argument for interpolate</param>
        /// <returns>Value of x</returns>
        static public float LinearInterpolation(float x1, float y1, float x2, float y2, float x)
        {
            // Computed in float. x1 == x2 gives Infinity or NaN.
            return (float)(y1 + (x - x1) * (y2 - y1) / (x2 - x1));
        }

        /// <summary>
        /// Calculate linear interpolation of vectors (x,y) for (x)
        /// </summary>
        /// <param name="x1">Argument for first point (P = (x1,y1), x1 != x2)</param>
        /// <param name="y1">Value for first point</param>
        /// <param name="x2">Argument for second point (Q = (x2,y2), x1 != x2)</param>
        /// <param name="y2">Value for second point</param>
        /// <param name="x">Argument for interpolate</param>
        /// <returns>Value of x</returns>
        static public double LinearInterpolation(double x1, double y1, double x2, double y2, double x)
        {
            return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }

        static public int LinearInterpolation(int x1, int y1, int x2, int y2, int x)
        {
            // Integer arithmetic. The product is formed before the division, which truncates
            // toward zero. E.g. (0,0) to (3,10) at x = 1 gives 10/3 = 3. x1 == x2 throws
            // DivideByZeroException.
            return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }

        static public double LagrangeInterpolation(double[] x, double[] y, double xval)
        {
            double result = 0;
            double temp = y[0];
            // Sums y[i] times the Lagrange basis product, giving the polynomial of degree
            // x.Length-1 through every point. x values must be distinct. E.g. points (0,1), (1,3),
            // (2,7) fit x²+x+1, so xval 3 gives 13.
            for (int i = 0; i < x.Length; i++)
            {
                temp = y[i];
                for (int j = 0; j < x.Length; j++)
                    if (i != j) temp *= (xval - x[j]) / (x[i] - x[j]);
                result += temp;
            }
            return result;
        }

        /// <summary>
        /// Calculation of y = f(x) for values x (xinterp) by Lagrange`s interpolation method
        /// </summary>
        /// <param name="x">Array of values argument</param>
        /// <param name="y">Array of values</param>
        /// <param name="xvals">Array of argumets for interpolation</param>
        /// <returns>Array of values in (x,y) for xvals</returns>
        static public double[] LagrangeInterpolation(double[] x, double[] y, double[] xvals)
        {
            double[] result = new double[xvals.Length];
            for (int i = 0; i < xvals.Length; i++)
            {
                result[i] = LagrangeInterpolation(x, y, xvals[i]);
            }
            return result;
        }

        /// <summary>
        /// Generate grid on interval [Min,Max] with N steps
        /// </summary>
        /// <param name="Min">Min value for interval</param>
        /// <param name="Max">Max value for interval</param>
        /// <param name="NumberSteps">Number steps in grid</param>
        /// <returns>Array of values with size NumberSteps</returns>
        static public double[] LinearInterpolation(double Min, double Max, int NumberSteps)
        {
            double[] result = new double[NumberSteps];
            for (int i = 0; i < NumberSteps; i++)
            {
                // Both ends are included and the step is (Max-Min)/(NumberSteps-1). E.g. (0, 1, 5)
                // gives 0, 0.25, 0.5, 0.75, 1. NumberSteps 1 divides 0 by 0 and yields NaN.
                // NumberSteps 0 gives an empty array.
                result[i] = Min + (Max - Min) * 1.0 * i / (NumberSteps - 1);
            }
            return result;
        }

        /// <summary>
        /// Numerical differentiation with fourth order of truncation error. Expensive calculation
        /// </summary>
        /// <param name="y">Vector of values for argument on interval with uniform step</param>
        /// <param name="i">Position of point on vector</param>
        /// <param name="h">Discretization interval</param>
        /// <returns>First derivative value for vector (x,y) on i-point</returns>
        static public double DerivativeOh4Central1(double[] y, int i, double h)
        {
            // The five-point stencil needs two neighbours on each side, so i must lie in [2,
            // Length-3]. Bad input or h == 0 returns NaN instead of throwing. E.g. y = x² sampled
            // at 0..4 with h 1 gives 4 at i = 2.
            if (y == null || y.Length < 5
                || i < 2 || i > y.Length - 3
                || h == 0)
            {
                return double.NaN;
            }

            return (y[i - 2] - 8.0 * y[i - 1] + 8.0 * y[i + 1] - y[i + 2]) / 12.0 / h;
        }

        /// <summary>
        /// Numerical differentiation with fourth order of truncation error. Expensive calculation
        /// </summary>
        /// <param name="y">Vector of values for argument on interval with uniform step</param>
        /// <param name="i">Position of point on vector</param>
        /// <param name="h">Discretization interval</param>
        /// <returns>Second derivative value for vector (x,y) on i-point</returns>
        static public double DerivativeOh4Central2(double[] y, int i, double h)
        {
            if (y == null || y.Length < 5
                || i < 2 || i > y.Length - 3
                || h == 0)
            {
                return double.NaN;
            }

            // Same rules as the first derivative. For y = x² at 0..4 with h 1, i = 2 gives 2.
            return (-y[i - 2] + 16.0 * y[i - 1] - 30.0 * y[i] + 16.0 * y[i + 1] - y[i + 2]) / 12.0 / h / h;
        }

        /// <summary>
        /// Numerical differentiation with fourth order of truncation error. Expensive calculation
        /// </summary>
        /// <param name="y">Vector of values for argument on interval with uniform step</param>
        /// <param name="i">Position of point on vector</param>
        /// <param name="h">Discretization interval</param>
        /// <returns>Third derivative value for vector (x,y) on i-point</returns>
        static public double DerivativeOh4Central3(double[] y, int i, double h)
        {
            // The seven-point stencil needs three neighbours on each side, so i must lie in [3,
            // Length-4].
            if (y == null || y.Length < 7
                || i < 3 || i > y.Length - 4
                || h == 0)
            {
                return double.NaN;
            }

            // E.g. y = x³ sampled at 0..6 with h 1 gives 6 at i = 3.
            return (y[i - 3] - 8.0 * y[i - 2] + 13.0 * y[i - 1] - 13.0 * y[i + 1] + 8.0 * y[i + 2] - y[i + 3]) / 8.0 / h / h / h;
        }

        /// <summary>
        /// Numerical differentiation with fourth order of truncation error. Expensive calculation
        /// </summary>
        /// <param name="y">Vector of values for argument on interval with uniform step</param>
        /// <param name="i">Position of point on vector</param>
        /// <param name="h">Discretization interval</param>
        /// <returns>Fourth derivative value for vector (x,y) on i-point</returns>
        static public double DerivativeOh4Central4(double[] y, int i, double h)
        {
            // Same index rules as the third derivative: three neighbours on each side.
            if (y == null || y.Length < 7
                || i < 3 || i > y.Length - 4
                || h == 0)
            {
                return double.NaN;
            }

            return (-y[i - 3] + 12.0 * y[i - 2] - 39.0 * y[i - 1] + 56.0 * y[i] - 39.0 * y[i + 1] + 12.0 * y[i + 2] - y[i + 3]) / 6.0 / h / h / h / h;
        }

        /// <summary>
        /// Get bounding box of points list
        /// </summary>
        /// <param name="pointList">List of points</param>
        /// <returns>Bounding box rectangle of list of points</returns>
        static public RectangleF BoundingBox(List<PointF> pointList)
        {
            // Needs a non-empty list. With an empty one the seed extremes end up in the rectangle.
            // Size is max minus min, so points (1,2) and (4,6) give (1,2,3,4), and a single point
            // gives zero size.
            float minX = float.MaxValue, minY = float.MaxValue,
                maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < pointList.Count; i++)
            {
                PointF p = pointList[i];
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }
            return new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Get bounding box of points list
        /// </summary>
        /// <param name="pointList">List of points</param>
        /// <returns>Bounding box rectangle of list of points</returns>
        static public Rectangle BoundingBox(List<Point> pointList)
        {
            // Same as the float version, in int: needs a non-empty list. Size is max minus min.
            int minX = int.MaxValue, minY = int.MaxValue,
                maxX = int.MinValue, maxY = int.MinValue;
            for (int i = 0; i < pointList.Count; i++)
            {
                Point p = pointList[i];
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }
            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Get bounding box of points list
        /// </summary>
        /// <param name="pointList">List of points</param>
        /// <param name="maxSize">MaxSize of box</param>
        /// <returns>Bounding box rectangle of list of points</returns>
        static public Rectangle BoundingBox(List<Point> pointList, Size maxSize)
        {
            int minX = int.MaxValue, minY = int.MaxValue,
                maxX = int.MinValue, maxY = int.MinValue;
            for (int i = 0; i < pointList.Count; i++)
            {
                Point p = pointList[i];
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }
            // Clamping is applied to the extremes after the scan. E.g. x from -5 to 700 with
            // maxSize.Width 640 gives X 0 and Width 640.
            if (minX < 0) minX = 0;
            if (minY < 0) minY = 0;
            if (maxX > maxSize.Width) maxX = maxSize.Width;
            if (maxY > maxSize.Height) maxY = maxSize.Height;
            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Scale points coordinates into discrete space
        /// </summary>
        /// <param name="LinePoints">List of points for converting</param>
        /// <param name="sX">Scaling by X</param>
        /// <param name="sY">Scaling by Y</param>
        /// <returns>Converted (descretized) list of points</returns>
        static public List<Point> ScaleDiscretePointList(List<PointF> LinePoints, int sX, int sY)
        {
            // The int cast truncates toward zero instead of rounding, so 2.9 becomes 2 and -0.5
            // becomes 0.
            return LinePoints.Select(b => new Point((int)(b.X * sX), (int)(b.Y * sY))).ToList();
        }

        /// <summary>
        /// Calculation histogram for dot-boost distribution for image attributes list
        /// </summary>
        /// <param name="data">Images attributes array</param>
        /// <param name="dimension">Length of attributes array</param>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        static public double[,] Histogram(byte[, ,] data, int dimension, int width, int height)
        {
            // 256 rows so each byte value 0..255 indexes its bin directly. data is read as [row,
            // column, channel], and height and width must fit its bounds. Results are raw counts,
            // not normalized.
            double[,] result = new double[256, dimension];
            for (int channel = 0; channel < dimension; channel++)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        result[data[i, j, channel], channel]++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Calculation expectation and standart deviation by histogram for greyscale image
        /// </summary>
        /// <param name="histogram">Histogram for image brightness</param>
        /// <returns>Returns expectation and standart deviation for 0 channel (grey)</returns>
        static public void ExpectationDeviation(double[,] histogram, out double[] expectation, out double[] stdDeviation)
        {
            // Handles every channel, not only channel 0. Values are the bin indices. A channel
            // whose bins sum to 0 gives NaN.
            int bins = histogram.GetLength(0);
            int channels = histogram.GetLength(1);
            expectation = new double[channels];
            stdDeviation = new double[channels];
            double[] totals = new double[channels];
            for (int i = 0; i < channels; i++)
            {
                for (int j = 0; j < bins; j++)
                {
                    totals[i] += histogram[j, i];
                }
            }
            for (int i = 0; i < channels; i++)
            {
                for (int j = 0; j < bins; j++)
                {
                    expectation[i] += 1.0 * j * histogram[j, i] / totals[i];
                }
            }
            for (int i = 0; i < channels; i++)
            {
                for (int j = 0; j < bins; j++)
                {
                    // Population deviation, dividing by the total count. E.g. one count in bin 0
                    // and one in bin 2 give mean 1 and deviation 1.
                    stdDeviation[i] += 1.0 * (j - expectation[i]) * (j - expectation[i]) * 1.0 * histogram[j, i] / totals[i];
                }
                stdDeviation[i] = Math.Sqrt(stdDeviation[i]);
            }
        }

        /// <summary>
        /// Calculation expectation
        /// </summary>
        /// <param name="value">Vector of values</param>
        /// <param name="probability">Probability</param>
        /// <returns>Expectation</returns>
        static public double Expectation(List<double> value, double probability)
        {
            // The same probability weights every value. With p = 1/n this is the plain mean. An
            // empty list gives 0.
            int size = value.Count;
            double exp = 0;

            for (int i = 0; i < size; i++)
            {
                exp += (probability * value[i]);
            }

            return exp;
        }

        /// <summary>
        /// Calculation standart deviation
        /// </summary>
        /// <param name="value">Vector of values</param>
        /// <param name="probability">Probability</param>
        /// <returns>Standart deviation</returns>
        static public double StdDev(List<double> value, double probability)
        {
            // Uses sqrt(E[x²] − E[x]²). E.g. values {1,3} with p 0.5 give M1 5, M 2, result 1.
            double M1 = Expectation(value.Select(c => c * c).ToList(), probability);
            double M = Expectation(value, probability);
            return Math.Sqrt(M1 - M * M);
        }

        /// <summary>
        /// Calculation expectation
        /// </summary>
        /// <param name="value">Vector of values</param>
        /// <param name="probability">Vector of probability</param>
        /// <returns>Expectation</returns>
        static public double Expectation(List<double> value, List<double> probability)
        {
            // probability needs at least value.Count entries. Weights are used as given, so the
            // result is an expectation only when they sum to 1.
            int size = value.Count;
            double exp = 0;

            for (int i = 0; i < size; i++)
            {
                exp += (probability[i] * value[i]);
            }

            return exp;
        }

        /// <summary>
        /// Calculation standart deviation
        /// </summary>
        /// <param name="value">Vector of values</param>
        /// <param name="probability">Vector of probability</param>
        /// <returns>Standart deviation</returns>
        static public double StdDev(List<double> value, List<double> probability)
        {
            double M1 = Expectation(value.Select(c => c * c).ToList(), probability);
            double M = Expectation(value, probability);
            return Math.Sqrt(M1 - M * M);
        }
    }
}
