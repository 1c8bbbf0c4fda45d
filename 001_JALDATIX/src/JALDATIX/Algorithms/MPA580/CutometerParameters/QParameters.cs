/*
 * Computes recovery parameters Q0-Q3 from a two-row curve, with row 0 holding times in seconds and
 * row 1 holding depths, sampled 100 times per second. Mode1 runs Get_IP_Extension first, which
 * fits straight lines to early On-phase windows and records the largest time and largest depth of
 * samples close to the chosen line. It then runs Get_IP_Recovery, which does the same with windows
 * just past the On end. Both helpers reuse the scratch arrays mTimeSecondsSample and
 * mDepth_T_Sample, and they publish their results through the line, point and area properties.
 * Mode1 then combines the recovery point with Cutometer depths and integrals to split the recovery
 * area into elastic and viscous parts, and divides each part by Q0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JALDATIX.Algorithms.MPA580.CutometerModels;
using JALDATIX.HMath;
using Strings;

namespace JALDATIX.Algorithms.MPA580.CutometerParameters
{
    /// <summary>
    ///     A class containing methods for calculating elasticity curve parameters Q0-Q3.
    /// </summary>
    public class QParameters
    {
        #region Field

        /// <summary>
        /// Depth-time curve array.
        /// </summary>
        double[][] mCurveDepthTimeArray;

        /// <summary>
        /// Overall repetition cycles.
        /// </summary>
        int mOverallCycles;

        /// <summary>
        /// Suction (On) sample count (100 Hz).
        /// </summary>
        int mSuctionSampleCount;

        /// <summary>
        /// Clear (Off) sample count (100 Hz).
        /// </summary>
        int mClearSampleCount;

        /// <summary>
        /// Suction (On) seconds.
        /// </summary>
        int mSuctionTimeSpanOfTimesSecond;

        /// <summary>
        /// Clear (Off) seconds.
        /// </summary>
        int mClearTimeSpanOfTimesSeconds;

        /// <summary>
        /// Time samples for regression.
        /// </summary>
        double[] mTimeSecondsSample;

        /// <summary>
        /// Depth samples for regression.
        /// </summary>
        double[] mDepth_T_Sample;

        /// <summary>
        /// Number of measured samples.
        /// </summary>
        int mMeasuredSampleCount;

        /// <summary>
        /// Largest perpendicular distance from the fitted line at which a sample counts as on it.
        /// </summary>
        const double mLineDistanceTolerance = 0.007;

        /// <summary>
        /// Latest time and lowest depth among samples near the recovery line. It keeps its previous
        /// value, (0,0) on a new instance, when no sample is near.
        /// </summary>
        Point mIP_Recovery;

        /// <summary>
        /// Latest time and greatest depth among samples near the extension line. It keeps its
        /// previous value when no sample is near.
        /// </summary>
        Point mIP_Extension;

        /// <summary>
        /// Backs AreaA: AreaA0 minus the triangle under the extension line.
        /// </summary>
        double mSuctionArea;

        /// <summary>
        /// Backs AreaB, which only Mode1 sets, and only when the On and Off spans are equal.
        /// </summary>
        double mClearArea;

        /// <summary>
        /// Backs AreaA0: On-end depth times the On span in seconds.
        /// </summary>
        double mSuctionArea_mocurve;

        /// <summary>
        /// Backs AreaB0: On-end depth times the Off span in seconds.
        /// </summary>
        double mClearArea_mocurve;

        /// <summary>
        /// Backs AreaBv, the remainder of AreaB after AreaBe.
        /// </summary>
        double mClearViscousArea;

        double mClearElasticArea;

        /// <summary>
        /// Intercept and slope of the extension line chosen in Get_IP_Extension.
        /// </summary>
        double mCorelineExtC0;

        double mCorelineExtC1;

        /// <summary>
        /// Intercept and slope of the recovery line chosen in Get_IP_Recovery.
        /// </summary>
        double mCorelineRecC0;

        double mCorelineRecC1;

        /// <summary>
        /// Q results stay null until Mode1 gets past its equal-span check.
        /// </summary>
        double? mResults_Q0;

        double? mResults_Q1;

        double? mResults_Q2;

        double? mResults_Q3;

        #endregion

        #region Method

        #region private

        /// <summary>
        ///     Clear parameters with initial value.
        /// </summary>
        private void ClearMethodParameter()
        {
            // Resetting to null lets callers tell when Mode1 returned early, for example when the
            // spans differ.
            ParamQ0 = null;
            ParamQ1 = null;
            ParamQ2 = null;
            ParamQ3 = null;
        }

        /// <summary>
        /// Modify apply curve the rising edge position.
        /// </summary>
        private void Get_IP_Extension()
        {
            var intercept = 0.0;
            var rSquared = 0.0;
            var slope = 0.0;
            var candidateLines = new List<LineRegressionModel>();
            // The window count is a third of the On samples. With onTime = 2 the loop builds 66
            // windows of 4 to 69 samples.
            for (var i = 0; i < mSuctionTimeSpanOfTimesSecond * 100 / 3; i++)
            {
                mTimeSecondsSample = new double[4 + i];
                mDepth_T_Sample = new double[4 + i];
                for (var j = 0; j < mTimeSecondsSample.Length; j++)
                {
                    // Each window starts at index onTime + 1, the On span in seconds plus one.
                    // With onTime = 2 windows start at index 3 and the longest one ends at index
                    // 71.
                    mTimeSecondsSample[j] = mCurveDepthTimeArray[0][j + mSuctionTimeSpanOfTimesSecond + 1];
                    mDepth_T_Sample[j] = mCurveDepthTimeArray[1][j + mSuctionTimeSpanOfTimesSecond + 1];
                }

                // Each window yields an R², an intercept and a slope, and these are kept together
                // as one candidate.
                JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out rSquared,
                    out intercept, out slope);
                candidateLines.Add(new LineRegressionModel
                {
                    Intercept = intercept,
                    Slope = slope,
                    RsQuare = rSquared
                });
            }

            // Max picks the candidate ranked highest by LineRegressionModel's own ordering. Its
            // intercept and slope become the extension line.
            var lineRegressionModel = candidateLines.Max();
            CorelineExtC0 = lineRegressionModel.Intercept;
            CorelineExtC1 = lineRegressionModel.Slope;
            // Judgment position.
            var sampleIndex = -1;
            var pointsNearLine = new List<Point>();
            // Only On-phase samples, indices 0 to mSuctionSampleCount - 1, are tested against the
            // extension line.
            for (sampleIndex = 0; sampleIndex < mSuctionSampleCount; sampleIndex++)
            {
                var depth = mCurveDepthTimeArray[1][sampleIndex];
                var timeSec = mCurveDepthTimeArray[0][sampleIndex];
                var depth_T_CurveLineRegression = CorelineExtC1 * timeSec + CorelineExtC0;
                // Multiplying the vertical gap by cos(atan(slope)) gives the perpendicular
                // distance to the line. For slope 1 the factor is about 0.707, so a vertical gap
                // of 0.009 counts as 0.0064 and passes the 0.007 limit.
                var orthogonalCos = Math.Cos(Math.Atan(CorelineExtC1));
                if (Math.Abs(Math.Abs(depth - depth_T_CurveLineRegression) * orthogonalCos) < mLineDistanceTolerance)
                {
                    pointsNearLine.Add(new Point(timeSec, depth));
                }
            }

            // With no near sample the method returns before IP_Extension, AreaA0 and AreaA are
            // set, so they keep their earlier values.
            if (pointsNearLine.Count <= 0)
            {
                return;
            }

            // The X and Y maxima are taken separately, so the point can pair the time of one
            // sample with the depth of another.
            IP_Extension = new Point(pointsNearLine.Max((Point x) => x.X), pointsNearLine.Max((Point y) => y.Y));
            // Reads the depth at index mSuctionSampleCount, the first sample after the scanned On
            // window, so the curve must be longer than the On samples. With depth 0.5 and 200 On
            // samples, AreaA0 is 1.0.
            AreaA0 = mCurveDepthTimeArray[1][mSuctionSampleCount] * mSuctionSampleCount / 100.0;
            // Subtracts the triangle under the extension line between depth 0 and the On-end
            // depth, which is depth squared over twice the slope. With depth 0.5 and slope 0.25
            // the triangle is 0.5, so AreaA becomes 0.5.
            AreaA = AreaA0 - 0.5 * mCurveDepthTimeArray[1][mSuctionSampleCount] *
                mCurveDepthTimeArray[1][mSuctionSampleCount] / CorelineExtC1;
            if (Cutometer.IsDebugEnabled())
            {
                Console.WriteLine(StringResources.GetString11(), IP_Extension.X, IP_Extension.Y);
            }
        }

        /// <summary>
        /// Modify apply curve the falling edge position.
        /// </summary>
        private void Get_IP_Recovery()
        {
            // Seven fixed windows starting at index mSuctionSampleCount are fitted. They are six
            // samples from offsets 0, 1 and 2, four and five samples from offset 3, and nine
            // samples from offsets 0 and 1. The last one reaches index mSuctionSampleCount + 9, so
            // the curve needs at least ten samples past the On span.
            mTimeSecondsSample = new double[6];
            mDepth_T_Sample = new double[6];
            for (var i = 0; i < 6; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + mSuctionSampleCount];
            }

            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out var rSquared6At0,
                out var intercept6At0, out var slope6At0);
            var fit6At0 = new LineRegressionModel
            {
                Intercept = intercept6At0,
                Slope = slope6At0,
                RsQuare = rSquared6At0
            };
            // The six-element arrays are refilled in place, which only works because fit6At0 has
            // already taken its values from them.
            for (var i = 0; i < 6; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 1 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 1 + mSuctionSampleCount];
            }

            double rSquared6At1;
            double intercept6At1;
            double slope6At1;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out rSquared6At1, out intercept6At1,
                out slope6At1);
            var fit6At1 = new LineRegressionModel
            {
                Intercept = intercept6At1,
                Slope = slope6At1,
                RsQuare = rSquared6At1
            };
            for (var i = 0; i < 6; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 2 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 2 + mSuctionSampleCount];
            }

            double rSquared6At2;
            double intercept6At2;
            double slope6At2;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out rSquared6At2, out intercept6At2,
                out slope6At2);
            var fit6At2 = new LineRegressionModel
            {
                Intercept = intercept6At2,
                Slope = slope6At2,
                RsQuare = rSquared6At2
            };
            // Fresh four-element arrays replace the six-element ones so this window holds exactly
            // four samples. The same is done below for five and nine.
            mTimeSecondsSample = new double[4];
            mDepth_T_Sample = new double[4];
            for (var i = 0; i < 4; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 3 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 3 + mSuctionSampleCount];
            }

            double rSquared4At3;
            double intercept4At3;
            double slope4At3;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out rSquared4At3, out intercept4At3,
                out slope4At3);
            var fit4At3 = new LineRegressionModel
            {
                Intercept = intercept4At3,
                Slope = slope4At3,
                RsQuare = rSquared4At3
            };
            mTimeSecondsSample = new double[5];
            mDepth_T_Sample = new double[5];
            for (var i = 0; i < 5; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 3 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 3 + mSuctionSampleCount];
            }

            double rSquared5At3;
            double intercept5At3;
            double slope5At3;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out rSquared5At3, out intercept5At3,
                out slope5At3);
            var fit5At3 = new LineRegressionModel
            {
                Intercept = intercept5At3,
                Slope = slope5At3,
                RsQuare = rSquared5At3
            };
            mTimeSecondsSample = new double[9];
            mDepth_T_Sample = new double[9];
            for (var i = 0; i < 9; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + mSuctionSampleCount];
            }

            double rSquared9At0;
            double intercept9At0;
            double slope9At0;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out rSquared9At0, out intercept9At0,
                out slope9At0);
            var fit9At0 = new LineRegressionModel
            {
                Intercept = intercept9At0,
                Slope = slope9At0,
                RsQuare = rSquared9At0
            };
            for (var i = 0; i < 9; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 1 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 1 + mSuctionSampleCount];
            }

            double rSquared9At1;
            double intercept9At1;
            double slope9At1;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out rSquared9At1, out intercept9At1,
                out slope9At1);
            var fit9At1 = new LineRegressionModel
            {
                Intercept = intercept9At1,
                Slope = slope9At1,
                RsQuare = rSquared9At1
            };
            // Max chooses one of the seven fits using the model's own ordering. Its coefficients
            // define the recovery line.
            var lineRegressionModel = new List<LineRegressionModel>
            {
                fit6At0,
                fit6At1,
                fit6At2,
                fit4At3,
                fit5At3,
                fit9At0,
                fit9At1
            }.Max();
            CorelineRecC0 = lineRegressionModel.Intercept;
            CorelineRecC1 = lineRegressionModel.Slope;
            // Judgment position.
            var sampleIndex = -1;
            var pointsNearLine = new List<Point>();
            // The scan starts at the last On-end index and ends at the earlier of the curve end or
            // index mSuctionSampleCount + mClearSampleCount inclusive.
            sampleIndex = mSuctionSampleCount;
            // The recovery scan runs from the On end to the end of the first rest phase, so later
            // cycles cannot match the recovery line.
            while (sampleIndex < mMeasuredSampleCount && sampleIndex <= mSuctionSampleCount + mClearSampleCount)
            {
                var depth = mCurveDepthTimeArray[1][sampleIndex];
                var timeSec = mCurveDepthTimeArray[0][sampleIndex];
                var depth_T_CurveLineRegression = lineRegressionModel.Slope * timeSec + lineRegressionModel.Intercept;
                var orthogonalCos = Math.Cos(Math.Atan(lineRegressionModel.Slope));
                if (Math.Abs(Math.Abs(depth - depth_T_CurveLineRegression) * orthogonalCos) < mLineDistanceTolerance)
                {
                    pointsNearLine.Add(new Point(timeSec, depth));
                }

                sampleIndex++;
            }

            if (pointsNearLine.Count <= 0)
            {
                return;
            }

            // This point pairs the latest near time with the lowest near depth, whereas the
            // extension point takes the highest depth.
            IP_Recovery = new Point(pointsNearLine.Max((Point x) => x.X), pointsNearLine.Min((Point y) => y.Y));
            // AreaB0 is the On-end depth times the Off duration, the recovery rectangle.
            AreaB0 = mCurveDepthTimeArray[1][mSuctionSampleCount] * mClearSampleCount /
                100.0;
            // The debug output prints the recovery point only when Cutometer reports debugging
            // enabled.
            if (Cutometer.IsDebugEnabled())
            {
                Console.WriteLine(StringResources.GetString12(), IP_Recovery.X, IP_Recovery.Y);
            }
        }

        #endregion

        #endregion

        #region Property

        /// <summary>
        /// Recovery position.
        /// </summary>
        public Point IP_Recovery
        {
            get => mIP_Recovery;
            internal set => mIP_Recovery = value;
        }

        /// <summary>
        /// Extension position.
        /// </summary>
        public Point IP_Extension
        {
            get => mIP_Extension;
            internal set => mIP_Extension = value;
        }

        /// <summary>
        /// Suction area.
        /// </summary>
        public double AreaA
        {
            get => mSuctionArea;
            internal set => mSuctionArea = value;
        }

        /// <summary>
        /// Recovery area.
        /// </summary>
        public double AreaB
        {
            get => mClearArea;
            internal set => mClearArea = value;
        }

        /// <summary>
        /// AreaA0.
        /// </summary>
        public double AreaA0
        {
            get => mSuctionArea_mocurve;
            internal set => mSuctionArea_mocurve = value;
        }

        /// <summary>
        /// AreaB0.
        /// </summary>
        public double AreaB0
        {
            get => mClearArea_mocurve;
            internal set => mClearArea_mocurve = value;
        }

        /// <summary>
        /// AreaBv.
        /// </summary>
        public double AreaBv
        {
            get => mClearViscousArea;
            internal set => mClearViscousArea = value;
        }

        /// <summary>
        /// AreaBe.
        /// </summary>
        public double AreaBe
        {
            get => mClearElasticArea;
            internal set => mClearElasticArea = value;
        }

        /// <summary>
        /// mCorelineExtC0.
        /// </summary>
        public double CorelineExtC0
        {
            get => mCorelineExtC0;
            internal set => mCorelineExtC0 = value;
        }

        /// <summary>
        /// mCorelineExtC1.
        /// </summary>
        public double CorelineExtC1
        {
            get => mCorelineExtC1;
            internal set => mCorelineExtC1 = value;
        }

        /// <summary>
        /// mCorelineRecC0.
        /// </summary>
        public double CorelineRecC0
        {
            get => mCorelineRecC0;
            internal set => mCorelineRecC0 = value;
        }

        /// <summary>
        /// mCorelineRecC1.
        /// </summary>
        public double CorelineRecC1
        {
            get => mCorelineRecC1;
            internal set => mCorelineRecC1 = value;
        }

        /// <summary>
        /// mResults_Q0.
        /// </summary>
        public double? ParamQ0
        {
            get => mResults_Q0;
            internal set => mResults_Q0 = value;
        }

        /// <summary>
        /// mResults_Q1.
        /// </summary>
        public double? ParamQ1
        {
            get => mResults_Q1;
            internal set => mResults_Q1 = value;
        }

        /// <summary>
        /// mResults_Q2.
        /// </summary>
        public double? ParamQ2
        {
            get => mResults_Q2;
            internal set => mResults_Q2 = value;
        }

        /// <summary>
        /// mResults_Q3.
        /// </summary>
        public double? ParamQ3
        {
            get => mResults_Q3;
            internal set => mResults_Q3 = value;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Rejects curves that do not have exactly two rows of equal length. Repetition is stored
        /// without a range check, and sample counts are seconds times 100, so onTime = 2 gives 200.
        /// </summary>
        public QParameters(double[][] curve, int repetition, int onTime, int offTime)
        {
            if (curve.Length != 2)
            {
                throw new ArgumentException(StringResources.GetString9());
            }

            if (curve[0].Length != curve[1].Length)
            {
                throw new ArgumentException(StringResources.GetString8());
            }

            mCurveDepthTimeArray = curve;
            // The depth-row length bounds the recovery scan in Get_IP_Recovery.
            mMeasuredSampleCount = curve[1].Length;
            mOverallCycles = repetition;
            mSuctionSampleCount = onTime * 100;
            mClearSampleCount = offTime * 100;
            mSuctionTimeSpanOfTimesSecond = onTime;
            mClearTimeSpanOfTimesSeconds = offTime;
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Mode 1.
        /// </summary>
        public void Mode1()
        {
            // Extension runs before recovery. Both must finish before AreaBe below reads
            // IP_Recovery.
            ClearMethodParameter();
            Get_IP_Extension();
            Get_IP_Recovery();
            // When the spans differ, the Q values stay null but the line, point and A areas set by
            // the helpers remain.
            if (mClearTimeSpanOfTimesSeconds != mSuctionTimeSpanOfTimesSecond)
            {
                return;
            }

            // Q0 is the Off span times the depth at the On-end time, for example 2 × 0.5 = 1.0.
            ParamQ0 = mClearTimeSpanOfTimesSeconds * Cutometer.GetDepthAt(mSuctionTimeSpanOfTimesSecond);
            // AreaB is the rectangle Q0 minus the integrated depth over the Off phase, rounded to
            // five decimals.
            AreaB = Math.Round(ParamQ0.Value -
                                Cutometer.IntegrateDepthOverTime(mSuctionTimeSpanOfTimesSecond,
                                    mSuctionTimeSpanOfTimesSecond + mClearTimeSpanOfTimesSeconds), 5);
            // Because the spans are equal here, IP_Recovery.X minus the span is the time since the
            // On end. For depth 0.5, IP_Recovery (2.1, 0.2) and span 2, this gives a drop of 0.3
            // times a width of 2 - 0.05, so AreaBe is 0.585.
            AreaBe = Math.Round((Cutometer.GetDepthAt(mSuctionTimeSpanOfTimesSecond) -
                                 IP_Recovery.Y) *
                                (mClearTimeSpanOfTimesSeconds -
                                 (IP_Recovery.X - mClearTimeSpanOfTimesSeconds) / 2.0), 5);
            // AreaBv takes whatever part of AreaB is not elastic, so AreaBe larger than AreaB
            // makes it negative.
            AreaBv = AreaB - AreaBe;
            if (Cutometer.IsDebugEnabled())
            {
                Console.WriteLine(StringResources.GetString13(), ParamQ0.Value, AreaB, AreaBe, AreaBv);
            }

            // Each ratio divides by Q0 in double arithmetic, so a zero Q0 yields infinity or NaN
            // rather than an exception. With AreaB 0.8 and AreaBe 0.585, Q1 is 0.8, Q2 is 0.585
            // and Q3 is 0.215.
            ParamQ1 = Math.Round(AreaB / ParamQ0.Value, 4);
            ParamQ2 = Math.Round(AreaBe / ParamQ0.Value, 4);
            ParamQ3 = Math.Round(AreaBv / ParamQ0.Value, 4);
        }

        #endregion
    }
}
