/*
 * Finds the MPA units attached through FTDI USB converters and keeps them in the MPAs list, along
 * with a map from serial number to COM port. DiscoverMpas enumerates FTDI devices and briefly
 * opens each one whose ID matches a fixed value, to read its COM port. It then builds an MPA for
 * that port through the Factory. Start adds WMI watchers whose events reach MPAEventArrived, which
 * rediscovers or closes the matching MPA and raises connect or disconnect events on the shared
 * Broadcast. Alarms from that Broadcast reach OnCriticalDevice_RaisingAlarm, which may reopen the
 * MPA. Only these two handlers take handlerLock; the public methods do not.
 */
using App.Resources;
using FTD2XX_NET;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;

namespace JALDATIX
{
    public class MpaManagementNotification
    {

        /// <summary>
        /// Gates the Console diagnostics in DiscoverMpas and AddPortNumber; being static, one
        /// setting applies to every instance.
        /// </summary>
        internal static bool DebugLogging = false;
        private const string InsertQuery = "__InstanceCreationEvent";
        private const string RemoveQuery = "__InstanceDeletionEvent";
        private IntPtr devNotificationHandle = IntPtr.Zero;
        /// <summary>
        /// Overwritten by each DiscoverMpas call and used there as the size of _info and the bound
        /// of the device loop.
        /// </summary>
        private uint ftdiDeviceCount = 0;
        FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_OK;
        /// <summary>
        /// Never null after the constructor, which creates a Broadcast when none is passed in.
        /// </summary>
        private Broadcast broadCast;
        /// <summary>
        /// Parsed once when the type is initialised; a malformed resource string makes that
        /// initialisation throw. The value is passed in every DeviceNotificationEventArgs raised
        /// here.
        /// </summary>
        private static Guid guidInterface = new System.Guid(ResourceStrings.Text019());

        // flags for device broadcast data
        internal const uint DeviceNotifyWindowHandle = 0x0000;  // registers window handle with data type DEV_BROADCAST_HDR
        internal const uint DeviceNotifyServiceHandle = 0x0001;
        internal const uint DeviceNotifyAllInterfaceClasses = 0x0004;  // registers window handle with ALL interface classes
        internal const uint DeviceNotifyFlagsAll = 0x0219;

        internal const uint DbtDeviceArrival = 0x8000;      // device attached 
        internal const uint DbtDeviceRemoveComplete = 0x8004;      // device removed 

        internal const uint StatusOk = 0;
        internal const uint StatusInvalidHandle = 2;
        internal const uint StatusDeviceNotFound = 3;
        internal const uint StatusAccessDenied = 5;
        internal const uint StatusInsufficientResources = 6;

        /// <summary>
        /// Reallocated on each discovery with one node per device reported by the driver.
        /// </summary>
        FTDI.FT_DEVICE_INFO_NODE[] _info = null;

        Factory mpaFactory;
        /// <summary>
        /// Maps MPA serial number (key) to COM port (value). Entries are replaced by AddPortNumber
        /// but not removed when an MPA closes, so OpenMPA can still find the serial number for a
        /// port after a disconnect.
        /// </summary>
        Dictionary<string, string> ComPortDictionary;
        /// <summary>
        /// Taken by the WMI and alarm handlers, so that they run one at a time on the lists and the
        /// FTDI handle.
        /// </summary>
        private readonly object handlerLock = new object();

        /// <summary>
        /// A single FTDI handle shared by all discovery; DiscoverMpas opens it for one device at a
        /// time and closes it again.
        /// </summary>
        FTDI fTDI;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        List<MPA> _mpaList;

        /// <summary>
        /// The mpaList property gets/sets the mpaList.
        /// </summary>
        public List<MPA> MPAs
        {
            get { return _mpaList; }
            // GetMPAList replaces the list object, so a caller holding an earlier reference keeps
            // the old list.
            private set { _mpaList = value; }
        }


        #region DLL Imports
        /// <summary>
        /// Registers the device notification.
        /// </summary>
        /// <param name="p0">The p0.</param>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr p0, IntPtr p1, uint p2);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool UnregisterDeviceNotification(IntPtr p0);

