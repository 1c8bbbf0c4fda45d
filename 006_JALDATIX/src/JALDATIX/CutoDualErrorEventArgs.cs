using System;

namespace JALDATIX
{
    /// <summary>
    /// Event data raised for a dual-probe error; it pairs the reporting probe with its error, and
    /// both are set only inside the assembly.
    /// </summary>
    public class CutoDualErrorEventArgs : System.EventArgs
    {
        public Probe Probe { get; internal set; }
        public CutoDualError Error { get; internal set; }

        /// <summary>
        /// Sets <see cref="Probe"/> and <see cref="Error"/> of this instance.
        /// </summary>
        /// <param name="probe">The probe.</param>
        /// <param name="err">The error.</param>
        internal CutoDualErrorEventArgs(Probe probe, CutoDualError err)
        {
            Probe = probe;
            Error = err;
        }
    }
}
