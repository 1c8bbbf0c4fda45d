using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using MathNet.Numerics;

namespace AldeNo
{
    /// <summary>
    /// Iterative Huber M-estimate of location and spread; the constructor does all the work and
    /// leaves the results in mu and sigma, which are NaN only when every input is NaN.
    /// </summary>
    public class HuberKEstimator
    {
        /// <summary>
        /// Mean value of the vector z.
        /// </summary>
        public double mu;

        /// <summary>
        /// Scale of the vector z.
        /// </summary>
        public double sigma;

        /// <summary>
        /// Huber tuning constant in the interval (0, inf]. Default 1.34.
        /// </summary>
        private double tuningConstant = 1.34;
        /// <summary>
        /// Counts down once per reweighting pass; because it is an instance field it starts at 20
        /// for each new estimator.
        /// </summary>
        private uint remainingPasses = 20;

        /// <summary>
        /// Huber's t function estimates the location and scale of a sample z using Huber's method.
        /// </summary>
        /// <param name="z"></param>
        /// <param name="AccuracyOfMean"></param>
        /// <param name="ConstantK"></param>
        public HuberKEstimator(Double[] z, Double AccuracyOfMean = 0.0001, double ConstantK = 1.34)
        {
            tuningConstant = ConstantK;

            // Remove NaN-values from input-vector
            Vector<double> vectorZ;
            try
            {
                // A NaN would poison the medians and the weighted sums, so the NaNs are stripped
                // before anything is computed.
                vectorZ = RemoveNaNs(Vector<double>.Build.DenseOfArray(z));
            }
            catch (ArithmeticException) // All vector elements are NaN
            {
                // An all-NaN input yields NaN for both results instead of throwing back to the
                // caller.
                mu = Double.NaN;
                sigma = Double.NaN;
                return;
            }

            // The starting location is the median and the starting spread is the median absolute
            // deviation around it, both robust against outliers.
            var muOld = Statistics.Median(vectorZ);
            var sigma_s = Statistics.Median(vectorZ.Subtract(muOld).PointwiseAbs());
            var sigma_r = sigma_s;

            // 100 times eps as minimum sigma
            if (Math.Abs(sigma_r) < 100 * NumericTools.MatlabEps(sigma_r))
            {
                sigma_r = 1;
            }

            var weights = vectorZ.Subtract(muOld).Divide(sigma_r);

            // Weight maps 0 to 1, so skipping zero entries would leave them at 0 weight; AllowSkip
            // only permits skipping, it does not require it.
            weights.MapInplace(Weight, Zeros.AllowSkip); // Zeros.AllowSkip: zero entries may be skipped

            var sigmanew = sigma_s;
            var munew = muOld;

            do
            {
                muOld = munew;
                // The new location is the weighted mean sum(w*z)/sum(w), with NaN products and
                // weights counted as 0.
                munew = weights.PointwiseMultiply(vectorZ).Map(v => Double.IsNaN(v) ? 0 : v, Zeros.AllowSkip)
                    .Sum() / weights.Map(v => Double.IsNaN(v) ? 0 : v, Zeros.AllowSkip).Sum();
                // The loop stops once the location moves by no more than AccuracyOfMean; sigma then keeps
                // the value from the previous pass.
                if (Math.Abs(munew - muOld) <= AccuracyOfMean)
                {
                    break;
                }

                sigmanew = Statistics.Median(vectorZ.Subtract(munew).PointwiseAbs());
                // When the new spread is near zero the residuals are weighted unscaled rather than
                // divided by that tiny value.
                if (Math.Abs(sigmanew) < 10000 * NumericTools.MatlabEps(sigmanew))
                {
                    weights = vectorZ.Subtract(munew).Map(Weight, Zeros.AllowSkip);
                }
                else
                {
                    weights = vectorZ.Subtract(munew).Divide(sigmanew).Map(Weight, Zeros.AllowSkip);
                }
            } while (--remainingPasses >= 1);

            mu = munew;
            sigma = sigmanew;
        }

