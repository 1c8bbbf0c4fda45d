/*
 * Base class for probes. It keeps the identity a probe reported (type id, name, serial number,
 * version, bus address) and the CKPort it talks through, and it implements the shared commands.
 * Each command sends a byte array through the port's DoCommand and wraps byte 1 of the reply in a
 * ProbeState or ProbeError. Subclasses override ErrorMessage to give texts for device-specific
 * codes.
 */
using System;
using System.Diagnostics;
using App.Resources;

namespace JALDATIX
{
    public abstract class Probe
    {
        internal Probe(CKPort port, int typeId, string name, string sN, string version, byte address)
        {
            // Apart from Subversion, the port is the only stored value that can change after
            // construction, through SetPort.
            SetPort(port);
            TypeId = typeId;
            Name = name;
            SerialNumber = sN;
            Version = version;
            Address = address;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _typeId;
        public int TypeId
        {
            get { return _typeId; }
            private set { _typeId = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _serialNumber;
        public string SerialNumber
        {
            get { return _serialNumber; }
            private set { _serialNumber = value; }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _version;
        public string Version
        {
            get { return _version; }
            private set { _version = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _subversion;
        public string Subversion
        {
            get { return _subversion; }
            // Only derived classes can set it, so it stays null unless a subclass fills it in.
            protected set { _subversion = value; }
        }

        public string FullVersion
        {
            // The separator from the resources is always added, even when both parts are empty;
            // for example, Version "2.5" with no Subversion gives "2.5" followed by the separator.
            get
            {
                string fullVersion = string.Empty;
                if (!string.IsNullOrEmpty(Version))
                {
                    fullVersion += Version;
                }
                fullVersion += ResourceStrings.Text056();

                if (!string.IsNullOrEmpty(Subversion))
                {
                    fullVersion += Subversion;
                }
                return fullVersion;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte _address;
        public byte Address
        {
            get { return _address; }
            private set { _address = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CKPort port;
        internal CKPort GetPort()
        {
            return port;
        }

        internal void SetPort(CKPort port)
        {
            this.port = port;
        }

        public override string ToString()
        {
            return string.Format(ResourceStrings.Text057(), Name, Address, TypeId, Version, SerialNumber);
        }

        public virtual ProbeState SelectProbe()
        {
            // Sends the probe's own Address as a one-byte command and reads reply byte 1 as the
            // state; a reply shorter than two bytes makes the indexing throw.
            byte[] probeStateByte = GetPort().DoCommand(2, new byte[] { Address });
            return new ProbeState(probeStateByte[1]);
        }

        public virtual ProbeState ReadState()
        {
            // Same reply handling as SelectProbe, but with the fixed command byte 0xB0 instead of
            // the address.
            byte[] probeStateByte = GetPort().DoCommand(2, new byte[] { 0xB0 });
            return new ProbeState(probeStateByte[1]);
        }

        /// <summary>
        /// True only for a ColorimeterFlex whose version is at least 2.5, compared by major and
        /// then minor: "2.5" and "3.0" pass, while "2.4" and a one-part "10" fail. A non-numeric
        /// part throws FormatException, which is rethrown unchanged. Every other probe class gets
        /// false.
        /// </summary>
        private bool isErrorCodeSupported()
        {
            bool isErrorCodeSupported = false;

            var colorimeter = this as ColorimeterFlex;
            if (colorimeter != null)
            {
                try
                {
                    var versionArray = colorimeter.Version.Split('.');
                    if (!(versionArray.Length < 2))
                    {
                        if ((Convert.ToInt32(versionArray[0]) > 2) ||
                            ((Convert.ToInt32(versionArray[0]) == 2)) && (!(Convert.ToInt32(versionArray[1]) < 5)))
                        {
                            isErrorCodeSupported = true;
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
            return isErrorCodeSupported;
        }

        /// <summary>
        /// Compares Version with compareVersion by major and then minor, ignoring any further
        /// parts: "2.5" against "2.5" and "3.0" against "2.9" give true, "2.4" against "2.5" gives
        /// false. A Version with a single part gives false, and the second part of compareVersion
        /// is read only when the majors are equal.
        /// </summary>
        protected bool IsGreaterOrEgal(string compareVersion)
        {
            bool isErrorCodeSupported = false;

                try
                {
                    var versionArray = Version.Split('.');
                    var compareVersionArray = compareVersion.Split('.');
                
                    if (!(versionArray.Length < 2))
                    {
                        if ((Convert.ToInt32(versionArray[0]) > Convert.ToInt32(compareVersionArray[0]) ||
                            ((Convert.ToInt32(versionArray[0]) == Convert.ToInt32(compareVersionArray[0])) && (!(Convert.ToInt32(versionArray[1]) < Convert.ToInt32(compareVersionArray[1]))))))
                            {
                                isErrorCodeSupported = true;
                            }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
              
            return isErrorCodeSupported;
        }

        public virtual ProbeError ReadError()
        {
            byte[] data = GetPort().DoCommand(2, new byte[] { 0xB6 });
            byte errorCode = data[1];

            // The message comes from the overridable ErrorMessage. Probes without error-code
            // support still get their code and message, only flagged as unsupported.
            var error = new ProbeError(errorCode, ErrorMessage(errorCode));
            if (!isErrorCodeSupported())
                error.SetErrorCodeUnsupported(true);

            return error;
        }
        protected virtual string ErrorMessage(int code)
        {
            // Codes 0 to 8 each have their own text; every other code, including 9 and negative
            // values, gets the fallback text. Subclasses check their own codes first and defer
            // here for the rest.
            if (code == 0) return ResourceStrings.Text058();
            else if (code == 1) return ResourceStrings.Text059();
            else if (code == 2) return ResourceStrings.Text060();
            else if (code == 3) return ResourceStrings.Text061();
            else if (code == 4) return ResourceStrings.Text062();
            else if (code == 5) return ResourceStrings.Text063();
            else if (code == 6) return ResourceStrings.Text064();
            else if (code == 7) return ResourceStrings.Text065();
            else if (code == 8) return ResourceStrings.Text066();
            else return ResourceStrings.Text067();
        }
    }
}
