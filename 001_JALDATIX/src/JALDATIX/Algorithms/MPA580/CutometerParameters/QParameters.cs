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
        int mMeasurementTimeSpanOfTimesSeconds;

        /// <summary>
        /// Mean square error.
        /// </summary>
        const double mRootMeanSquareError = 0.007;

        Point mPoint0;

        Point mPoint1;

        double mSuctionArea;

        double mClearArea;

        double mSuctionArea_mocurve;

        double mClearArea_mocurve;

        double mCalculateClearArea;

        double mCalculateClearPrevArea;

        double mCorelineExtC0;

        double mCorelineExtC1;

        double mCorelinRecC0;

        double mCorelinRecC1;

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
            var num = 0.0;
            var num2 = 0.0;
            var num3 = 0.0;
            var list = new List<LineRegressionModel>();
            // The candidate windows grow from 4 samples up to 3 + onTime * 100 / 3 samples. Each
            // one starts at index onTime + 1, which is seconds used as a sample index. The window
            // with the greatest model according to LineRegressionModel's comparison is kept.
            for (var i = 0; i < mSuctionTimeSpanOfTimesSecond * 100 / 3; i++)
            {
                mTimeSecondsSample = new double[4 + i];
                mDepth_T_Sample = new double[4 + i];
                for (var j = 0; j < mTimeSecondsSample.Length; j++)
                {
                    mTimeSecondsSample[j] = mCurveDepthTimeArray[0][j + mSuctionTimeSpanOfTimesSecond + 1];
                    mDepth_T_Sample[j] = mCurveDepthTimeArray[1][j + mSuctionTimeSpanOfTimesSecond + 1];
                }

                // The out arguments come in the order R², intercept, slope, as mapped in the model
                // initializer below.
                JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out num2,
                    out num, out num3);
                list.Add(new LineRegressionModel
                {
                    Intercept = num,
                    Slope = num3,
                    RsQuare = num2
                });
            }

            // Max() requires LineRegressionModel to be comparable. The list is never empty for
            // onTime >= 1, because the bound is then at least 33.
            var lineRegressionModel = list.Max();
            CorelineExtC0 = lineRegressionModel.Intercept;
            CorelineExtC1 = lineRegressionModel.Slope;
            // Judgment position.
            var num4 = -1;
            var list2 = new List<Point>();
            for (num4 = 0; num4 < mSuctionSampleCount; num4++)
            {
                var depth = mCurveDepthTimeArray[1][num4];
                var timeSec = mCurveDepthTimeArray[0][num4];
                var depth_T_CurveLineRegression = CorelineExtC1 * timeSec + CorelineExtC0;
                // The value cos(atan(slope)) turns a vertical residual into a perpendicular
                // distance from the line. A point counts as on the line when that distance is
                // below 0.007.
                var num5 = Math.Cos(Math.Atan(CorelineExtC1));
                if (Math.Abs(Math.Abs(depth - depth_T_CurveLineRegression) * num5) < mRootMeanSquareError)
                {
                    list2.Add(new Point(timeSec, depth));
                }
            }

            // When no sample lies within the tolerance, IP_Extension, AreaA0 and AreaA keep their
            // earlier values.
            if (list2.Count <= 0)
            {
                return;
            }

            // X and Y are maximised separately, so the resulting point need not be an actual
            // sample.
            IP_Extension = new Point(list2.Max((Point x) => x.X), list2.Max((Point y) => y.Y));
            // AreaA0 is the On-end depth times the On duration in seconds. For example, 0.4 * 300
            // / 100 = 1.2.
            AreaA0 = mCurveDepthTimeArray[1][mSuctionSampleCount] * mSuctionSampleCount / 100.0;
            // This subtracts the triangle under the extension line from the origin up to the
            // On-end depth, where the line reaches depth d at time d / slope. A slope of zero
            // makes this infinite.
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
            // Seven fixed windows around the On end are fitted: 6 samples at offsets 0, 1 and 2, 4
            // and 5 samples at offset 3, and 9 samples at offsets 0 and 1. The best of them
            // becomes the recovery line.
            mTimeSecondsSample = new double[6];
            mDepth_T_Sample = new double[6];
            for (var i = 0; i < 6; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + mSuctionSampleCount];
            }

            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out var num,
                out var num2, out var num3);
            var item = new LineRegressionModel
            {
                Intercept = num2,
                Slope = num3,
                RsQuare = num
            };
            for (var i = 0; i < 6; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 1 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 1 + mSuctionSampleCount];
            }

            double num4;
            double num5;
            double num6;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out num4, out num5,
                out num6);
            var item2 = new LineRegressionModel
            {
                Intercept = num5,
                Slope = num6,
                RsQuare = num4
            };
            for (var i = 0; i < 6; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 2 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 2 + mSuctionSampleCount];
            }

            double num7;
            double num8;
            double num9;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out num7, out num8,
                out num9);
            var item3 = new LineRegressionModel
            {
                Intercept = num8,
                Slope = num9,
                RsQuare = num7
            };
            // The arrays are reallocated each time the window length changes, because Fit takes
            // the array length as the sample count.
            mTimeSecondsSample = new double[4];
            mDepth_T_Sample = new double[4];
            for (var i = 0; i < 4; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 3 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 3 + mSuctionSampleCount];
            }

            double num10;
            double num11;
            double num12;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out num10, out num11,
                out num12);
            var item4 = new LineRegressionModel
            {
                Intercept = num11,
                Slope = num12,
                RsQuare = num10
            };
            mTimeSecondsSample = new double[5];
            mDepth_T_Sample = new double[5];
            for (var i = 0; i < 5; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 3 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 3 + mSuctionSampleCount];
            }

            double num13;
            double num14;
            double num15;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out num13, out num14,
                out num15);
            var item5 = new LineRegressionModel
            {
                Intercept = num14,
                Slope = num15,
                RsQuare = num13
            };
            mTimeSecondsSample = new double[9];
            mDepth_T_Sample = new double[9];
            for (var i = 0; i < 9; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + mSuctionSampleCount];
            }

            double num16;
            double num17;
            double num18;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out num16, out num17,
                out num18);
            var item6 = new LineRegressionModel
            {
                Intercept = num17,
                Slope = num18,
                RsQuare = num16
            };
            for (var i = 0; i < 9; i++)
            {
                // y-axis argument
                mTimeSecondsSample[i] = mCurveDepthTimeArray[0][i + 1 + mSuctionSampleCount];
                mDepth_T_Sample[i] = mCurveDepthTimeArray[1][i + 1 + mSuctionSampleCount];
            }

            double num19;
            double num20;
            double num21;
            JALDATIX.HMath.LinearRegression.SimpleRegression.Fit(mTimeSecondsSample, mDepth_T_Sample, out num19, out num20,
                out num21);
            var item7 = new LineRegressionModel
            {
                Intercept = num20,
                Slope = num21,
                RsQuare = num19
            };
            var lineRegressionModel = new List<LineRegressionModel>
            {
                item,
                item2,
                item3,
                item4,
                item5,
                item6,
                item7
            }.Max();
            CorelineRecC0 = lineRegressionModel.Intercept;
            CorelineRecC1 = lineRegressionModel.Slope;
            // Judgment position.
            var num22 = -1;
            var list = new List<Point>();
            num22 = mSuctionSampleCount;
            // The recovery scan runs from the On end to the end of the first rest phase, so later
            // cycles cannot match the recovery line.
            while (num22 < mMeasurementTimeSpanOfTimesSeconds && num22 <= mSuctionSampleCount + mClearSampleCount)
            {
                var depth = mCurveDepthTimeArray[1][num22];
                var timeSec = mCurveDepthTimeArray[0][num22];
                var depth_T_CurveLineRegression = lineRegressionModel.Slope * timeSec + lineRegressionModel.Intercept;
                var num23 = Math.Cos(Math.Atan(lineRegressionModel.Slope));
                if (Math.Abs(Math.Abs(depth - depth_T_CurveLineRegression) * num23) < mRootMeanSquareError)
                {
                    list.Add(new Point(timeSec, depth));
                }

                num22++;
            }

            // When nothing matches, IP_Recovery and AreaB0 keep their earlier values.
            if (list.Count <= 0)
            {
                return;
            }

            // X is the latest matching time and Y the lowest matching depth, each taken
            // independently.
            IP_Recovery = new Point(list.Max((Point x) => x.X), list.Min((Point y) => y.Y));
            // AreaB0 is the On-end depth times the Off duration, the recovery rectangle.
            AreaB0 = mCurveDepthTimeArray[1][mSuctionSampleCount] * mClearSampleCount /
                100.0;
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
            get => mPoint0;
            internal set => mPoint0 = value;
        }

        /// <summary>
        /// Extension position.
        /// </summary>
        public Point IP_Extension
        {
            get => mPoint1;
            internal set => mPoint1 = value;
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
            get => mCalculateClearArea;
            internal set => mCalculateClearArea = value;
        }

        /// <summary>
        /// AreaBe.
        /// </summary>
        public double AreaBe
        {
            get => mCalculateClearPrevArea;
            internal set => mCalculateClearPrevArea = value;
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
            get => mCorelinRecC0;
            internal set => mCorelinRecC0 = value;
        }

        /// <summary>
        /// mCorelineRecC1.
        /// </summary>
        public double CorelineRecC1
        {
            get => mCorelinRecC1;
            internal set => mCorelinRecC1 = value;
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
        /// onTime and offTime are whole seconds. Sample counts assume 100 Hz.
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
            mMeasurementTimeSpanOfTimesSeconds = curve[1].Length;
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
            ClearMethodParameter();
            // The extension point must be found before the recovery point. Both must come before
            // the Q values, because AreaBe reads IP_Recovery.
            Get_IP_Extension();
            Get_IP_Recovery();
            // Q0 to Q3 are computed only when the On and Off durations are equal. Otherwise they
            // stay null.
            if (mClearTimeSpanOfTimesSeconds != mSuctionTimeSpanOfTimesSecond)
            {
                return;
            }

            // Q0 is the rectangle formed by the Off duration and the On-end depth, the largest
            // area recovery could cover.
            ParamQ0 = mClearTimeSpanOfTimesSeconds * Cutometer.GetDepthAt(mSuctionTimeSpanOfTimesSecond);
            AreaB = Math.Round(ParamQ0.Value -
                                Cutometer.IntegrateDepthOverTime(mSuctionTimeSpanOfTimesSecond,
                                    mSuctionTimeSpanOfTimesSecond + mClearTimeSpanOfTimesSeconds), 5);
            // AreaBe is the drop from the On-end depth to the recovery depth, times the Off
            // duration less half the time elapsed past the Off length. For example, depth 0.5,
            // recovery depth 0.1 at X = 2.4 with Off = 2 gives 0.4 * (2 - 0.2) = 0.72.
            AreaBe = Math.Round((Cutometer.GetDepthAt(mSuctionTimeSpanOfTimesSecond) -
                                 IP_Recovery.Y) *
                                (mClearTimeSpanOfTimesSeconds -
                                 (IP_Recovery.X - mClearTimeSpanOfTimesSeconds) / 2.0), 5);
            AreaBv = AreaB - AreaBe;
            if (Cutometer.IsDebugEnabled())
            {
                Console.WriteLine(StringResources.GetString13(), ParamQ0.Value, AreaB, AreaBe, AreaBv);
            }

            // Q1 to Q3 are the ratios of AreaB, AreaBe and AreaBv to Q0. A Q0 of zero, which
            // happens when the On-end depth is 0, gives infinity or NaN.
            var value = AreaB / ParamQ0.Value;
            ParamQ1 = Math.Round(value, 4);
            var value2 = AreaBe / ParamQ0.Value;
            ParamQ2 = Math.Round(value2, 4);
            var value3 = AreaBv / ParamQ0.Value;
            ParamQ3 = Math.Round(value3, 4);
        }

        #endregion
    }
}
