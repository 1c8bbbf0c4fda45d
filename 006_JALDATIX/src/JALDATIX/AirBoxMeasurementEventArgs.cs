using System;

namespace JALDATIX
{
    /// <summary>
    /// Specifies the argument of an AirBox measurement event.
    /// </summary>
    public class AirBoxMeasurementEventArgs : System.EventArgs
    {
        /// <summary>
        /// The type of step which has been measured.
        /// </summary>
        public enum StepType
        {
            Start,
            MeasureValues,
            End,
            Failure
        }

        /// <summary>
        /// Only the Start constructor sets this; for other steps it stays 0.
        /// </summary>
        public int startValue { get; internal set; }
        public int pressure { get; internal set; }
        public ProbeState state { get; internal set; }
        /// <summary>
        /// Unlike the other properties, this setter is public, so callers may change the step, for
        /// example to mark End or Failure.
        /// </summary>
        public StepType step { get; set; }

        #region Standard constructors
        /// <summary>
        /// Leaves every field at its default; the caller is expected to set step, which is
        /// otherwise Start.
        /// </summary>
        internal AirBoxMeasurementEventArgs() { }

        /// <summary>
        /// Creates the event argument for <see cref="StepType.Start"/>
        /// </summary>
        /// <param name="startValue">The start value.</param>
        internal AirBoxMeasurementEventArgs(int startValue)
        {
            this.step = StepType.Start;
            this.startValue = startValue;
        }

        /// <summary>
        /// Creates the event argument for <see cref="StepType.MeasureValues"/>
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="state">The state.</param>
        internal AirBoxMeasurementEventArgs(int value, ProbeState state)
        {
            this.step = StepType.MeasureValues;
            this.pressure = value;
            this.state = state;
        }
        #endregion Standard constructors
    }
}
