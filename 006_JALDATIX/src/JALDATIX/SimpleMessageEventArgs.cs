using System;
using System.Diagnostics;

namespace JALDATIX
{
    /// <summary> Provides simple message event args. </summary>
    public class SimpleMessageEventArgs : EventArgs
    {
        /// <summary> Simple message from device. </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string message;

        public string Message
        {
            get => this.message;
            // The setter is internal, so only this library sets the text after construction.
            internal set => this.message = value;
        }
    }
    /// <summary>
    /// Adds the probe the message came from to the plain message.
    /// </summary>
    public class SimpleMessageExEventArgs : SimpleMessageEventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Probe probe;

        /// <summary> Probe that received measured device. </summary>
        public Probe Probe
        {
            get => this.probe;
            internal set => this.probe = value;
        }

        /// <summary>
        /// Sets both properties through their internal setters; either one may be null.
        /// </summary>
        internal SimpleMessageExEventArgs(Probe probe, string message)
          : base()
        {
            this.Probe = probe;
            this.Message = message;
        }
    }

    /// <summary> Provides critical message event args. </summary>
    public class CriticalMessageEventArgs : EventArgs
    {
        /// <summary> Exception of critical message </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception ex;

        /// <summary>
        /// The setter is internal, so hosts can read the exception but not replace it.
        /// </summary>
        public Exception Ex
        {
            get => this.ex;
            internal set => this.ex = value;
        }
    }
    /// <summary> Provides critical message event args for device controller. </summary>
    /// <seealso cref="CriticalMessageEventArgs" />
    public class CriticalDeviceMessageEventArgs : CriticalMessageEventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isDeviceAvailable;

        /// <summary>
        /// Set from the exception's own flag when the event is raised.
        /// </summary>
        public bool IsDeviceAvailable
        {
            get => this.isDeviceAvailable;
            internal set => this.isDeviceAvailable = value;
        }
    }
}
