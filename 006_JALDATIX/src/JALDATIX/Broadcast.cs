using System;

namespace JALDATIX
{
    /// <summary>
    /// Broadcasts device events.
    /// </summary>
    /// <example>
    /// <code>
    /// void Form1_Load(object sender, EventArgs e)
    /// {
    ///     Util.broadcaster.SimpleMessage += delegate(object sender, SimpleMessageEventArgs m) {
    ///         MessageBox.Show(m.Message);
    ///     };
    /// }
    /// 
    /// void Form1_Shown(object sender, EventArgs e)
    /// {
    ///     Util.Connect();
    /// }
    /// 
    /// void Form1_FormClosing(object sender, FormClosingEventArgs e)
    /// {
    ///     Util.Disconnect();
    /// }
    /// </code>
    /// </example>
    public class Broadcast
    {
        /// <summary> Provides simple message from devices. </summary>
        public event EventHandler<SimpleMessageEventArgs> SimpleMessage;
        /// <summary> Provides message with unit from devices. </summary>
        public event EventHandler<SimpleMessageExEventArgs> SimpleMessageEx;
        /// <summary> Provides CriticalMessage. </summary>
        public event EventHandler<CriticalMessageEventArgs> CriticalMessage;
        /// <summary> Provides probe triggered error from devices. </summary>
        public event EventHandler<ProbeErrorEventArgs> ProbeError;
        /// <summary> Provides probe triggered dualerror from devices. </summary>
        public event EventHandler<CutoDualErrorEventArgs> CutoDualError;
        /// <summary> Provides simple measured value of probe in probe right after measurement. </summary>
        public event EventHandler<SimpleProbeMeasureValueEventArgs> ProbeMeasurement;
        /// <summary> Provides CutoMeasurement event. </summary>
        public event EventHandler<CutometerMeasurementEventArgs> CutoMeasurement;
        /// <summary> Provides AirBoxMeasuremet event. </summary>
        public event EventHandler<AirBoxMeasurementEventArgs> AirBoxMeasurement;
        /// <summary> Provides SebumMeasurement event. </summary>
        public event EventHandler<SebumMeasurementEventArgs> SebumMeasurement;
        /// <summary> Provides MeibometerMeasurement event. </summary>
        public event EventHandler<MeibometerMeasurementEventArgs> MeibometerMeasurement;
        /// <summary> Provides ContinuousMeasurement event. </summary>
        public event EventHandler<SimpleProbeMeasureValueEventArgs> ContinuousMeasurementEnded;
        /// <summary> Provides DeviceConnected event. </summary>
        public event EventHandler<DeviceNotificationEventArgs> DeviceConnected;
        /// <summary> Provides DeviceDisconnected event. </summary>
        public event EventHandler<DeviceNotificationEventArgs> DeviceDisconnected;

        /// <summary> Status of checkcal </summary>
        public enum CheckcalStatus
        {
            /// <summary> CheckCal Succeed </summary>
            Successed,
            /// <summary> CheckCal Failed </summary>
            Failed = -1
        }

        /// <summary>
        /// Internal only; hosts subscribe to CriticalMessage, not to this event.
        /// </summary>
        internal event EventHandler<CriticalDeviceMessageEventArgs> CriticalDeviceMessage;

        internal void SubScribeNotificationEvent(EventHandler<CriticalDeviceMessageEventArgs> handler) => this.CriticalDeviceMessage += handler;

        /// <summary>
        /// Every Raise method checks the handler for null, so raising with no subscribers does
        /// nothing. The handler is read twice, so an unsubscribe between the check and the call can
        /// leave it null.
        /// </summary>
        internal void RaiseSimpleMessage(string b)
        {
            if (this.SimpleMessage != null)
                this.SimpleMessage(this, new SimpleMessageEventArgs() {Message = b});
        }

        internal void RaiseSimpleMessageEx(Probe a, string b)
        {
            if (this.SimpleMessageEx != null)
                this.SimpleMessageEx(this, new SimpleMessageExEventArgs(a, b));
        }

        /// <summary>
        /// Carries the exception unchanged inside the event args.
        /// </summary>
        internal void RaiseCriticalMessage(Exception ex)
        {
            if (this.CriticalMessage != null)
                this.CriticalMessage(this, new CriticalMessageEventArgs() {Ex = ex});
        }

        /// <summary>
        /// IsDeviceAvailable is copied from the exception so subscribers need not inspect it.
        /// </summary>
        internal void RaiseCriticalDeviceMessage(DevicePollingStoppedException ex)
        {
            if (this.CriticalDeviceMessage != null)
                this.CriticalDeviceMessage(this, new CriticalDeviceMessageEventArgs() {Ex = ex, IsDeviceAvailable = ex.IsDeviceAvailable});
        }

        internal void RaiseProbeMeasurement(Probe probe, ProbeMeasureValue measureValue)
        {
            if (this.ProbeMeasurement != null)
                this.ProbeMeasurement(this, new SimpleProbeMeasureValueEventArgs(probe, measureValue));
        }

        /// <summary>
        /// Sends the probe with a null MeasureValue, so handlers must allow for null.
        /// </summary>
        internal void RaiseContinuousMeasurementEnded(Probe probe)
        {
            if (this.ContinuousMeasurementEnded != null)
                this.ContinuousMeasurementEnded(this, new SimpleProbeMeasureValueEventArgs(probe, null));
        }

        internal void RaiseProbeError(Probe probe, ProbeError error)
        {
            if (this.ProbeError != null)
                this.ProbeError(this, new ProbeErrorEventArgs(probe, error));
        }

        internal void RaiseCutoDualError(Probe probe, CutoDualError dualError)
        {
            if (this.CutoDualError != null)
                this.CutoDualError(this, new CutoDualErrorEventArgs(probe, dualError));
        }

        /// <summary>
        /// The event args are passed through unchanged, so DoMeasurement fills in step, values and
        /// buffer before calling this.
        /// </summary>
        internal void RaiseCutoMeasurement(CutometerMeasurementEventArgs eventArgs)
        {
            if (this.CutoMeasurement != null)
                this.CutoMeasurement(this, eventArgs);
        }

        internal void RaiseAirBoxMeasurement(AirBoxMeasurementEventArgs eventArgs)
        {
            if (this.AirBoxMeasurement != null)
                this.AirBoxMeasurement(this, eventArgs);
        }

        internal void RaiseSebumMeasurement(SebumMeasurementEventArgs eventArgs)
        {
            if (this.SebumMeasurement != null)
                this.SebumMeasurement(this, eventArgs);
        }

        internal void RaiseMeibometerMeasurement(MeibometerMeasurementEventArgs eventArgs)
        {
            if (this.MeibometerMeasurement != null)
                this.MeibometerMeasurement(this, eventArgs);
        }

        internal void RaiseDeviceConnected(DeviceNotificationEventArgs eventArgs)
        {
            if (this.DeviceConnected != null)
                this.DeviceConnected(this, eventArgs);
        }

        internal void RaiseDeviceDisconnected(DeviceNotificationEventArgs obj)
        {
            if (this.DeviceDisconnected != null)
                this.DeviceDisconnected(this, obj);
        }
    }
}
