using System;

namespace JALDATIX
{
    /// <summary>
    /// Event data pairing a probe with its error; callers can read both values but only the
    /// assembly can set them.
    /// </summary>
    public class ProbeErrorEventArgs : System.EventArgs
    {
        public Probe Probe { get; internal set; }
        public ProbeError Error { get; internal set; }

        /// <summary>
        /// Sets <see cref="Probe"/> and <see cref="Error"/> of this instance.
        /// </summary>
        /// <param name="probe">The probe.</param>
        /// <param name="err">The error.</param>
        internal ProbeErrorEventArgs(Probe probe, ProbeError err)
        {
            Probe = probe;
            Error = err;
        }
    }
}
