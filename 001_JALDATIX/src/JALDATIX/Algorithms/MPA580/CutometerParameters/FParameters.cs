using System;
using System.Collections.Generic;
using System.Drawing;
using JALDATIX.Algorithms.MPA580.CutometerModels;
using JALDATIX.HMath;
using Strings;

namespace JALDATIX.Algorithms.MPA580.CutometerParameters
{
    /// <summary>
    ///     A class containing methods for calculating suction curve parameters F0-F4.
    /// </summary>
    public class FParameters
    {
        #region Field

        /// <summary>
        ///     int value contains repetition (suction (On) cycles).
        /// </summary>
        int mRepetition;

        /// <summary>
        ///     int value contains suction (On) seconds.
        /// </summary>
        int mOnTime;

        /// <summary>
        ///     int value contains rest (Off) seconds.
        /// </summary>
        int mOffTime;

        /// <summary>
        ///     int value contains suction (On) 100*Hz.
        /// </summary>
        int mOnSamples;

        /// <summary>
        ///     int value contains rest (Off) 100*Hz.
        /// </summary>
        int mOffSamples;

        /// <summary>
        ///     double 2D-array contains applying curve.
        /// </summary>
        double[][] mCurve;

        /// <summary>
        ///     List of Depth-Time class contains point data model of fitting upper curve.
        /// </summary>
        List<Depth_Time_Sample> mFitUpperCurve;

        /// <summary>
        ///     List of Depth-Time class contains point data model of fitting lower curve.
        /// </summary>
        List<Depth_Time_Sample> mFitLowerCurve;

        /// <summary>
        ///     double value contains F0 parameter.
        /// </summary>
        double? mParamF0;

        /// <summary>
        ///     double value contains F1 parameter.
        /// </summary>
        double? mParamF1;

        /// <summary>
        ///     double value contains F2 parameter.
        /// </summary>
        double? mParamF2;

        /// <summary>
        ///     double value contains F3 parameter.
        /// </summary>
        double? mParamF3;

        /// <summary>
        ///     double value contains F4 parameter.
        /// </summary>
        double? mParamF4;

        /// <summary>
        ///     A const value.
        /// </summary>
        const int ConstValue1 = 30;

        /// <summary>
        ///     A const value.
        /// </summary>
        const int ConstValue2 = 5;

        /// <summary>
        ///     int value contains count of descend Point array.
        /// </summary>
        int sDescendCount;

        /// <summary>
        ///     int value contains count of time Point array.
        /// </summary>
        int sTimeCount;

        /// <summary>
        ///     Point array contains the minimum depth at the end of each rest (Off) phase.
        /// </summary>
        Point[] mPoints_Descend;

        /// <summary>
        ///     Point array contains the depth at the end of each suction (On) phase.
        /// </summary>
        Point[] mPoints_Time;

        /// <summary>
        ///     double value contains coefficient A of fitting upper curve.
        /// </summary>
        double mLineCoefficient_A_Time;

        /// <summary>
        ///     double value contains coefficient B of fitting upper curve.
        /// </summary>
        double mLineCoefficient_B_Time;

        /// <summary>
        ///     double value contains coefficient A of fitting lower curve.
        /// </summary>
        double mLineCoefficient_A_Suction;

        /// <summary>
        ///     double value contains coefficient B of fitting lower curve.
        /// </summary>
        double mLineCoefficient_B_Suction;

        /// <summary>
        ///     bool value check fit.
        /// </summary>
        bool sFitInvalid;

        int mReserved = -1;

        #endregion

        #region Method

        /// <summary>
        ///     Clear lower curve points data list.
        /// </summary>
        private void ClearLowerPointsList()
        {
            mFitLowerCurve.Clear();
        }

        /// <summary>
        ///     Clear suction parameters.
        /// </summary>
        private void ClearMethodParameter()
        {
            ParamF0 = null;
            ParamF1 = null;
            ParamF2 = null;
            ParamF3 = null;
            ParamF4 = null;
        }

        /// <summary>
        ///     Clear upper curve points data list.
        /// </summary>
        private void ClearUpperPointsList()
        {
            mFitUpperCurve.Clear();
        }

