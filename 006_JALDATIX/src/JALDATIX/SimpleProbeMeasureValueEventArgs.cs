using System;
using System.Diagnostics;

namespace JALDATIX
{
    /// <summary> Provides Probe and MeasureValue event args. </summary>
    public class SimpleProbeMeasureValueEventArgs : EventArgs
    {
        /// <summary> Probe that received measured device. </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Probe probe;
        /// <summary> Measure Value of corresponding device. </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ProbeMeasureValue measureValue;

        public Probe Probe
        {
            get => this.probe;
            internal set => this.probe = value;
        }

        /// <summary>
        /// This is null when the args come from RaiseContinuousMeasurementEnded.
        /// </summary>
        public ProbeMeasureValue MeasureValue
        {
            get => measureValue;
            internal set => measureValue = value;
        }

        /// <summary>
        /// Stores both values as given, with no null check.
        /// </summary>
        internal SimpleProbeMeasureValueEventArgs(Probe probe, ProbeMeasureValue measureValue) : base()
        {
            this.Probe = probe;
            this.MeasureValue = measureValue;
        }
    }
}
