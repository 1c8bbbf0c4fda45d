namespace JALDATIX.Algorithms.MPA580.CutometerModels
{
    #region Depth_Time_Sample
    /// <summary>
    /// Depth_Time_Sample
    /// </summary>
    public class Depth_Time_Sample
    {
        /// <summary>
        /// Count Sample: 100 times = 1s
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Elapsed Time
        /// </summary>
        public double ElapsedTime => Count / 100d;
        /// <summary>
        /// Elapsed Depth
        /// </summary>

        public double Depth { get; set; }
    }
    #endregion

    #region Pressure_Depth_Sample
    /// <summary>
    /// Pressure_Depth_Sample
    /// </summary>
    public class Pressure_Depth_Sample
    {
        /// <summary>
        /// Acquire Depth
        /// </summary>
        public double Depth { get; set; }
        /// <summary>
        /// Acquire Pressure
        /// </summary>
        public double Pressure { get; set; }
    }
    #endregion

    #region CutometerSample
    /// <summary>
    /// CutometerSample
    /// </summary>
    public class CutometerSample
    {
        /// <summary>
        /// Acquire Depth
        /// </summary>
        public double Depth { get; set; }

        /// <summary>
        /// Acquire Pressure
        /// </summary>
        public double Pressure { get; set; }

        /// <summary>
        /// frequency : 10ms 100 times a second
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Elapsed Time
        /// </summary>
        public double ElapsedTime => Count / 100d;
    }
    #endregion
}
