using System.Windows;

namespace JALDATIX.Algorithms.MPA580.CutometerModels
{
    #region InflectionPointProcessing
    /// <summary>
    /// Inflection PointProcessing
    /// </summary>
    public class InflectionPointProcessing
    {
        /// <summary>
        /// CSTD07 Coline_Inflection coreline in intersection
        /// </summary>
        public double CorelineExtC0 { get; set; }

        /// <summary>
        /// CSTD07 Coline_Inflection coreline in slope
        /// </summary>
        public double CorelineExtC1 { get; set; }

        /// <summary>
        /// CSTD07 Recovery_Inflection coreline in intersection
        /// </summary>
        public double CorelineRecC0 { get; set; }

        /// <summary>
        /// CSTD07 Recovery_Inflection coreline in slope
        /// </summary>
        public double CorelineRecC1 { get; set; }

        /// <summary>
        /// CSTD07 Recovery_Inflection coreline's Inflection Point
        /// </summary>
        public Point IP_Recovery { get; set; }

        /// <summary>
        /// CSTD07 Coline_Inflection coreline's Inflection Point
        /// </summary>
        public Point IP_Extension { get; set; }

        /// <summary>
        /// CSTD07 Area A
        /// </summary>
        public double AreaA { get; set; }

        /// <summary>
        /// CSTD07 Area B
        /// </summary>
        public double AreaB { get; set; }

        /// <summary>
        /// CSTD07 Area A0
        /// </summary>
        public double AreaA0 { get; set; }

        /// <summary>
        /// CSTD07 Area B0
        /// </summary>
        public double AreaB0 { get; set; }

        /// <summary>
        /// CSTD07 Area B viscous
        /// </summary>
        public double AreaBv { get; set; }

        /// <summary>
        /// CSTD07 Area B elastic
        /// </summary>
        public double AreaBe { get; set; }
    }
    #endregion
}