        // All structs needed for Device notification
        internal struct DeviceBroadcastHeader
        {

            public uint Size;

            public uint DeviceType;

            public uint Reserved;

        }

        internal struct DeviceBroadcastInterface
        {

            public uint Size;

            public uint DeviceType;

            public uint Reserved;

            public Guid ClassGuid;

            /// <summary>
            /// ByValTStr with SizeConst 261 marshals Name as an inline fixed-size character array,
            /// so the marshalled struct size includes those 261 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string Name;

        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether MPA restart automatically or not when problem or connection is lost.
        /// </summary>
        /// <value>
        ///   <c>true</c> if automatically restart; otherwise, <c>false</c>.
        /// </value>
        public bool AutoRestart
        {
            // Read only by OnCriticalDevice_RaisingAlarm. It defaults to false, in which case
            // every alarm for a listed MPA closes it.
            get { return _autoRestart; }
            set { _autoRestart = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _autoRestart;

        /// <summary>
        /// Gets the get broadcat.
        /// </summary>
        /// <value>
        /// The get broadcat.
        /// </value>
        public Broadcast GetBroadcat
        {
            // Returns the Broadcast passed to, or created in, the constructor.
            get
            {
                return broadCast;
            }
        }

        /// <summary>
        /// Builds a new list without touching MPAs, but records each accepted device in
        /// ComPortDictionary. With open and detect both true, an MPA is kept only if it reports at
        /// least one probe. Otherwise every MPA created is closed and kept. It returns an empty
        /// list if counting fails or no device is present.
        /// </summary>
        internal List<MPA> DiscoverMpas(bool open = true, bool detect = true)
        {

            var mpaList = new List<MPA>();

            ftStatus = fTDI.GetNumberOfDevices(ref ftdiDeviceCount);
            if (ftStatus == FTDI.FT_STATUS.FT_OK)
            {
                if (DebugLogging) Console.WriteLine(ResourceStrings.Text002() + ftdiDeviceCount.ToString());
            }
            else
            {
                if (DebugLogging) { Console.WriteLine(ResourceStrings.Text003() + ftStatus.ToString() + ResourceStrings.Text004()); }
                return mpaList;
            }
            if (ftdiDeviceCount == 0) // If no devices available, return
            {
                if (DebugLogging) { Console.WriteLine(ResourceStrings.Text003() + ftStatus.ToString() + ResourceStrings.Text004()); }
                return mpaList;
            }
            else
            {
                // Allocate storage for device info list
                int retriesLeft = 5;
                // One info node is allocated per device the driver counted.
                _info = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];

               
                while (ftdiDeviceCount > 0 && _info == null && retriesLeft > 0)
                {
                    Thread.Sleep(500);
                    _info = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
                    retriesLeft--;
                }

                retriesLeft = 5;
                // Right after plug-in the list can hold only unknown-type entries. The loop below
                // re-reads it up to 5 times, 500 ms apart (at most 2.5 s), until an entry has a
                // known type.
                ftStatus = fTDI.GetDeviceList(_info);



                bool foundMPA = false;
                foreach (var deviceInfo in _info)
                {
                    foundMPA = deviceInfo.Type != FTDI.FT_DEVICE.FT_DEVICE_UNKNOWN;
                    if (foundMPA) break;
                }
                while (ftdiDeviceCount > 0 && !foundMPA && retriesLeft > 0)
                {
                    Thread.Sleep(500);
                    ftStatus = fTDI.GetDeviceList(_info);
                    foreach (var deviceInfo in _info)
                    {
                        foundMPA = deviceInfo.Type != FTDI.FT_DEVICE.FT_DEVICE_UNKNOWN;
                        if (foundMPA) break;
                    }
                    retriesLeft--;
                }

                // Only the status of the last GetDeviceList call is checked; if it is not OK, the
                // still-empty list is returned.
                if (ftStatus == FTDI.FT_STATUS.FT_OK)
                {
                    for (uint i = 0; i < ftdiDeviceCount; i++)
                    {
                        // Devices whose ID differs from this fixed value are skipped.
                        if ((1129010482 == _info[i].ID)) //CKs PID
                        {
                            var serialNum = _info[i].SerialNumber.ToString();
                            // The device is opened only to read its COM port name. The handle is
                            // closed before an MPA is created on that port.
                            ftStatus = fTDI.OpenBySerialNumber(serialNum);
                            if (ftStatus == FTDI.FT_STATUS.FT_OK)
                            {
                                fTDI.GetCOMPort(out string comPort);
                                fTDI.Close();
                                if (!string.IsNullOrEmpty(comPort))
                                {
                                    //  Create a new MPA otherwise.
                                    MPA internalMPA = mpaFactory.CreateAndInitMPA(comPort);
                                    // A null result from the factory leaves the device out of the
                                    // list and the port map.
                                    if (internalMPA != null)
                                    {
                                        if (open && detect)
                                        {
                                            // With probe detection requested, an MPA that reports
                                            // no probes is left out of the returned list and out
                                            // of the port map.
                                            if (internalMPA.ProbeList.Any())
                                            {
                                                internalMPA.SetIdentifier(serialNum);
                                                mpaList.Add(internalMPA);
                                                AddPortNumber(serialNum, comPort);
                                            }
                                        }
                                        else
                                        {
                                            // When opening or detection is not requested, the MPA
                                            // is closed and returned, so it can be opened later.
                                            internalMPA.Close();
                                            internalMPA.SetIdentifier(serialNum);
                                            mpaList.Add(internalMPA);
                                            AddPortNumber(serialNum, comPort);
                                        }

                                    }


                                }
                            }
                        }
                    }
                }

                return mpaList;
            }




        }

        /// <summary>
        /// Null until AddMPAEventWatcher creates them; RemoveMPAEventWatcher sets them back to
        /// null.
        /// </summary>
        ManagementEventWatcher insertWatcher = null;
        ManagementEventWatcher removeWatcher = null;
        /// <summary>
        /// Initializes a new instance of the <see cref="MpaManagementNotification" /> class.
        /// </summary>
        /// <param name="broadCast">The broad cast.</param>
        public MpaManagementNotification(Broadcast broadCast = null)
        {
            // The Factory receives the same Broadcast, and the alarm handler is subscribed on it
            // here, so alarms start arriving from construction on.
            MPAs = new List<MPA>();
            ComPortDictionary = new Dictionary<string, string>();
            this.fTDI = new FTDI();
            this.broadCast = broadCast;
            if (this.broadCast == null)
            {
                this.broadCast = new Broadcast();
            }
            mpaFactory = new Factory(this.broadCast);
            this.broadCast.SubScribeNotificationEvent(OnCriticalDevice_RaisingAlarm);
        }


        /// <summary>
        /// Adds an event watcher for MPA device insert and remove
        /// </summary>
        /// <param name="withinInterval"></param>
        /// <returns></returns>
        public bool AddMPAEventWatcher(EventArrivedEventHandler mPAInsertHandler, EventArrivedEventHandler mPARemoveHandler, TimeSpan withinInterval)
        {
            // A null handler skips its watcher. Insert events are polled every withinInterval;
            // remove events are polled every second. Any exception stops and disposes both
            // watchers, and false is returned.
            try
            {
                var deviceScope = new ManagementScope(ResourceStrings.Text005());
                deviceScope.Options.EnablePrivileges = true;

                if (mPAInsertHandler != null)
                {
                    var insertQuery = new WqlEventQuery(ResourceStrings.Text006(), withinInterval, ResourceStrings.Text007());
                    insertWatcher = new ManagementEventWatcher(deviceScope, insertQuery);
                    insertWatcher.EventArrived += new EventArrivedEventHandler(mPAInsertHandler);
                    insertWatcher.Start();
                }
                // Add watcher for remove
                if (mPARemoveHandler != null)
                {
                    // The remove watcher uses a fixed 1 second polling interval and ignores
                    // withinInterval.
                    var removeQuery = new WqlEventQuery(ResourceStrings.Text008(), new TimeSpan(0, 0, 1), ResourceStrings.Text007());
                    removeWatcher = new ManagementEventWatcher(deviceScope, removeQuery);
                    removeWatcher.EventArrived += new EventArrivedEventHandler(mPARemoveHandler);
                    removeWatcher.Start();

                }



                return true;
            }
            catch (Exception)
            {

                RemoveMPAEventWatcher();
                return false;
            }
        }

        /// <summary>
        /// Removes the event watcher.
        /// </summary>
        public void RemoveMPAEventWatcher()
        {
            // A repeated call does nothing more, because each watcher field is null after the
            // first call.
            if (insertWatcher != null)
            {
                insertWatcher.Stop();
                insertWatcher.Dispose();
                insertWatcher = null;
            }
            if (removeWatcher != null)
            {
                removeWatcher.Stop();
                removeWatcher.Dispose();
                removeWatcher = null;
            }


        }
        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            // One handler serves both watchers; MPAEventArrived tells insert from remove by the
            // event class name. Insertions are polled every 3 seconds.
            return AddMPAEventWatcher(new EventArrivedEventHandler(MPAEventArrived), new EventArrivedEventHandler(MPAEventArrived), new TimeSpan(0, 0, 3));
        }
        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            RemoveMPAEventWatcher();