        /// <summary>
        ///     Collect the depth points at the end of each suction (On) and rest (Off) phase.
        /// </summary>
        private void GetPointsFirstONDescend()
        {
            // Counts start at 1 because slot 0 is seeded with the first curve sample for both
            // arrays.
            sDescendCount = 1;
            sTimeCount = 1;
            mPoints_Time[0].X = 0;
            // Depths are scaled by 1000 and truncated to int so they fit a System.Drawing.Point.
            // For example, a depth of 0.2345 is stored as 234.
            mPoints_Time[0].Y = (int)(1000 * mCurve[1][0]);
            mPoints_Descend[0].X = 0;
            mPoints_Descend[0].Y = (int)(1000 * mCurve[1][0]);

            int cycle;
            int phaseEnd = 0;
            // The loop starts at 1, so it runs mRepetition - 1 times. Each pass moves phaseEnd forward
            // by one On phase and then by one Off phase. With ontime = offtime = 2, the end points
            // fall on sample indices 199, 399, 599, and so on.
            for (cycle = 1; cycle < mRepetition; cycle++)
            {
                phaseEnd += mOnSamples;
                // X holds the sample index of the last On sample, not a time in seconds.
                mPoints_Time[sTimeCount].X = phaseEnd - 1;
                mPoints_Time[sTimeCount].Y = (int)(1000 * mCurve[1][phaseEnd - 1]);
                // The arrays hold 100 entries. Once the count reaches 99, further points overwrite
                // slot 99 instead of running past the end of the array.
                if (sTimeCount < 99)
                {
                    sTimeCount++;
                }

                // The curve must hold at least (mRepetition - 1) * (mOnSamples + mOffSamples)
                // samples. If it is shorter, indexing throws here.
                phaseEnd += mOffSamples;
                mPoints_Descend[sDescendCount].X = phaseEnd - 1;
                mPoints_Descend[sDescendCount].Y = (int)(1000 * mCurve[1][phaseEnd - 1]);
                int lookBack;
                int lowestDepth = mPoints_Descend[sDescendCount].Y;
                // The Off-end point is replaced by the lowest of the last five samples of the rest
                // phase. The comparison uses the scaled int depth, and on a tie the later sample
                // is kept.
                for (lookBack = 2; lookBack <= 5; lookBack++)
                {
                    if ((int)(1000 * mCurve[1][phaseEnd - lookBack]) < lowestDepth)
                    {
                        mPoints_Descend[sDescendCount].X = phaseEnd - lookBack;
                        mPoints_Descend[sDescendCount].Y = (int)(1000 * mCurve[1][phaseEnd - lookBack]);
                        lowestDepth = mPoints_Descend[sDescendCount].Y;
                    }
                }

                if (sDescendCount < 99)
                {
                    sDescendCount++;
                }
            }
        }

