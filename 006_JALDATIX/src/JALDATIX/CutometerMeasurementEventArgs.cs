using System;
using System.Collections.Generic;

namespace JALDATIX
{
    /// <summary>
    /// Specifies the argument of an Cutometer measurement event.
    /// </summary>
    public class CutometerMeasurementEventArgs : System.EventArgs
    {
        /// <summary>
        /// The type of step which has been measured.
        /// </summary>
        public enum StepType
        {
            Start,
            MeasureValues,
            End,
            Failure,
            PressureReady,
            OffsetUpdate
        }

        /// <summary>
        /// Only set for Start here; the OffsetUpdate and PressureReady steps have no constructor of
        /// their own and are filled in through the internal setters.
        /// </summary>
        public double offset { get; internal set; }
        public int counter { get; internal set; }
        public int pressure { get; internal set; }
        public double value { get; internal set; }
        public ProbeState state { get; internal set; }
        public Probe Probe { get; internal set; }
        public List<byte> buffer { get; internal set; }
        public StepType step { get; internal set; }

        #region Standard constructors
        internal CutometerMeasurementEventArgs() { }

        /// <summary>
        /// Creates the event argument for <see cref="StepType.Start"/>
        /// </summary>
        /// <param name="startValue">The start value.</param>
        internal CutometerMeasurementEventArgs(double startValue)
        {
            this.step = StepType.Start;
            this.offset = startValue;
        }

        /// <summary>
        /// Creates the event argument for <see cref="StepType.MeasureValues"/>
        /// </summary>
        /// <param name="counter">The counter.</param>
        /// <param name="value">The value.</param>
        internal CutometerMeasurementEventArgs(int counter, int pressure, double value, ProbeState state, List<byte> buffer)
        {
            this.step = StepType.MeasureValues;
            this.counter = counter;
            this.pressure = pressure;
            this.value = value;
            this.state = state;
            // The list is stored by reference, so any later change to it by the sender shows up in
            // this event.
            this.buffer = buffer;
        }
        #endregion Standard constructors
    }
}
