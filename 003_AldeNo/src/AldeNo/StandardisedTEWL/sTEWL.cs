using System;


namespace AldeNo.StandardisedTEWL
{
    /// <summary>
    /// Humidity and water-loss formulas; temperatures are in °C and pressures in mbar.
    /// </summary>
    public class sTEWL
    {
        /// <summary>
        /// Computes the sTEWL
        /// </summary>
        /// <param name="diameter">Diameter of probe opening [meter]</param>
        /// <param name="length">Length of the diffusion chamber [meter]</param>
        /// <param name="cH20Skin">vapor density of skin surface [kg/m³]</param>
        /// <param name="T_skin">temperature of skin surface [°Celsius]</param>
        /// <param name="T_amb">temperature of ambient air [°Celsius]</param>
        /// <param name="rH_amb">relative humidity of ambient air (range 0 to 100)</param>
        /// <param name="p">air pressure, default 1013 mbar</param>
        /// <returns></returns>
        public static double StandardizedTEWL(double diameter, double length, double cH20Skin, double T_skin, double T_amb, double rH_amb, double p = 1013)
        {
            var Tm = (T_skin + T_amb) / 2;
            // Diffusion is evaluated at the mean of the skin and ambient temperatures.
            var diffresConcentration = DiffusionResistanceH2O(length, diameter, Tm, p);
            var cH2OAirSurface = Rh2Concentration(T_amb, rH_amb);
            // Item1 is the total diffusion resistance in s/m; 3600 scales the flux from per second
            // to per hour.
            return 3600 / diffresConcentration.Item1 * (cH20Skin - cH2OAirSurface);
        }

        //func rel_hum2conc
        public static double Rh2Concentration(double T, double rH)
        {
            double cH2O;
            double gasConstant = 8.31446261815324, molarMassH2O = 18.016;

            // Humidity at or below machine epsilon is treated as dry air.
            if (rH < MatlabEps())
            {
                cH2O = 0;
            }
            else
            {
                // Ideal gas law: 100 converts mbar to Pa, and 18.016/8.314 is the molar mass of
                // water over R, with T turned into kelvin.
                cH2O = ((100 * molarMassH2O) / gasConstant) * VaporPressureH2O(T, rH) / (273.15 + T);
            }

            return cH2O;
		
        }

        /// <summary>
        /// Calculates Vapor Pressure of water at given temperature and relative humidity
        /// </summary>
        /// <param name="T">Temperature, [°C]</param>
        /// <param name="rH">Relative Humidity [%]</param>
        public static double VaporPressureH2O(double T, double rH)
        {
            var a = 7.5;
            var b = 237.3;
            // in mbar
            return rH / 100 * 6.1078 * Math.Pow(10, a * T / (b + T));
        }

        public static Tuple<double, double> DiffusionResistanceH2O(double length, double diameter, double T_0, double p = 1013.25)
        {
            var D_WaterAir = DiffusionCoefficientH2OAir(T_0, p);
            var rDaNormal = length / D_WaterAir; // Normal Diffusion
            // The edge term adds pi*d/8 to the effective diffusion length.
            var rDaEdge = Math.PI * diameter / D_WaterAir / 8; // Edge Diffusion
            var rDa = rDaNormal + rDaEdge;
            var activeDiameter = length + Math.PI * diameter / 8;

            return new Tuple<double,double>(rDa, activeDiameter);

        }

        /// <summary>
        ///  Gets diffuction coefficient of water and air (DIN 53122, Teil 2) in [m²/s]
        /// </summary>
        /// <param name="T">Temperature [° Celsius]</param>
        /// <param name="P">Pressure [mbar]</param>
        public static double DiffusionCoefficientH2OAir(double T, double P = 1006.1)
        {
            var D0 = 0.0000249;
            var A = 1.007;
            // The coefficient scales with 1013/P and grows 0.7 % per kelvin away from 25 °C.
            return 1013 / P * D0 * Math.Pow(A, T - 25);

        }

        public static double DewPoint(double T, double rH)
        {
            var a = 7.5;
            var b = Math.Log10(VaporPressureH2O(T,rH) / 6.1078);
            // Inverts the Magnus formula from the vapor pressure, with VaporPressureH2O's 237.3.
            return 237.3 * b / (a - b);
        }

        /// <summary>
        /// Returns the difference between 1 and the smallest value greater than 1 that is representable.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public static double MatlabEps(double arg = 1d)
        {
            return BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(Math.Abs(arg)) + 1) - Math.Abs(arg);
        }
    }
}
