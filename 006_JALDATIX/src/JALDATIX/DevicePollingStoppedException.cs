/*
 * Wraps the error that ended polling; Execute passes the COM port as message and whether its port
 * was open.
 */
using System;

namespace JALDATIX 
{
    public class DevicePollingStoppedException : Exception
    {
        public bool IsDeviceAvailable { get; set; }
        public DevicePollingStoppedException(string message, Exception inner, bool isDeviceConnected) : base(message, inner)
        {
            IsDeviceAvailable = isDeviceConnected;
        }
    }
}