        /// <summary>
        ///     Calculate upper and lower fitting curves and suction parameters F2-F4.
        /// </summary>
        private void CalculateFittingCurveLines()
        {
            // The A/B coefficients are reset to zero here because CalculateLogCurveCoefficients
            // results are added onto them further down.
            mLineCoefficient_A_Time = 0.0;
            mLineCoefficient_B_Time = 0.0;
            int lowerCurveShift;
            int totalSamples;
            int index;
            double fitDepth;
            double lowerCurveSum;
            double upperCurveSum;
            // The CalculateLogCurveCoefficients outputs start as NaN. If it bails out early, or is
            // never called, the coefficients become NaN, but the curve then falls back to the
            // averaged constant.
            double coefficientA = double.NaN;
            double coefficientB = double.NaN;
            Point firstMidpoint;
            // This needs sTimeCount >= 5, because both mPoints_Time[3] and mPoints_Time[4] are
            // read below. Mode1 guarantees this only through mRepetition >= 10.
            Point lastMidpoint = GetMiddlePoint(mPoints_Time[sTimeCount - 2], mPoints_Time[sTimeCount - 1]);
            // A first rest point below 5 (0.005 after scaling) makes the code skip the early
            // cycles and take the midpoint of cycles 3 and 4 instead of cycles 1 and 2.
            if (mPoints_Descend[1].Y < 5)
            {
                firstMidpoint = GetMiddlePoint(mPoints_Time[3], mPoints_Time[4]);
            }
            else
            {
                firstMidpoint = GetMiddlePoint(mPoints_Time[1], mPoints_Time[2]);
            }

            if (lastMidpoint.Y == 0)
            {
                sFitInvalid = true;
            }
            else if (firstMidpoint.Y / (double)lastMidpoint.Y > 0.94)
            {
                sFitInvalid = true;
            }
            else
            {
                CalculateLogCurveCoefficients(firstMidpoint, lastMidpoint, ref coefficientA, ref coefficientB);
            }

            mLineCoefficient_A_Time += coefficientA;
            mLineCoefficient_B_Time += coefficientB;
            ClearUpperPointsList();
            upperCurveSum = 0.0;
            fitDepth = 0.0;
            // Fallback: the fit curve becomes a flat line at the mean of the On-end depths from
            // index 3 on, converted back from the x1000 scale. This divides by zero when
            // sTimeCount is 3.
            if (sFitInvalid)
            {
                for (index = 3; index < sTimeCount; index++)
                {
                    fitDepth += 0.001 * mPoints_Time[index].Y;
                }

                fitDepth /= sTimeCount - 3;
            }

            totalSamples = mRepetition * (mOnSamples + mOffSamples);
            for (index = 1; index <= totalSamples; index++)
            {
                if (!sFitInvalid)
                {
                    // The upper curve follows the model depth = 0.1 / (A * (ln n + B)), where n is
                    // the 1-based sample index.
                    fitDepth = 0.1 / mLineCoefficient_A_Time / (Math.Log(1 * index) + mLineCoefficient_B_Time);
                }

                mFitUpperCurve.Add(new Depth_Time_Sample
                {
                    Count = index,
                    Depth = fitDepth
                });
                upperCurveSum += fitDepth;
            }

            // F2 is 0.01 times the gap between a rectangle of the final fitted depth over all
            // samples and the sum of the fitted curve. For example, with final depth 0.5 over 2000
            // samples and a sum of 900, F2 = 0.01 * (1000 - 900) = 1.
            mParamF2 = 0.01 * (fitDepth * totalSamples - upperCurveSum);

            mLineCoefficient_A_Suction = 0.0;
            mLineCoefficient_B_Suction = 0.0;
            lowerCurveShift = 0;
            // When the first rest point is near zero, the lower fit is shifted in time by that
            // point's sample index. The first cycle is then padded with zeros below.
            if (mPoints_Descend[1].Y < 5)
            {
                lowerCurveShift = mPoints_Descend[1].X;
            }

            lastMidpoint = GetMiddlePoint(mPoints_Descend[sDescendCount - 2], mPoints_Descend[sDescendCount - 1]);
            firstMidpoint = GetMiddlePoint(mPoints_Descend[3], mPoints_Descend[4]);
            // Both midpoints are shifted by the same offset so that the log fit is measured from
            // the start of the shifted recovery.
            lastMidpoint.X -= lowerCurveShift;
            firstMidpoint.X -= lowerCurveShift;
            if (lastMidpoint.Y == 0)
            {
                sFitInvalid = true;
            }
            else if (firstMidpoint.Y / (double)lastMidpoint.Y > 0.94)
            {
                sFitInvalid = true;
            }
            else
            {
                CalculateLogCurveCoefficients(firstMidpoint, lastMidpoint, ref coefficientA, ref coefficientB);
            }

            mLineCoefficient_A_Suction += coefficientA;
            mLineCoefficient_B_Suction += coefficientB;
            ClearLowerPointsList();
            lowerCurveSum = 0.0;
            if (sFitInvalid)
            {
                fitDepth = 0.0;
                for (index = 3; index < sDescendCount; index++)
                {
                    fitDepth += 0.001 * mPoints_Descend[index].Y;
                }

                fitDepth /= sDescendCount - 3;
            }

            if (lowerCurveShift == 0)
            {
                for (index = 1; index <= totalSamples; index++)
                {
                    if (!sFitInvalid)
                    {
                        fitDepth = 0.1 / mLineCoefficient_A_Suction /
                               (Math.Log(1 * index) + mLineCoefficient_B_Suction);
                    }

                    mFitLowerCurve.Add(new Depth_Time_Sample
                    {
                        Count = index,
                        Depth = fitDepth
                    });
                    lowerCurveSum += fitDepth;
                }
            }
            else
            {
                totalSamples = mRepetition * (mOnSamples + mOffSamples);
                // The padding entries are added only when the fit is valid. In the fallback case
                // the lower curve therefore holds fewer entries than the upper one.
                for (index = 0; index <= mOnSamples + mOffSamples; index++)
                {
                    if (!sFitInvalid)
                    {
                        mFitLowerCurve.Add(new Depth_Time_Sample
                        {
                            Count = index,
                            Depth = 0.0
                        });
                    }
                }

                for (index = mOnSamples + mOffSamples + 1; index <= totalSamples; index++)
                {
                    if (!sFitInvalid)
                    {
                        fitDepth = 0.1 / mLineCoefficient_A_Suction /
                               (Math.Log(1 * (index - mOnSamples - mOffSamples)) + mLineCoefficient_B_Suction);
                    }

                    mFitLowerCurve.Add(new Depth_Time_Sample
                    {
                        Count = index,
                        Depth = fitDepth
                    });
                    lowerCurveSum += fitDepth;
                }
            }

            // F3 is the area between the upper and lower fitted curves. F4 is the area under the
            // lower curve. Both are scaled by 0.01, matching 100 samples per second.
            mParamF3 = 0.01 * (upperCurveSum - lowerCurveSum);
            mParamF4 = 0.01 * lowerCurveSum;
        }

