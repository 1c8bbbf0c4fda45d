/*
 * Computes the R family of Cutometer parameters from one measurement. The constructor checks the
 * depth/time data and stores it with the cycle settings. Each Compute method then reads depths and
 * pressures at time points built from onTime, offTime and repetition, using the static Cutometer
 * helpers, and fills its own subset of R0 to R10. Those helpers take no array here, so the stored
 * depth/time array reaches Cutometer only through AnalyzeExtension and AnalyzeRecovery. Every
 * Compute method first sets all eleven parameters to null, so after any call only that method's
 * results are non-null.
 */
using JALDATIX.Algorithms.MPA580.CutometerModels;
using JALDATIX.HMath;
using Strings;
using System;
using System.Windows;

namespace JALDATIX.Algorithms.MPA580.CutometerParameters
{
    /// <summary>
    /// R Parameters Definition
    /// </summary>
    public class RParameters
    {
        /// <summary>
        /// Number of on/off cycles. The constructor keeps it at 1 or more, because the
        /// end-of-last-cycle formulas use repetition - 1.
        /// </summary>
        private int repetition;
        private int onTime;
        private int offTime;
        /// <summary>
        /// Two rows of equal length, as checked in the constructor. It is passed whole to
        /// Cutometer.AnalyzeExtension and AnalyzeRecovery.
        /// </summary>
        private double[][] depthAndTimeArray;
        private double[][] pressureAndDepthArray;
        private double? _paramR0;
        private double? _paramR1;
        private double? _paramR2;
        private double? _paramR3;
        private double? _paramR4;
        private double? _paramR5;
        private double? _paramR6;
        private double? _paramR7;
        private double? _paramR8;
        private double? _paramR9;
        private double? _paramR10;

        /// <summary>
        /// R0
        /// </summary>
        public double? ParamR0
        {
            // Null after a Compute call means that method does not set this parameter, or that its
            // zero guard skipped it. Writes are internal, so only code in this assembly can set a
            // value.
            get { return _paramR0; }
            internal set { _paramR0 = value; }
        }

        /// <summary>
        /// R1
        /// </summary>
        public double? ParamR1
        {
            get { return _paramR1; }
            internal set { _paramR1 = value; }
        }

        /// <summary>
        /// R2
        /// </summary>
        public double? ParamR2
        {
            get { return _paramR2; }
            internal set { _paramR2 = value; }
        }

        /// <summary>
        /// R3
        /// </summary>
        public double? ParamR3
        {
            get { return _paramR3; }
            internal set { _paramR3 = value; }
        }

        /// <summary>
        /// R4
        /// </summary>
        public double? ParamR4
        {
            get { return _paramR4; }
            internal set { _paramR4 = value; }
        }

        /// <summary>
        /// R5
        /// </summary>
        public double? ParamR5
        {
            get { return _paramR5; }
            internal set { _paramR5 = value; }
        }

        /// <summary>
        /// R6
        /// </summary>
        public double? ParamR6
        {
            get { return _paramR6; }
            internal set { _paramR6 = value; }
        }

        /// <summary>
        /// R7
        /// </summary>
        public double? ParamR7
        {
            get { return _paramR7; }
            internal set { _paramR7 = value; }
        }

        /// <summary>
        /// R8
        /// </summary>
        public double? ParamR8
        {
            get { return _paramR8; }
            internal set { _paramR8 = value; }
        }

        /// <summary>
        /// R9
        /// </summary>
        public double? ParamR9
        {
            get { return _paramR9; }
            internal set { _paramR9 = value; }
        }

        /// <summary>
        /// R10
        /// </summary>
        public double? ParamR10
        {
            get { return _paramR10; }
            internal set { _paramR10 = value; }
        }

        /// <summary>
        /// Decimal places used by most results. ComputeBasic, R4 in ComputeTimings and R3 in
        /// ComputeWithExtension round to 4 places instead.
        /// </summary>
        private int roundDigit = 3;