        /// <summary>
        /// Huber weight: 1 inside [-tuningConstant, tuningConstant], and tuningConstant/|c| outside
        /// it, so with tuningConstant = 1.34 a residual of 2.68 gets weight 0.5.
        /// </summary>
        private double Weight(double c)
        {
            if (Math.Abs(c) > tuningConstant)
            {
                return Math.Abs(tuningConstant / c);
            }

            if (Math.Abs(c) <= tuningConstant)
            {
                return 1;
            }

            return Double.NaN;
        }

        public class NumericTools
        {
            private NumericTools()
            {
            }

            /// <summary>
            /// Returns the difference between 1 and the smallest value greater than 1 that is representable.
            /// </summary>
            /// <param name="arg"></param>
            /// <returns></returns>
            public static double MatlabEps(double arg = 1d)
            {
                // Adding 1 to the bit pattern gives the next larger double, so the result is the
                // gap to the next representable value above |arg|; for arg = 1 this is 2^-52.
                return BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(Math.Abs(arg)) + 1) -
                       Math.Abs(arg);
            }
        } // End of class NumericTools

        /// <summary>
        /// Removes NaNs from vector z.
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Vector<double> RemoveNaNs(Vector<double> z)
        {
            //  Count the NaNs in the vector
            var numberNans = (int) z.Map(v => Double.IsNaN(v) ? 1d : 0d).Sum();

            // When there are no NaNs the same vector instance is returned, not a copy.
            if (numberNans < 1)
            {
                return z;
            }
            else if (numberNans == z.Count)
            {
                // This exception is the signal the Huber constructor catches to produce NaN
                // results.
                throw new ArithmeticException("All vector elements are NaN.");
            }
            else
            {
                var newVector = Vector<Double>.Build.Dense(z.Count - numberNans);

                int elementsCopied = 0;
                foreach (double element in z)
                {
                    if (!Double.IsNaN(element))
                    {
                        newVector[elementsCopied++] = element;
                    }
                }

                return newVector;
            }
        }

        /// <summary>
        ///  Helper wrapper for the robust poly fit function to pass 2 dimensional matricies
        /// </summary>
        /// <param name="x">The x value matrix. Each column corresponds to a calibrator and the rows are the individual measurements. X and Y must have the same dimensions.</param>
        /// <param name="y">The y value matrix. Each column corresponds to a calibrator and the rows are the individual measurements. X and Y must have the same dimensions.</param>
        /// <param name="degree">The fit degree</param>
        /// <param name="valid">Output vector of bool indicating wether each x value was valid to include</param>
        /// <param name="polynomial">The fit polynomial</param>
        /// <param name="SigmaRes">The Residual Error</param>
        /// <param name="residuals">The residuals of the fit</param>
        public static void RobustPolyFit(Matrix<double> x, Matrix<double> y, int degree,
         out bool[,] valid, out double[] polynomial, out double SigmaRes, out Matrix<double> residuals)
        
        {
            
            // The matrices are flattened column-major, so element (i, j) lands at index j*rows +
            // i; the loop below uses the same mapping to bring the flags back.
            valid = new bool[x.RowCount, x.ColumnCount];
            residuals = null;
            int num_values = x.RowCount;  
            int num_struct = x.ColumnCount;

            double[] XArray = x.ToColumnMajorArray();
            double[] YArray = y.ToColumnMajorArray();

            
            RobustPolyFit(XArray, YArray, degree, out bool[] boolArrayValid, out polynomial, out SigmaRes, out double[] doubleArrayResiduals);

            for (int i = 0; i < num_values; i++)
            {
                for (int j = 0; j < num_struct; j++)
                {
                    valid[i, j] = boolArrayValid[j * num_values + i];
                }
            }

            if (doubleArrayResiduals != null)
            {
                residuals = Matrix<double>.Build.DenseOfColumnMajor(num_values, num_struct, doubleArrayResiduals);
            }
            else //No residuals returned, return NaN
            {
                // Residuals are always filled by the core overload, so this NaN fill is a fallback
                // for a null result.
                residuals = Matrix<double>.Build.Dense(num_values, num_struct, Double.NaN);
            }

        }


