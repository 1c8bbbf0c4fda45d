using System;

namespace JALDATIX.Algorithms.MPA580.CutometerModels
{
    #region LineRegressionModel
    /// <summary>
    /// LineRegressionModel
    /// </summary>
    public class LineRegressionModel : IComparable<LineRegressionModel>
    {
        /// <summary>
        /// Sa Intersection
        /// </summary>
        public double Intercept { get; set; }
        /// <summary>
        /// Sb Slope
        /// </summary>
        public double Slope { get; set; }
        public double C0 { get => Intercept; set => Intercept = value; }
        public double C1 { get => Slope; set => Slope = value; }
        /// <summary>
        /// nRsQ
        /// </summary>
        public double RsQuare { get; set; }

        /// <summary>
        /// CompareTo
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(LineRegressionModel other)
        {
            // Ordering is by RsQuare alone, so an ascending sort puts the best-fitting line last.
            // A null other throws, and equal RsQuare values compare as equal even when their
            // slopes differ.
            return this.RsQuare.CompareTo(other.RsQuare);
        }
    }
    #endregion
}