        /// <summary>
        /// RParameters
        /// </summary>
        /// <param name="depth_Time_Array"></param>
        /// <param name="pressure_Depth_Array"></param>
        /// <param name="repetition"></param>
        /// <param name="onTime"></param>
        /// <param name="offTime"></param>
        /// <exception cref="ArgumentException"></exception>
        public RParameters(double[][] depth_Time_Array, double[][] pressure_Depth_Array, int repetition, int onTime, int offTime)
        {
            // Only the shape of the depth/time array is checked. A pair of empty rows passes. The
            // exception messages come from StringResources.
            if (depth_Time_Array.Length != 2)
            {
                throw new ArgumentException(StringResources.GetString9());
            }
            if (depth_Time_Array[0].Length != depth_Time_Array[1].Length)
            {
                throw new ArgumentException(StringResources.GetString8());
            }

            if (repetition < 1)
            {
                throw new ArgumentException(StringResources.GetString10());
            }

            this.depthAndTimeArray = depth_Time_Array;
            this.pressureAndDepthArray = pressure_Depth_Array;
            this.repetition = repetition;
            this.onTime = onTime;
            this.offTime = offTime;
        }

        /// <summary>
        /// Runs at the start of each Compute method so that values from an earlier call of a
        /// different method do not remain next to the new ones.
        /// </summary>
        private void SetParameterAsNull()
        {
            ParamR0 = null;
            ParamR1 = null;
            ParamR2 = null;
            ParamR3 = null;
            ParamR4 = null;
            ParamR5 = null;
            ParamR6 = null;
            ParamR7 = null;
            ParamR8 = null;
            ParamR9 = null;
            ParamR10 = null;
        }

        /// <summary>
        /// Rounds to 4 places, and none of its divisions is guarded. If a depth denominator is 0,
        /// double division gives Infinity or NaN rather than throwing.
        /// </summary>
        internal void ComputeBasic()
        {
            this.SetParameterAsNull();
            ParamR0 = Cutometer.GetDepthAt(this.onTime);
            ParamR1 = Cutometer.GetDepthAt(this.onTime + this.offTime);
            // Relative drop between the end of the first on phase and the end of the first off
            // phase. For example, depths 0.5 and 0.2 give (0.5 - 0.2) / 0.5 = 0.6.
            ParamR2 = Math.Round((Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(this.onTime + this.offTime)) / Cutometer.GetDepthAt(this.onTime), 4);
            // The last on phase ends after repetition on phases and repetition - 1 off phases.
            // With repetition 3, onTime 2 and offTime 1, R3 is read at 3*2 + 2*1 = 8, and R4 below
            // at (2 + 1) * 3 = 9.
            ParamR3 = Cutometer.GetDepthAt((this.repetition * this.onTime) + ((this.repetition - 1) * this.offTime));
            ParamR4 = Cutometer.GetDepthAt((this.onTime + this.offTime) * this.repetition);
            ParamR5 = Math.Round((Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(this.onTime + 0.1)) / Cutometer.GetDepthAt(0.1), 4);
            ParamR6 = Math.Round((Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(0.1)) / Cutometer.GetDepthAt(0.1), 4);
            ParamR7 = Math.Round((Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(this.onTime + 0.1)) / Cutometer.GetDepthAt(this.onTime), 4);
            ParamR8 = Math.Round(Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(this.onTime + this.offTime), 4);
            // Uses .Value safely, because R3 and R0 were both set just above.
            ParamR9 = Math.Round(ParamR3.Value - ParamR0.Value, 4);
        }

