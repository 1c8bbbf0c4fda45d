/*
 * Drives a colour-measuring probe and converts colour values. ReadMeasureValue sends one command
 * through the probe's port and unpacks the reply into a probe state and three L*, a*, b* values.
 * ErrorMessage maps device codes 10 to 13 to their own texts. The static helpers are pure
 * arithmetic: XYZ2Lab and XYZ2RGB take XYZ on a 0 to 100 scale, and LAB2ITA turns L* and b* into
 * an angle in degrees.
 */
using System;
using App.Resources;

namespace JALDATIX
{
    public class Colormeter : GenericSimpleProbe, ISimpleProbe
    {
        public bool WriteCalibrationDataPending { get; set; }
        public ProbeState WriteCalibrationOffset() => ReadState();

        /// <summary>
        /// Starts with continuous measurement off and accepts triggers from both the reed switch
        /// and the application.
        /// </summary>
        internal Colormeter(CKPort port, int typeId, string name, string serialNumber, string version, byte address) : base(port, typeId, name, serialNumber, version, address)
        {
            ContinousMeasurement = false;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
        }

        #region Colormeter specific
        /// <summary>
        /// Liest einmalig den ganzen Measure Job
        /// </summary>
        public ProbeMeasureValue ReadMeasureValue()
        {
            byte[] result = GetPort().DoCommand(8, new byte[] { 177 });
            System.Threading.Thread.SpinWait(2);

            // Byte 1 of the reply holds the state, and bytes 2 to 7 hold three two-byte integers
            // in hundredths, so a raw 5234 becomes 52.34.
            ProbeState probe_state = new ProbeState(result[1]);
            double L_star = Util.IntFromTwoByte(result[2], result[3]) / 100.0;
            double a_star = Util.IntFromTwoByte(result[4], result[5]) / 100.0;
            double b_star = Util.IntFromTwoByte(result[6], result[7]) / 100.0;
            return new ProbeMeasureValue(probe_state, new double[] { L_star, a_star, b_star });
        }

        protected override string ErrorMessage(int code)
        {
            // Only codes 10 to 13 get texts specific to this probe; any other code goes to the
            // base mapping.
            if (code == 10)
                return ResourceStrings.Text147();
            else if (code == 11)
                return ResourceStrings.Text137();
            else if (code == 12)
                return ResourceStrings.Text148();
            else if (code == 13)
                return ResourceStrings.Text149();
            else
                return base.ErrorMessage(code);
        }

        public static void XYZ2Lab(double X, double Y, double Z, out double L, out double a, out double b)
        {
            try
            {
                X = X / 100;
                Y = Y / 100;
                Z = Z / 100;

                double Xr = 0.95047;           //ref_X =  95.047     Observer= 2°, Illuminant= D65 
                double Yr = 1;                //ref_Y = 100.000
                double Zr = 1.08883;           //ref_Z = 108.883

                Func<double, double> CalcFunc = t =>
                {
                    // Above 216/24389 (about 0.008856) the cube root is used, and below it a
                    // straight line with slope of about 7.787 plus 16/116. Both give about 0.2069
                    // at the threshold, so the curve is continuous.
                    if (t >= (216.0 / 24389.0))
                    {
                        return Math.Pow(t, 1.0 / 3.0);
                    }
                    else
                    {
                        return (24389.0 / 27.0) * t / 116.0 + 16.0 / 116.0;
                    }
                };

                // With X=95.047, Y=100, Z=108.883 every ratio is 1, so L=100, a=0 and b=0. Results
                // are rounded to two decimals.
                L = Math.Round(116 * CalcFunc(Y / Yr) - 16, 2);
                a = Math.Round(500 * (CalcFunc(X / Xr) - CalcFunc(Y / Yr)), 2);
                b = Math.Round(200 * (CalcFunc(Y / Yr) - CalcFunc(Z / Zr)), 2);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }


        public static void XYZ2RGB(double x, double y, double z, out double r, out double g, out double b)
        {
            double[] RGB = new double[3];
            x /= 100;
            y /= 100;
            z /= 100;

            RGB[0] = x * 3.240479 - y * 1.53715 - z * 0.498535;
            RGB[1] = -x * 0.969256 + y * 1.875992 + z * 0.041556;
            RGB[2] = x * 0.055648 - y * 0.204043 + z * 1.057311;

            for (int i = 0; i < 3; i++)
            {
                // This is the sRGB transfer curve. With the white input above, each linear channel
                // is close to 1, so the curve gives 1, which becomes 255.
                if (RGB[i] <= 0.0031308)
                {
                    RGB[i] = 12.92 * RGB[i];
                }
                else
                {
                    RGB[i] = 1.055 *Math.Pow(RGB[i], 1 / 2.4) - 0.055;
                }
            }

            // Each channel is scaled to 255, formatted with a resource format string, parsed back
            // and rounded by Convert.ToInt32 with halves going to even. Nothing clamps the value,
            // so out-of-range colours give results below 0 or above 255.
            r = Convert.ToInt32(Double.Parse(String.Format(ResourceStrings.Text150(),RGB[0] * 255)));
            g = Convert.ToInt32(Double.Parse(String.Format(ResourceStrings.Text150(),RGB[1] * 255)));
            b = Convert.ToInt32(Double.Parse(String.Format(ResourceStrings.Text150(),RGB[2] * 255)));
        }


        public static void LAB2ITA(double L, double b, out double ita)
        {
            // Any b below 0.1, including zero and negatives, is raised to 0.1 so the division
            // never hits zero. For example, L=60 and b=10 give atan(1) = 45 degrees, and L=60 and
            // b=0 give about 89.43.
            if(b < 0.1) b = 0.1;
            ita = Math.Atan((L - 50) / b) * (180 / Math.PI);
        }
        #endregion
    }
}