        /// <summary>
        /// Core implementation of robust polynomial fit.
        /// </summary>
        /// <param name="x">x values</param>
        /// <param name="y">y values. Should be the same size ad x.</param>
        /// <param name="degree">The fit degree.</param>
        /// <param name="validRes">Bool array that is true for every val that was used in the fit an false otherwise.</param>
        /// <param name="p">The optimal fit parameters.</param>
        /// <param name="SigmaRes">Residual</param>
        /// <param name="residuals">Residuals of the fit.</param>
        public static void RobustPolyFit(double[] x, double[] y, int degree,
            out bool[] validRes, out double[] p, out double SigmaRes, out double[] residuals)
        {
            const int maxIterations = 20;
            const double initialStdDevFactor = 4;
            const double convergeStdDevFactor = 10;
            // All points start as valid, and each pass drops the points whose residual lies
            // outside the Huber-scaled band.
            bool[] validFinal = new bool[x.Length];
            validRes = new bool[x.Length];
            bool[] valids = new bool[x.Length];

            //initialize vars
            for (int i = 0; i < validFinal.Length; i++)
            {
                validFinal[i] = true;
            }

            p = null;
            residuals = null;
            SigmaRes = 0.0;

            // Use std dev of detector as initial std dev factor
            double stdDevFactor = initialStdDevFactor;

            //until we finish doing iterations
            for (int iterCnt = 0; iterCnt < maxIterations; iterCnt++)
            {
                //get vals with valid flag
                double[] xValidsHuber = Enumerable.Range(0, x.Length).Where( c => validFinal[c]).Select(c => x[c]).ToArray();
                double[] yValidsHuber = Enumerable.Range(0, y.Length).Where( c => validFinal[c]).Select(c => y[c]).ToArray();

                // When every point has been rejected the fit cannot go on, so every output is set
                // to NaN or false.
                if (xValidsHuber.Length < 1 || yValidsHuber.Length < 1)
                {
                    Console.WriteLine("RobustPolyFit: xValidsHuber.Length < 1 || yValidsHuber.Length < 1. Invalidating everything and returning");
                    Console.Write("x: ");
                    for (int i = 0; i < x.Length; i++)
                    {
                        Console.Write(x[i] + ", ");
                    }
                    Console.Write("\ny: ");
                    for (int i = 0; i < y.Length; i++)
                    {
                        Console.Write(y[i] + ", ");
                    }
                    Console.WriteLine();
                    for (int i = 0; i < validFinal.Length; i++)
                    {
                        validFinal[i] = false;
                    }
                    SigmaRes = Double.NaN;
                    // This NaN array has degree + 1 entries, as a fitted p has.
                    p = new double[degree + 1];
                    for (int i = 0; i < p.Length; i++)
                    {
                        p[i] = Double.NaN;
                    }
                    residuals = new double[x.Length];
                    for (int i = 0; i < residuals.Length; i++)
                    {
                        residuals[i] = Double.NaN;
                        validRes[i] = false;
                    }
                    return;
                }
                // We know our valids here so compute a linear transform between the valid
                // calibrators before doing polyFit. The offset corresponds to K[1]
                var scale = xValidsHuber.Average();
                var offset = 0.0;
                // x is centred on the mean and divided by its range to keep the fit well
                // conditioned; if all valid x are equal, width is 0 and the normalised values
                // become NaN.
                var width = xValidsHuber.Max() - xValidsHuber.Min();
                // With offset 0 and nScale 1, y is left unchanged in practice.
                var nScale = 1.0;

                //This normalizes X from 0->1 and scales y to be relative to its original spread
                double[] xNormalized = new List<Double>(xValidsHuber).Select(v => (v - scale) / width).ToArray();
                double[] yNormalized = new List<Double>(yValidsHuber).Select(v => (v - offset) / nScale).ToArray();

                double[] coeffsTemp = MathNet.Numerics.Fit.Polynomial(xNormalized, yNormalized, degree);
                residuals = new double[x.Length];

                // Ensure that the polynomial gives back degree+1 coefficients
                if (coeffsTemp.Length < degree)
                {
                    Console.WriteLine($"Polynomial fit returned too few coefficients. Expected {degree}. Zero-padding remaining coefficients...");
                    var coeffsTempTemp = new double[degree + 1];
                    coeffsTemp.CopyTo(coeffsTempTemp, 0);
                    for (int i = coeffsTemp.Length; i < coeffsTempTemp.Length; i++)
                    {
                        coeffsTempTemp[i] = 0;
                    }
                    coeffsTemp = coeffsTempTemp;
                }

                // Undo above and compute 'p' for polyfit
                p = new double[degree + 1];
                // Degrees 1 and 2 are mapped back in closed form; any other degree by Horner's
                // scheme in u = (x - scale)/width.
                if (degree == 2)
                {
                    // Converts coefficients of the normalised variable u = (x - scale)/width back
                    // to x: p2 = c2/w^2, p1 = (c1*w - 2*c2*s)/w^2, p0 = c0 - c1*s/w + c2*s^2/w^2.
                    p[2] = coeffsTemp[2]*nScale/width/width;
                    p[1] = ((coeffsTemp[1])*width - 2*coeffsTemp[2]*scale)*nScale/width/width;
                    p[0] = ((coeffsTemp[0]*width*width -  coeffsTemp[1]*scale*width + coeffsTemp[2]*scale*scale)*nScale + width*width*offset)/width/width;
                }
                else if (degree == 1)
                {
                    p[1] = (coeffsTemp[1]) * nScale / width;
                    p[0] = ((coeffsTemp[0]*width - coeffsTemp[1]*scale)*nScale + width * offset)/width;
                }
                else
                {
                    p[0] = coeffsTemp[degree] * nScale;
                    for (int k = degree - 1; k >= 0; k--)
                    {
                        for (int i = degree; i > 0; i--)
                        {
                            p[i] = (p[i - 1] - scale * p[i]) / width;
                        }
                        p[0] = coeffsTemp[k] * nScale - scale * p[0] / width;
                    }
                    p[0] += offset;
                }


                //go ahead and calculate residuals to speed up future calcs
                for (int i = 0; i < x.Length; i++)
                {
                    // Residuals are computed for every point, including rejected ones, so a
                    // rejected point can come back on a later pass.
                    residuals[i] = Polynomial.Evaluate(x[i], p) - y[i];
                }

                // Use the std. dev. computed by Huber as residual.
                var residualsOfInterest = residuals.Where((v, i) => validFinal[i])
                    .ToArray();
                var huberResults = new HuberKEstimator(residualsOfInterest);
                var Mu_Res = huberResults.mu;
                SigmaRes = huberResults.sigma;

                //Save off old values of valids to test for convergence
                validFinal.CopyTo(valids, 0);
                // validRes reports the mask that was used for this fit, not the one built after
                // it.
                validFinal.CopyTo(validRes, 0);
                //Check to see if stddev is low enough to consider good fit 
                if (SigmaRes > Math.Abs(Mu_Res) / 100000000) // effectively zero (1e8)
                {
                    for (int i = 0; i < valids.Length; i++)
                    {
                        // A point stays valid if |residual| - |mu| is within stdDevFactor times
                        // sigma, plus a small ulp-based margin against rounding ties.
                        validFinal[i] = (Math.Abs(residuals[i]) - Math.Abs(Mu_Res)) <=
                                        SigmaRes * stdDevFactor + 100000 * NumericTools.MatlabEps(SigmaRes * stdDevFactor);
                    }
                }

                // If the stdDevFactor is already the tightenst convergence bound and we're done we're done
                if (stdDevFactor < convergeStdDevFactor && Enumerable.SequenceEqual(validFinal, valids))
                {
                    stdDevFactor = convergeStdDevFactor;
                }
                else if (Math.Abs(stdDevFactor - convergeStdDevFactor) <
                         100 * NumericTools.MatlabEps(stdDevFactor - convergeStdDevFactor))
                {
                    break;
                }
                else
                {
                    // Otherwise the factor rises linearly from 4 toward 10 over the passes, for
                    // example about 4.32 after the first pass.
                    stdDevFactor = initialStdDevFactor + (convergeStdDevFactor - initialStdDevFactor) * (iterCnt + 1) /
                                   (maxIterations - 1);
                }
            }
        }
    }
}