        /// <summary>
        /// Takes its inflection depths from the Y of the two given points and does not look them
        /// up. R5 and R6 are set only when the coline depth is positive, and R7 only when the peak
        /// depth is positive; otherwise they stay null.
        /// </summary>
        internal void ComputeFromPoints(Point ip_Coline_Inflection, Point ip_Recovery_Inflection)
        {
            this.SetParameterAsNull(); // 先初始化所有参数为 null (Initialize all parameters to null first)

            // R0: 压入深度 (Penetration Depth at onTime)
            this.ParamR0 = Math.Round(Cutometer.GetDepthAt(this.onTime), roundDigit);
            this.ParamR1 = Math.Round(Cutometer.GetDepthAt(this.onTime + this.offTime), roundDigit);
            // R2: 短期粘弹性回弹率 (Short-term Viscoelastic Recovery Rate)
            this.ParamR2 = Math.Round((Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(this.onTime + this.offTime)) / Cutometer.GetDepthAt(this.onTime), roundDigit);
            // R3: 总压入深度 (Total Penetration Depth at the end of the last onTime)
            this.ParamR3 = Math.Round(Cutometer.GetDepthAt((this.repetition * this.onTime) + ((this.repetition - 1) * this.offTime)), roundDigit);
            // R4: 总回弹深度 (Total Recovery Depth at the end of the last offTime)
            this.ParamR4 = Math.Round(Cutometer.GetDepthAt((this.onTime + this.offTime) * this.repetition), roundDigit);

            // Worked case: with peak 0.5, recovery point Y 0.3 and coline point Y 0.4, R5 = 0.2 /
            // 0.4 = 0.5, R6 = 0.1 / 0.4 = 0.25 and R7 = 0.2 / 0.5 = 0.4.
            double peakDepth = Cutometer.GetDepthAt(this.onTime);
            double recoveryDelta = peakDepth - ip_Recovery_Inflection.Y;
            double colineDepth = ip_Coline_Inflection.Y;
            double extensionDelta = peakDepth - colineDepth;
            if (Cutometer.IsDebugEnabled())
            {
                // The format string taken from StringResources receives four values: peak,
                // recovery delta, coline depth and extension delta.
                Console.WriteLine(StringResources.GetString14(), peakDepth, recoveryDelta, colineDepth, extensionDelta);
            }

            if (colineDepth > 0)
            {
                this.ParamR5 = Math.Round(recoveryDelta / colineDepth, roundDigit);
                this.ParamR6 = Math.Round(extensionDelta / colineDepth, roundDigit);
            }
            if (peakDepth > 0)
            {
                this.ParamR7 = Math.Round(recoveryDelta / peakDepth, roundDigit);
            }

            // Subtracts R1 after it has already been rounded, so R8 mixes a raw depth with a
            // rounded one.
            this.ParamR8 = Math.Round(peakDepth - this.ParamR1.Value, roundDigit);

            // R9: 总压入深度 - 总回弹深度
            this.ParamR9 = Math.Round(this.ParamR3.Value - this.ParamR0.Value, roundDigit);
            this.ParamR10 = Math.Round(this.ParamR4.Value - this.ParamR1.Value, roundDigit);
        }

        /// <summary>
        /// R1 and R2 here are pressure differences, not depths. With onTime 2, R1 is pressure at 3
        /// minus pressure at 1, and R2 is pressure at 3.5 minus pressure at 0.5. R3 to R8 are set
        /// only when repetition &gt; 1.
        /// </summary>
        internal void ComputeExtended()
        {
            this.SetParameterAsNull();
            this.ParamR0 = Math.Round(Cutometer.GetDepthAt(this.onTime), roundDigit);

            this.ParamR1 = Math.Round(Cutometer.GetPressureAtCount(1.5 * this.onTime) - Cutometer.GetPressureAtCount(0.5 * this.onTime), roundDigit);

            this.ParamR2 = Math.Round(Cutometer.GetPressureAtCount(this.onTime + this.onTime * 0.75) - Cutometer.GetPressureAtCount(this.onTime * 0.25), roundDigit);

            if (this.repetition > 1)
            {
                this.ParamR3 = Math.Round(Cutometer.GetDepthAt((2 * this.onTime)), roundDigit);
                this.ParamR4 = Math.Round(Cutometer.GetDepthAt((2 * this.onTime) + this.offTime), roundDigit);
                // Each cycle here counts 2 * onTime before its off phase. With repetition 2,
                // onTime 1 and offTime 1, R3 to R7 are read at 2, 3, 4, 5 and 6.
                this.ParamR5 = Math.Round(Cutometer.GetDepthAt(((2 * this.repetition - 1) * this.onTime) + ((this.repetition - 1) * this.offTime)), roundDigit);
                this.ParamR6 = Math.Round(Cutometer.GetDepthAt((2 * this.repetition * this.onTime) + ((this.repetition - 1) * this.offTime)), roundDigit);
                this.ParamR7 = Math.Round(Cutometer.GetDepthAt((2 * this.repetition * this.onTime) + (this.repetition * this.offTime)), roundDigit);
                var onDepthSum = Cutometer.SumDepthBetween(0, this.onTime);
                // The result is 0 when the summed depth equals the depth at onTime times onTime
                // times 50. It is not guarded, so a zero depth at onTime gives Infinity or NaN.
                this.ParamR8 = Math.Round((onDepthSum / (Cutometer.GetDepthAt(this.onTime) * this.onTime * 50d)) - 1, roundDigit);
            }
        }