        /// <summary>
        ///     Calculate middle point of two points.
        /// </summary>
        private Point GetMiddlePoint(Point pPoint1, Point pPoint2)
        {
            // Integer division truncates toward zero. For example, (3 + 4) / 2 gives 3.
            return new Point((pPoint1.X + pPoint2.X) / 2, (pPoint1.Y + pPoint2.Y) / 2);
        }

        /// <summary>
        ///     Calculate coefficients of the logarithmic fitting curve through two points.
        ///     If the fit is not possible the fit check flag is set to true.
        /// </summary>
        private void CalculateLogCurveCoefficients(Point pPoint1, Point pPoint2, ref double rCoefficientA, ref double rCoefficientB)
        {
            // The flag is reset at every call, so the result of the second fit replaces that of
            // the first fit.
            sFitInvalid = false;
            if (pPoint1.Y == 0)
            {
                sFitInvalid = true;
                return;
            }

            // This solves the model through both points. It uses the ratio r = y2 / y1, then B =
            // (r ln x2 - ln x1) / (1 - r) and A = 1 / (0.01 * y2 * (ln x2 + B)). A ratio of 1
            // cannot be solved and marks the fit invalid.
            var depthRatio = (double)pPoint2.Y / pPoint1.Y;
            rCoefficientB = 1.0;
            if (Math.Abs(1.0 - depthRatio) > 1E-08)
            {
                // ln of an X that is 0 or negative gives -Infinity or NaN and is not checked here.
                // Only pPoint2.X == 0 is caught below, and only after B has already been computed.
                rCoefficientB = (depthRatio * Math.Log(pPoint2.X) - Math.Log(pPoint1.X)) / (1.0 - depthRatio);
            }
            else
            {
                sFitInvalid = true;
            }

            if (pPoint2.X == 0)
            {
                sFitInvalid = true;
                return;
            }

            rCoefficientA = 1.0 / (0.01 * pPoint2.Y * (Math.Log(pPoint2.X) + rCoefficientB));
        }

        #endregion

        #region Property

        /// <summary>
        ///     Depth/Time at suction parameters F0.
        /// </summary>
        public double? ParamF0
        {
            get => mParamF0;
            internal set => mParamF0 = value;
        }

        /// <summary>
        ///     Depth/Time at suction parameters F1.
        /// </summary>
        public double? ParamF1
        {
            get => mParamF1;
            internal set => mParamF1 = value;
        }

        /// <summary>
        ///     Depth/Time at suction parameters F2.
        /// </summary>
        public double? ParamF2
        {
            get => mParamF2;
            internal set => mParamF2 = value;
        }

        /// <summary>
        ///     Depth/Time at suction parameters F3.
        /// </summary>
        public double? ParamF3
        {
            get => mParamF3;
            internal set => mParamF3 = value;
        }

        /// <summary>
        ///     Depth/Time at suction parameters F4.
        /// </summary>
        public double? ParamF4
        {
            get => mParamF4;
            internal set => mParamF4 = value;
        }

        /// <summary>
        ///     List of Depth-Time class contains point data model of fitting upper curve.
        /// </summary>
        public List<Depth_Time_Sample> FitUpperCurve => mFitUpperCurve;

        /// <summary>
        ///     List of Depth-Time class contains point data model of fitting lower curve.
        /// </summary>
        public List<Depth_Time_Sample> FitLowerCurve => mFitLowerCurve;

        #endregion

        /// <summary>
        ///     Constructor.
        /// </summary>
        public FParameters(double[][] curve, int repetition, int ontime, int offtime)
        {
            if (curve.Length != 2)
            {
                throw new ArgumentException(StringResources.GetString9());
            }

            if (curve[0].Length != curve[1].Length)
            {
                throw new ArgumentException(StringResources.GetString8());
            }

            if (repetition < 1)
            {
                throw new ArgumentException(StringResources.GetString10());
            }

            mCurve = curve;
            mRepetition = repetition;
            mOffTime = offtime;
            mOnTime = ontime;
            // Sample counts assume 100 samples per second. For example, 3 s gives 300 samples.
            mOffSamples = offtime * 100;
            mOnSamples = ontime * 100;
            mFitLowerCurve = new List<Depth_Time_Sample>();
            mFitUpperCurve = new List<Depth_Time_Sample>();
            // The point arrays are sized at 100, which matches the cap of 99 on the counts in
            // GetPointsFirstONDescend.
            mPoints_Descend = new Point[100];
            mPoints_Time = new Point[100];
        }