            // Only MPAs that report IsStarted are closed, and all of them stay in MPAs.
            foreach (var item in MPAs)
            {
                if (item.IsStarted)
                {
                    item.Close();
                }
            }

        }

        /// <summary>
        /// Disconnects the MPA.
        /// </summary>
        /// <param name="mPA">The MPA.</param>
        /// <returns></returns>
        public bool DisconnectMPA(MPA mPA)
        {
            try
            {
                // Returns false when the MPA is null or not in MPAs.
                return CloseMPA(mPA);

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Opens the MPA on the given COM port.
        /// </summary>
        /// <param name="comPort">The COM port.</param>
        /// <returns></returns>
        public bool OpenMPA(string comPort)
        {
            // A listed MPA on this port is reopened, has its probes detected and starts polling.
            // If it finds no probes, it is closed and removed, and false is returned. An unlisted
            // port gets a new MPA from the factory, which is added to MPAs; true means the factory
            // returned one.
            try
            {

                var mpa = MPAs.FirstOrDefault(m => m.COMPort == comPort);

                if (mpa != null)
                {
                    mpa.Open(isFTDI: false);
                    mpa.DetectProbes();
                    if (mpa.ProbeList.Any())
                    {
                        mpa.StartMPACTPolling(30, tryStartToStartTiming: false);
                    }
                    else
                    {
                        CloseMPA(mpa);
                        return false;
                    }
                }
                else
                {
                    if (mpaFactory == null)
                    {
                        mpaFactory = new Factory(broadCast);
                    }

                    var internalMPA = mpaFactory.CreateAndInitMPA(comPort);
                    if (internalMPA != null)
                    {
                        // If the port is already mapped, the MPA is given the serial number from
                        // that mapping. The first SetIdentifier call passes the port string
                        // itself and is then overridden by the key lookup.
                        if (ComPortDictionary.ContainsValue(comPort))
                        {
                            var renameSnKey = ComPortDictionary.Values.FirstOrDefault(s => s == comPort);
                            internalMPA.SetIdentifier(renameSnKey);
                            renameSnKey = ComPortDictionary.FirstOrDefault(k => k.Value == comPort).Key;
                            internalMPA.SetIdentifier(renameSnKey);
                        }
                        // The new MPA is added without AddPortNumber, so ComPortDictionary is
                        // unchanged here.
                        MPAs.Add(internalMPA);


                    }
                    return internalMPA != null;

                }
                return true;

            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Gets the list of connected MPAs.
        /// </summary>
        /// <param name="open">if set to <c>true</c> [open].</param>
        /// <param name="detect">if set to <c>true</c> [detect].</param>
        /// <returns></returns>
        public List<MPA> GetMPAList(bool open = true, bool detect = true)
        {

            // Closes the MPAs that were in the list, so that their ports can be found again, and
            // replaces the list.
            foreach (var item in MPAs.ToList()) CloseMPA(item);
            MPAs = new List<MPA>();

            // Discovery runs only after every previous MPA has been closed. AddMPA then records
            // each result in both MPAs and the port map.
            var mpaList = DiscoverMpas(open, detect);
            foreach (var item in mpaList)
            {
                AddMPA(item);
            }
            return MPAs;




        }

        /// <summary>
        /// Splits on the two resource separators and returns the middle piece only when there are
        /// exactly three pieces. Otherwise it returns null. A null input throws.
        /// </summary>
        internal static string ParseDeviceKey(string deviceString)
        {
            string comPort = null;
            var splitter = new string[] { ResourceStrings.Text009(), ResourceStrings.Text010() };
            var deviceLines = deviceString.Split(splitter, StringSplitOptions.None);
            if (deviceLines != null && deviceLines.Length == 3)
            {
                comPort = deviceLines[1];
            }

            return comPort;
        }

        /// <summary>
        /// Splits on '+' and '#' and returns the fourth piece, cut to 8 characters. For
        /// "a+b+c+123456789#x", the pieces are a, b, c, 123456789 and x, giving "12345678". Null or
        /// empty input, or fewer than four pieces, returns null.
        /// </summary>
        internal static string ParseProbeSerial(string deviceString)
        {
            if (string.IsNullOrEmpty(deviceString)) return null;
            var splitter = new char[] { '+', '#' };
            string sn = null;
            var splittedValues = deviceString.Split(splitter);
            if (splittedValues != null && splittedValues.Length >= 4)
            {
                sn = splittedValues[3];
                if (sn.Length >= 8)
                    sn = sn.Substring(0, 8); // only 8 digits are necessary.
            }
            return sn;
        }

        #region private methods
        /// <summary>
        /// Handles both WMI watchers. Only target instances of the expected class are processed,
        /// and only device IDs whose first piece matches the expected resource value. The third
        /// piece of that ID is the serial number. An insert rediscovers devices and announces the
        /// one with that serial number. A remove closes the listed MPA with that serial number and
        /// announces the disconnect.
        /// </summary>
        private void MPAEventArrived(object sender, EventArrivedEventArgs e)
        {
            string className = e.NewEvent.ClassPath.ClassName;

            var deviceEvent = e.NewEvent[ResourceStrings.Text011()] as ManagementBaseObject;
            if (deviceEvent != null && deviceEvent.ClassPath.ClassName == ResourceStrings.Text012())
            {
                // Each value keeps the text after the first '='. A property missing its '=' throws
                // IndexOutOfRangeException here, inside the watcher callback.
                var caption = (deviceEvent[ResourceStrings.Text013()] as string).Replace(ResourceStrings.Text014(), string.Empty).Split('=')[1];
                var devID = (deviceEvent[ResourceStrings.Text015()] as string).Replace(ResourceStrings.Text014(), string.Empty).Split('=')[1];
                var splitter = new string[] { ResourceStrings.Text016() };
                var devIDArray = devID.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

                // The lock covers the whole if statement below; the parsing above runs outside it.
                lock (handlerLock)
                if (devIDArray[0] == ResourceStrings.Text017())
                {
                    var deviceSn = devIDArray[2];
                    if (className == ResourceStrings.Text006())
                    {
                        // Discovery without opening or detection keeps every matching device,
                        // already closed. Only the entry whose identifier equals the serial number
                        // is used, and the rest are dropped.
                        var mpaConnectedList = DiscoverMpas(open: false, detect: false);
                        var mpa = mpaConnectedList?.FirstOrDefault(m => m.GetIdentifier() == deviceSn);

                        if (mpa != null)
                        {
                            mpa.SetLabel(caption);
                            AddMPA(mpa);
                            if (this.broadCast != null)
                            {
                                this.broadCast.RaiseDeviceConnected(new DeviceNotificationEventArgs(true, guidInterface, caption, mpa));
                            }
                        }
                    }
                    else if (className == ResourceStrings.Text008())
                    {
                        // Only MPAs already in the list are matched, so a removal of an unknown
                        // device raises no event.
                        var mpa = MPAs.FirstOrDefault(m => m.GetIdentifier() == deviceSn);

                        if (mpa != null)
                        {
                            CloseMPA(mpa);
                            if (this.broadCast != null)
                            {
                                this.broadCast.RaiseDeviceDisconnected(new DeviceNotificationEventArgs(false, guidInterface, caption, mpa));
                            }
                        }


                    }

                }
            }

        }

        /// <summary>
        /// Stores the COM port of an MPA serial number.
        /// </summary>
        private void AddPortNumber(string serialNumber, string comPort)
        {
            // Any existing entry is replaced, so the port seen last for a serial number wins.
            if (ComPortDictionary.ContainsKey(serialNumber))
            {
                ComPortDictionary.Remove(serialNumber);
            }
            ComPortDictionary.Add(serialNumber, comPort);
            if (DebugLogging) Console.WriteLine(string.Format(ResourceStrings.Text018(), serialNumber, comPort));
        }

        /// <summary>
        /// Adds the MPA.
        /// </summary>
        /// <param name="mPA">The MPA.</param>
        /// <returns></returns>
        private bool AddMPA(MPA mPA)
        {
            // Removing and re-adding moves an existing MPA to the end of the list. The method
            // always returns true.
            if (MPAs.Contains(mPA))
            {
                MPAs.Remove(mPA);
            }
            MPAs.Add(mPA);
            if (!string.IsNullOrEmpty(mPA.GetIdentifier()) && !string.IsNullOrEmpty(mPA.COMPort))
            {
                AddPortNumber(mPA.GetIdentifier(), mPA.COMPort);
            }

            return true;
        }
        /// <summary>
        /// Closes the MPA.
        /// </summary>
        /// <param name="mPA">The MPA.</param>
        /// <returns></returns>
        private bool CloseMPA(MPA mPA)
        {
            // Exceptions from Close are swallowed, and the MPA is removed anyway. False is
            // returned only for a null MPA or one not in the list.
            var closed = false;
            if (mPA != null && MPAs.Contains(mPA))
            {
                try
                {
                    mPA.Close();
                }
                catch
                {
                }
                MPAs.Remove(mPA);
                closed = true;
            }
            return closed;

        }

        /// <summary>
        /// The alarm's exception message is taken as the COM port and matched against the listed
        /// MPAs. A null e.Ex throws before the lock. A null or empty message is ignored.
        /// </summary>
        private void OnCriticalDevice_RaisingAlarm(object sender, CriticalDeviceMessageEventArgs e)
        {
            var devicePort = e.Ex.Message;
            lock (handlerLock)
            if (!string.IsNullOrEmpty(devicePort))
            {
                var mpa = MPAs.FirstOrDefault(m => m.COMPort == devicePort);
                if (mpa != null)
                {

                    // With AutoRestart on and the device still available, a successful OpenMPA
                    // ends handling without closing the MPA or raising a disconnect.
                    if (AutoRestart && e.IsDeviceAvailable)
                    {
                        try
                        {
                            // An exception from OpenMPA is ignored, and handling falls through to
                            // close the MPA.
                            if (OpenMPA(devicePort)) return;
                        }
                        catch (Exception)
                        {
                        }

                    }


                    CloseMPA(mpa);
                    if (this.broadCast != null)
                    {
                        // IsConnected is set from e.IsDeviceAvailable, so this disconnect event
                        // can report true; the alarm's exception is attached.
                        this.broadCast.RaiseDeviceDisconnected(new DeviceNotificationEventArgs(e.IsDeviceAvailable, guidInterface, mpa.GetLabel(), mpa, e.Ex));
                    }

                }
            }
        }
        #endregion
    }
}