        internal void ComputeWithRecovery()
        {
            this.SetParameterAsNull();
            // Mode 2's rest lasts as long as its On phase (as in FParameters.Mode2CTPlus), so this
            // call uses onTime as its off time. The stored offTime stays as given.
            var offTime = onTime;
            // This local offTime hides the field for the rest of this method, so both reads below
            // use onTime as the off length.
            var Coline_Inflection = Cutometer.GetDepthAt(this.onTime);
            var Recovery_Inflection = Cutometer.GetDepthAt(this.onTime + offTime);
            this.ParamR0 = Math.Round(Coline_Inflection, roundDigit);
            this.ParamR1 = Math.Round(Recovery_Inflection, roundDigit);
            if (Coline_Inflection > 0)
            {
                this.ParamR2 = Math.Round(((Coline_Inflection - Recovery_Inflection) / Coline_Inflection), roundDigit);
            }
            this.ParamR3 = Math.Round(Cutometer.FindPeakPoint(this.onTime).Y, roundDigit);
            // R4 divides GetPressureAt by GetPressureAtCount at the same onTime, and is set only
            // when that divisor is positive. R5 to R7, R9 and R10 stay null.
            if (Cutometer.GetPressureAtCount(this.onTime) > 0)
            {
                this.ParamR4 = Math.Round(Cutometer.GetPressureAt(this.onTime) / Cutometer.GetPressureAtCount(this.onTime), roundDigit);
            }
            this.ParamR8 = Math.Round(Coline_Inflection - Recovery_Inflection, roundDigit);
        }

        internal void ComputeTimings()
        {
            this.SetParameterAsNull();
            ParamR0 = Math.Round(Cutometer.GetDepthAt(0.1), roundDigit);
            ParamR1 = Math.Round(Cutometer.GetDepthAt(this.onTime), roundDigit);
            // Samples the off phase at quarter steps. With onTime 2 and offTime 4, R2, R3 and R4
            // are read at 3, 4 and 6. The R5 ratio below has no zero guard.
            ParamR2 = Math.Round(Cutometer.GetDepthAt(this.onTime + 0.25 * this.offTime), roundDigit);
            ParamR3 = Math.Round(Cutometer.GetDepthAt(this.onTime + 0.5 * this.offTime), roundDigit);
            ParamR4 = Math.Round(Cutometer.GetDepthAt(this.onTime + this.offTime), 4);
            ParamR5 = Math.Round(Cutometer.GetDepthAt(this.onTime + this.offTime) / Cutometer.GetDepthAt(this.onTime), roundDigit);
        }

