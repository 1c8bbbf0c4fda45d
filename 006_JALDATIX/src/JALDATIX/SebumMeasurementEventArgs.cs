/*
 * Event data that the sebum polling raises at Start, at each timer Tick and at End. Only the End
 * event carries the read value.
 */
using System;
using static JALDATIX.SebumMeasurementEventArgs;

namespace JALDATIX
{
    public class SebumMeasurementEventArgs : System.EventArgs
    {
        /// <summary>
        /// The type of step which has been measured.
        /// </summary>
        public enum StepType
        {
            Start,
            Tick,
            End
        }

        public Probe Probe { get; internal set; }
        public StepType step { get; internal set; }
        /// <summary>
        /// This is 0 at Start and End, and counts from 1 up to maxTicks across the Tick events.
        /// </summary>
        public int tickCounter { get; internal set; }
        public int maxTicks { get; internal set; }
        public ProbeMeasureValue measureValue { get; internal set; }

        #region Standard Constructor
        public SebumMeasurementEventArgs() : base()
        {
        }
        #endregion
    }
}
