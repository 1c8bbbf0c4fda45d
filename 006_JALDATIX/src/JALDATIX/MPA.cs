using Acquisition;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace JALDATIX
{
	/// <summary>
	/// Multiprobe adapter class.
	/// </summary>
	public class MPA : IEquatable<MPA>
    {

		/// <summary>
		///	The COM Port that the multiprobe adapter is attached to
		/// </summary>
		private string comPort;

		internal bool isOpen;

		/// <summary>
		///  Gets the CK port.
		/// </summary>
		/// <value>The CK port.</value>
		public CKPort ckPort
        {
            get;
            private set;
        }

        /// <summary>
        /// This is set only by StartMPACTPolling and is not cleared by StopPolling. Close uses it
        /// to seek baseline pressure, and IsCutoDualAvailable reads it.
        /// </summary>
        private GenericPollerMPACTStrategy poll4MPACT = null;

		/// <summary>
		/// The serial no.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string serialNo;

		/// <summary>
		/// Gets or sets the probe list.
		/// </summary>
		/// <value>The probe list.</value>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IReadOnlyList<Probe> ProbeList { get; private set; }

		/// <summary>
		/// The default of 0 is passed unchanged to the PollingTimer when polling starts.
		/// </summary>
		private int pollingIntervalInMs = 0;
		/// <summary>
		/// Gets or sets the polling interval in ms.
		/// </summary>
		/// <value>The polling interval in ms.</value>
		public int PollingInterval_ms
		{
			get {
				return this.pollingIntervalInMs;
			}
			set {
				this.pollingIntervalInMs = value;
			}
		}

		/// <summary>
		/// Check if the polling has been started or not.
		/// </summary>
		public bool IsStarted
        {
            get { return this.pollFunctionality != null && this.pollFunctionality.IsRunning(); }
        }

        /// <summary>
        /// Gets the com port.
        /// </summary>
        /// <value>The com port.</value>
        public string COMPort
        {
            get { return comPort; }
        }

		Broadcast broadcast;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string label;

		internal string GetLabel() => this.label;

		internal void SetLabel(string value) => this.label = value;

		internal string GetIdentifier() => this.serialNo;

		internal void SetIdentifier(string value) => this.serialNo = value;

		/// <summary>
		/// Initializes a new instance of the <see cref="MPA">class.</see>
		/// </summary>
		/// <param name="port">The port.</param>
		public MPA(string port)
		{
			this.comPort = port;
			// The list starts empty, so ProbeList is never null before DetectProbes replaces it
			// with the scan result.
			this.ProbeList = new List<Probe>();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="MPA">class.</see>
		/// </summary>
		/// <param name="port">The port.</param>
		/// <param name="broadcast">The broadcast.</param>
		public MPA(string port, Broadcast broadcast)
        {
            this.comPort = port;
			this.broadcast = broadcast;
			this.ProbeList = new List<Probe>();
        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public void Open(bool isFTDI = false)
        {
            try
            {
                // Reopening closes any existing port first, so only one CKPort is held.
                if (this.ckPort != null) this.ckPort.Close();
                if(isFTDI)
				{
                    this.ckPort = new CKPort(this.comPort, isFTDI);
                }
                else
				{
                    this.ckPort = new CKPort(this.comPort); 
                }
                this.ckPort.Open();
            }
            catch (Exception ex)
            {
                // Callers get a plain Exception carrying only the message; the original exception
                // type is not kept.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Detects the probes connected.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public void DetectProbes()
        {
            try
            {
                // Requires Open to have run first. Leftover bytes in the port buffers are
                // discarded before the scan sends its queries.
                this.ckPort.ClearBuffers();

                ProbeScanner probeDetector = new ProbeScanner(this.broadcast);

                this.ProbeList = probeDetector.ScanProbes(this.ckPort);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public void Close()
        {
            try
            {
                // Polling stops before the baseline pressure is sought, while the port is still
                // open (on a closed port each command fails). Errors from both steps are
                // swallowed, and the port is still closed in finally.
                this.StopPolling();
               if(this.poll4MPACT != null && this.ckPort != null)
				{
                    this.poll4MPACT.SeekBaselinePressure();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (this.ckPort != null)
                {
                    try
                    {
                        this.ckPort.Close();
                        // The port is cleared only when Close succeeds; a failing close is
                        // rethrown with just its message.
                        this.ckPort = null;
                    }
                    catch (Exception exClose)
                    {
                        throw new Exception(exClose.Message);
                    }
                }
            }
        }

		/// <summary>
		/// Starts the polling.
		/// </summary>
		/// <param name="tryStartToStartTiming">Start-to-start timing of the polling.</param>
		public void StartPolling(bool tryStartToStartTiming = false)
        {
            // A running timer is stopped first, so at most one PollingTimer uses the port.
            this.StopPolling();

			// A null ticker distinguishes this overload from the Sebumeter one.
			ProbeMeasurementRunner strategy = new ProbeMeasurementRunner(this.ckPort, this.broadcast, this.ProbeList, null);

			this.pollFunctionality = new PollingTimer(strategy, this.pollingIntervalInMs, tryStartToStartTiming, this.broadcast);
            this.pollFunctionality.Start();
        }

		/// <summary>
		/// Starts the sebumeter polling.
		/// </summary>
		/// <param name="SebumTicker">The sebum ticker.</param>
		/// <param name="tryStartToStartTiming">Start-to-start timing of the polling.</param>
		public void StartPolling(int SebumTicker, bool tryStartToStartTiming = false)
        {
            this.StopPolling();

			ProbeMeasurementRunner strategy = new ProbeMeasurementRunner(this.ckPort, this.broadcast, this.ProbeList, SebumTicker);

            this.pollFunctionality = new PollingTimer(strategy, this.pollingIntervalInMs, tryStartToStartTiming, this.broadcast);
            this.pollFunctionality.Start();
        }

		public void StartMPACTPolling(int SebumTicker, bool tryStartToStartTiming = false)
		{
			this.StopPolling();

			// Unlike the other pollers, this strategy receives the whole MPA rather than the port
			// and probe list.
			this.poll4MPACT = new GenericPollerMPACTStrategy(this, this.broadcast, SebumTicker);

			this.pollFunctionality = new PollingTimer(this.poll4MPACT, this.pollingIntervalInMs, tryStartToStartTiming, this.broadcast);
			this.pollFunctionality.Start();
		}

		/// <summary>
		/// Stops the polling.
		/// </summary>
		public void StopPolling()
        {
            if (this.pollFunctionality != null)
            {
                this.pollFunctionality.Stop();
                // Clearing the field makes IsStarted false and lets StopPolling be called again
                // safely.
                this.pollFunctionality = null;
            }
        }

		bool IEquatable<MPA>.Equals(MPA other)
		{
			if (other == null) return false;

			// Adapters are equal when their serial numbers match, ignoring case. This only applies
			// through IEquatable<MPA>; Equals(object) still compares references.
			return string.Equals(this.GetIdentifier(), other.GetIdentifier(), StringComparison.InvariantCultureIgnoreCase);
		}

		private PollingTimer pollFunctionality = null;
        /// <summary>
        /// Gets a value indicating whether a CutoDual is available.
        /// </summary>
		public bool IsCutoDualAvailable
        {
            // This stays false until StartMPACTPolling has created the MPACT poller.
            get { return this.poll4MPACT !=null && this.poll4MPACT.IsCutoDualAvailable; }
        }
    }
}
