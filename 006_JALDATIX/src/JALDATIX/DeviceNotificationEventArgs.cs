using System;
using System.Diagnostics;

namespace JALDATIX
{
    /// <summary>
    /// Event data for a device connection change.
    /// </summary>
    public class DeviceNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get { return _isConnected; }
            private set { _isConnected = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isConnected;

        /// <summary>
        /// Gets the device interface GUID.
        /// </summary>
        internal Guid InterfaceGuid
        {
            get { return _mpaDeviceGuid; }
            private set { _mpaDeviceGuid = value; }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid _mpaDeviceGuid;

        public MPA MPA
        {
            get { return _mpa; }
            private set { _mpa = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MPA _mpa;

        /// <summary>
        /// Gets the device name.
        /// </summary>
        internal string DeviceName
        {
            get { return _mpaDeviceInstanceId; }
            private set { _mpaDeviceInstanceId = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _mpaDeviceInstanceId;

        /// <summary>
        /// Gets the exception that caused the notification, if any.
        /// </summary>
        public Exception Exception
        {
            get { return _ex; }
            private set { _ex = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Exception _ex;
        /// <summary>
        /// IsConnected takes the caller's value directly. On the alarm path this is "device still
        /// available", so a disconnect notification can carry true.
        /// </summary>
        internal DeviceNotificationEventArgs(bool isConnected, Guid interfaceGuid, string instanceId, MPA mpa, Exception ex = null)
        {
            IsConnected = isConnected;
            InterfaceGuid = interfaceGuid;
            DeviceName = instanceId;
            MPA = mpa;
            Exception = ex;
        }
    }

}
