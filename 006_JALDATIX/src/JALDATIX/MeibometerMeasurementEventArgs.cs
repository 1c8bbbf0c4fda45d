/*
 * Event data for one step of a meibometer measurement: the probe, the step, tick progress, the
 * read value and a result, each settable only inside the assembly.
 */
using System;

namespace JALDATIX
{
    public class MeibometerMeasurementEventArgs : System.EventArgs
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
        public int tickCounter { get; internal set; }
        public int maxTicks { get; internal set; }
        public ProbeMeasureValue measureValue { get; internal set; }
        public double MeasurementResult { get; internal set; }

        #region Standard Constructor
        /// <summary>
        /// All values start at their defaults and are filled in afterwards, for example through
        /// object initializers.
        /// </summary>
        public MeibometerMeasurementEventArgs() : base()
        {
        }
        #endregion
    }
}