        internal void ComputeWithExtension()
        {
            this.SetParameterAsNull();
            var Coline_Inflection = Cutometer.GetDepthAt(this.onTime);
            var Recovery_Inflection = Cutometer.GetDepthAt(this.onTime + this.offTime);
            this.ParamR0 = Math.Round(Coline_Inflection, roundDigit);
            this.ParamR1 = Math.Round(Recovery_Inflection, roundDigit);
            if (Coline_Inflection > 0)
            {
                this.ParamR2 = Math.Round((Coline_Inflection - Recovery_Inflection) / Coline_Inflection, roundDigit);
            }
            this.ParamR3 = Math.Round(Cutometer.FindPeakPoint(this.onTime).Y, 4);
            if (Cutometer.GetPressureAtCount(this.onTime) > 0)
            {
                this.ParamR4 = Math.Round(Cutometer.GetPressureAt(this.onTime) / Cutometer.GetPressureAtCount(this.onTime), roundDigit);
            }
            // The X of the extension inflection point is used as a time and looked up with
            // GetDepthAt. Its Y is not used.
            InflectionPointProcessing ipp = Cutometer.AnalyzeExtension(this.depthAndTimeArray, this.onTime);

            double IP_Max_Extension = Cutometer.GetDepthAt(ipp.IP_Extension.X);
            // Starts from the rounded R0, not the raw Coline_Inflection. R6 is set only when the
            // depth at the inflection point is positive.
            double extensionDelta = ParamR0.Value - IP_Max_Extension;

            if (IP_Max_Extension > 0)
            {
                this.ParamR6 = Math.Round(extensionDelta / IP_Max_Extension, roundDigit);
            }

            this.ParamR8 = Math.Round(Coline_Inflection - Recovery_Inflection, roundDigit);
        }

        internal void ComputeDepthMetrics()
        {
            this.SetParameterAsNull();
            ParamR0 = Math.Round(Cutometer.GetDepthAt(this.onTime), roundDigit);
            ParamR1 = Math.Round(Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(this.onTime + 0.1), roundDigit);
            ParamR2 = Math.Round(Cutometer.GetDepthAt(this.onTime + this.offTime), roundDigit);
            // R3 and R5 copy R0 and R2, so they hold the same rounded values. R4 is read 0.1 after
            // the end of the last on phase.
            ParamR3 = ParamR0;
            ParamR4 = Math.Round(Cutometer.GetDepthAt((this.repetition * this.onTime) + ((this.repetition - 1) * this.offTime) + 0.1), roundDigit);
            ParamR5 = ParamR2;
            ParamR6 = Math.Round((Cutometer.GetDepthAt(this.onTime) - Cutometer.GetDepthAt(this.onTime + 0.1)) / Cutometer.GetDepthAt(this.onTime), roundDigit);
        }

        internal void ComputeWithInflection()
        {
            this.SetParameterAsNull();

            var Coline_Inflection = Cutometer.GetDepthAt(this.onTime);
            var Recovery_Inflection = Cutometer.GetDepthAt(this.onTime + this.offTime);
            this.ParamR0 = Math.Round(Coline_Inflection, roundDigit);
            this.ParamR1 = Math.Round(Recovery_Inflection, roundDigit);
            if (Coline_Inflection > 0)
            {
                this.ParamR2 = Math.Round((Coline_Inflection - Recovery_Inflection) / Coline_Inflection, roundDigit);
            }
            this.ParamR3 = Math.Round(Cutometer.FindPeakPoint(this.onTime).Y, roundDigit);
            if (Cutometer.GetPressureAtCount(this.onTime) > 0)
            {
                this.ParamR4 = Math.Round(Cutometer.GetPressureAt(this.onTime) / Cutometer.GetPressureAtCount(this.onTime), roundDigit);
            }
            // Here the recovery inflection's Y is read directly as a depth, unlike
            // ComputeWithExtension, which looks up the depth at the point's X. R7 is guarded by
            // the same positive-depth test as R2.
            InflectionPointProcessing ip = Cutometer.AnalyzeRecovery(this.depthAndTimeArray, this.onTime);
            double recovery_LIP = ParamR0.Value - ip.IP_Recovery.Y;
            if (Coline_Inflection > 0)
            {
                this.ParamR7 = Math.Round(recovery_LIP / Coline_Inflection, roundDigit);
            }
            this.ParamR8 = Math.Round(Coline_Inflection - Recovery_Inflection, roundDigit);
        }
    }
}
