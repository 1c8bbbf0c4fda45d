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
        /// Every Raise method reads the handler once and calls it only when it is set, so raising
        /// with no subscribers does nothing, and an unsubscribe meanwhile cannot make it null.
        /// </summary>
        internal void RaiseSimpleMessage(string message)
        {
            this.SimpleMessage?.Invoke(this, new SimpleMessageEventArgs() {Message = message});
        }

        internal void RaiseSimpleMessageEx(Probe probe, string message)
        {
            this.SimpleMessageEx?.Invoke(this, new SimpleMessageExEventArgs(probe, message));
        }

        /// <summary>
        /// Carries the exception unchanged inside the event args.
        /// </summary>
        internal void RaiseCriticalMessage(Exception ex)
        {
            this.CriticalMessage?.Invoke(this, new CriticalMessageEventArgs() {Ex = ex});
        }

        /// <summary>
        /// IsDeviceAvailable is copied from the exception so subscribers need not inspect it.
        /// </summary>
        internal void RaiseCriticalDeviceMessage(DevicePollingStoppedException ex)
        {
            this.CriticalDeviceMessage?.Invoke(this, new CriticalDeviceMessageEventArgs() {Ex = ex, IsDeviceAvailable = ex.IsDeviceAvailable});
        }

        internal void RaiseProbeMeasurement(Probe probe, ProbeMeasureValue measureValue)
        {
            this.ProbeMeasurement?.Invoke(this, new SimpleProbeMeasureValueEventArgs(probe, measureValue));
        }

        /// <summary>
        /// Sends the probe with a null MeasureValue, so handlers must allow for null.
        /// </summary>
        internal void RaiseContinuousMeasurementEnded(Probe probe)
        {
            this.ContinuousMeasurementEnded?.Invoke(this, new SimpleProbeMeasureValueEventArgs(probe, null));
        }

        internal void RaiseProbeError(Probe probe, ProbeError error)
        {
            this.ProbeError?.Invoke(this, new ProbeErrorEventArgs(probe, error));
        }

        internal void RaiseCutoDualError(Probe probe, CutoDualError dualError)
        {
            this.CutoDualError?.Invoke(this, new CutoDualErrorEventArgs(probe, dualError));
        }

        /// <summary>
        /// The event args are passed through unchanged, so DoMeasurement fills in step, values and
        /// buffer before calling this.
        /// </summary>
        internal void RaiseCutoMeasurement(CutometerMeasurementEventArgs eventArgs)
        {
            this.CutoMeasurement?.Invoke(this, eventArgs);
        }

        internal void RaiseAirBoxMeasurement(AirBoxMeasurementEventArgs eventArgs)
        {
            this.AirBoxMeasurement?.Invoke(this, eventArgs);
        }

        internal void RaiseSebumMeasurement(SebumMeasurementEventArgs eventArgs)
        {
            this.SebumMeasurement?.Invoke(this, eventArgs);
        }

        internal void RaiseMeibometerMeasurement(MeibometerMeasurementEventArgs eventArgs)
        {
            this.MeibometerMeasurement?.Invoke(this, eventArgs);
        }

        internal void RaiseDeviceConnected(DeviceNotificationEventArgs eventArgs)
        {
            this.DeviceConnected?.Invoke(this, eventArgs);
        }

        internal void RaiseDeviceDisconnected(DeviceNotificationEventArgs eventArgs)
        {
            this.DeviceDisconnected?.Invoke(this, eventArgs);
        }
    }
}