        /// <summary>
        ///     Mode1
        /// </summary>
        public void Mode1()
        {
            try
            {
                ClearMethodParameter();
                var onEndDepth = Cutometer.GetDepthAt(mOnTime);
                var offEndDepth = Cutometer.GetDepthAt(mOnTime + mOffTime);
                // F0 is the rectangle formed by the On time and the depth at the end of the On
                // phase, minus the summed depth over the On phase. F1 is the summed depth over the
                // Off phase minus the rectangle formed by the Off time and the final depth.
                var onRectangle = mOnTime * onEndDepth;
                var offRectangle = mOffTime * offEndDepth;
                double onDepthSum = Cutometer.SumDepthBetween(0.0, mOnTime);
                var offDepthSum = Cutometer.SumDepthBetween(mOnTime, mOnTime + mOffTime);
                ParamF0 = Math.Round(onRectangle - onDepthSum, 4);
                ParamF1 = Math.Round(offDepthSum - offRectangle, 4);
                // The fitting parameters F2 to F4 need at least 10 repetitions. With fewer, they
                // stay null after ClearMethodParameter.
                if (mRepetition < 10)
                {
                    return;
                }

                GetPointsFirstONDescend();
                if (sTimeCount <= 1)
                {
                    return;
                }

                CalculateFittingCurveLines();
                // This relies on CalculateFittingCurveLines having set all three values. The
                // values can be NaN when the fit fails.
                ParamF2 = Math.Round(ParamF2.Value, 4);
                ParamF3 = Math.Round(ParamF3.Value, 4);
                ParamF4 = Math.Round(ParamF4.Value, 4);
            }
            catch (Exception ex)
            {
                // Only the message is kept. The original exception type and stack trace are lost.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        ///     Mode2_CTPlus
        /// </summary>
        public void Mode2CTPlus()
        {
            try
            {
                ClearMethodParameter();
                var onRectangle = mOnTime * Cutometer.GetDepthAt(mOnTime);
                // CT Plus mode 2 uses a second On-length window in place of the Off time, so the
                // rest interval equals mOnTime.
                var restRectangle = mOnTime * Cutometer.GetDepthAt(2 * mOnTime);
                double onDepthSum = Cutometer.SumDepthBetween(0.0, mOnTime);
                var restDepthSum = Cutometer.SumDepthBetween(mOnTime, 2 * mOnTime);
                ParamF0 = Math.Round(onRectangle - onDepthSum, 4);
                ParamF1 = Math.Round(restDepthSum - restRectangle, 4);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        ///     Mode3_CTPlus
        /// </summary>
        public void Mode3CTPlus()
        {
            try
            {
                ClearMethodParameter();
                var onRectangle = mOnTime * Cutometer.GetDepthAt(mOnTime);
                var offRectangle = mOffTime * Cutometer.GetDepthAt(mOnTime + mOffTime);
                double onDepthSum = Cutometer.SumDepthBetween(0.0, mOnTime);
                // The recovery sum starts one sample (0.01 s) after the On end, so the On-end
                // sample is not counted twice.
                var offDepthSum = Cutometer.SumDepthBetween(mOnTime + 0.01, mOnTime + mOffTime);
                ParamF0 = Math.Round(onRectangle - onDepthSum, 4);
                ParamF1 = Math.Round(offDepthSum - offRectangle, 4);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        ///     Mode4_CTPlus
        /// </summary>
        public void Mode4CTPlus()
        {
            try
            {
                ClearMethodParameter();
                var onRectangle = mOnTime * Cutometer.GetDepthAt(mOnTime);
                var offRectangle = mOffTime * Cutometer.GetDepthAt(mOnTime + mOffTime);
                double onDepthSum = Cutometer.SumDepthBetween(0.0, mOnTime);
                var offDepthSum = Cutometer.SumDepthBetween(mOnTime + 0.01, mOnTime + mOffTime);
                ParamF0 = Math.Round(onRectangle - onDepthSum, 4);
                ParamF1 = Math.Round(offDepthSum - offRectangle, 4);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
