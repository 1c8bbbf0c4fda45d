/*
 * Opens MPA devices on serial ports and builds Probe objects from the type ids that probes report.
 * The scanning overload tries every port name and keeps the first MPA that finds at least one
 * probe. The three-argument overload opens a given port and, on error, closes it and lets the
 * exception propagate. CreateProbe picks one of three id tables by the static CurrentMode, which
 * all instances share and which the Broadcast constructor sets to Standard; in Current mode, or
 * for an id missing from the chosen table, it returns null.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Acquisition;
using App.Resources;

namespace JALDATIX
{
    /// <summary>
    ///   The <b>Factory</b> provides functionality to  create an <see cref="MPA" /> instances.
    /// </summary>
    public class Factory
    {
        /// <summary>
        ///   The <b>ProbeType</b> represents id  that is reported by a probe.
        /// </summary>
        internal enum ProbeType
        {
            /// <summary>
            /// The creation methods compare raw int ids and do not consult these members. The class
            /// an id yields depends on CurrentMode: id 16 gives a Corneometer in Legacy and
            /// Extended mode but null in Standard mode, while id 6 gives a Mexameter in Standard
            /// and Extended mode but null in Legacy mode.
            /// </summary>
            CorneometerLegacy = 1,

            SebumeterLegacy = 2,

            PhmeterLegacy = 3,

            CutometerLegacy = 4,

            TewameterLegacy = 5,

            MexameterLegacy = 6,

            Reserved7 = 7,

            ColormeterLegacy = 8,

            Thermometer = 9,

            Reserved10 = 10,

            Reserved11 = 11,

            AirControl = 12,

            Reserved13 = 13,

            Reserved14 = 14,

            Reserved15 = 15,

            Corneometer = 16,

            Reserved17 = 17,

            ThermoHygrometer = 18,

            Mexameter = 19,

            Reserved20 = 20,

            SebumeterAlt = 23,

            Frictiometer = 24,

            Glossymeter = 27,

            Meibometer = 33,

            Reserved38 = 38,

            Phmeter = 45,

            Colormeter = 46,

            GlossymeterAlt = 47,

            Reserved50 = 50,

            TewameterHex = 63,

            IndentometerA = 65,

            IndentometerB = 66,

            IndentometerC = 67,

            TewameterNano = 68,

            /// <summary>
            /// Id 71 builds a ColorimeterFlex in Standard and Extended mode, the one probe class
            /// whose error codes Probe.ReadError can treat as supported.
            /// </summary>
            ColorimeterFlex = 71
        }

        /// <summary>
        /// Chooses the id table used by CreateProbe; Current has no table of its own, so
        /// CreateProbe returns null in that mode.
        /// </summary>
        internal enum FactoryMode
        {
            Legacy,

            Standard,

            Extended,

            Current,
        }

        /// <summary>
        /// Static, so every Factory shares it. It is Legacy, the enum's zero value, until the
        /// Broadcast constructor sets Standard, and each such construction resets it to Standard
        /// for all instances.
        /// </summary>
        internal static FactoryMode CurrentMode;

        /// <summary>
        /// Passed unchanged to every MPA created; stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private Broadcast broadcast;

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="Factory" /> class with default configuration.
        /// </summary>
        public Factory()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="Factory" /> class with default configuration supporting <see cref="JALDATIX.Broadcast" />
        /// </summary>
        public Factory(Broadcast broadcast)
        {
            this.broadcast = broadcast;
            CurrentMode = FactoryMode.Standard;
        }

        #endregion

        #region creation & initialisation of MPA

        /// <summary>
        ///   Factory method to create and init <see cref="MPA" /> instances
        /// </summary>
        /// <returns>An instance of <see cref="MPA" /> class.</returns>
        public MPA CreateAndInitMPA()
        {
            // Ports are tried in the order GetPortNames returns them, and the first MPA with
            // probes wins. Null comes back when there are no ports or when no port has a probe.
            foreach (var portName in SerialPort.GetPortNames())
            {
                // With a single string argument, overload resolution prefers the one-parameter
                // overload over the one with optional bools, so each port's failure is swallowed
                // rather than thrown.
                var mpa = CreateAndInitMPA(portName);
                if (mpa != null) return mpa;
            }
            return null;
        }

        /// <summary>
        ///   Factory method to create and init <see cref="MPA" /> instances
        /// </summary>
        /// <param name="port">Name of the port to be used like usb or com.</param>
        /// <returns>An instance of <see cref="MPA" /> class.</returns>
        public MPA CreateAndInitMPA(string port)
        {
            // Any exception is swallowed so one failing port does not stop the scan; the method
            // then closes the port and returns null.
            MPA mpa = null;
            try
            {
                // Writes the port name to the console through a format string taken from the
                // resources.
                Console.WriteLine(ResourceStrings.Text068(), port);
                mpa = new MPA(port, broadcast);
                mpa.Open(false);
                mpa.DetectProbes();

                // A port that opens but reports no probes is closed and treated like a failed one.
                if (mpa.ProbeList.Any()) return mpa;
                mpa.Close();
            }
            catch { try { mpa?.Close(); } catch { } }
            // Reached after a port without probes or after any exception.
            return null;
        }

        /// <summary>
        ///   Factory method to create and init <see cref="MPA" /> instances
        /// </summary>
        /// <param name="port">Name of the port to be used like usb or com.</param>
        /// <param name="open">Port will be opened and communication initiated. When false, then you have to call  <see cref="MPA.Open(bool)" /> manually.</param>
        /// <param name="detect">Probes will be detected. Only when open parameter is also true, error is raised otherwise.</param>
        /// <returns>An instance of <see cref="MPA" /> class.</returns>
        public MPA CreateAndInitMPA(string port, bool open = true, bool detect = true)
        {
            // Constructed outside the try, so a constructor exception propagates without any
            // Close, and inside the catch mpa is always set.
            var mpa = new MPA(port, broadcast);
            try
            {
                Console.WriteLine(ResourceStrings.Text069(), port);

                // When open is false the MPA is returned unopened and detect is ignored; no error
                // is raised for detect without open.
                if (open)
                {
                    mpa.Open(false);
                    if (detect)
                    {
                        mpa.DetectProbes();
                    }
                }
                return mpa;
            }
            catch
            {
               if (mpa !=null) mpa.Close();
               // The port is closed before the original exception is rethrown with its stack trace
               // intact; if Close itself throws, that exception is the one the caller sees.
               throw;
            }
        }

        #endregion

        #region probe factory

        /// <summary>
        ///   Creates a probe. Probe type Id (<b>typeId</b>)  will be used to identify type of probe and what instance will be created.
        /// </summary>
        /// <returns>An instance of <see cref="Probe" />. Please cast it further <see cref="Corneometer" />/<see cref="Sebumeter" />/<see
        ///    cref="Phmeter" /></returns>
        internal Probe CreateProbe(CKPort port, int typeId, string serialNumber, string version, byte address)
        {

            // The modes are checked in turn and the first match decides. Callers must handle a
            // null result, which comes from Current mode or from an id the chosen table lacks.
            if (CurrentMode == FactoryMode.Legacy)  return CreateLegacyProbe(port, typeId, serialNumber, version, address);
            if (CurrentMode == FactoryMode.Standard)  return CreateStandardProbe(port, typeId, serialNumber, version, address);
            if (CurrentMode == FactoryMode.Extended)  return CreateExtendedProbe(port, typeId, serialNumber, version, address);
            return null;
        }

        /// <summary>
        /// The first matching check wins, and the raw typeId is stored on the probe, so a Sebumeter
        /// built here may carry id 2 or 23. An id such as 1 or 6 returns null in this mode.
        /// </summary>
        private Probe CreateLegacyProbe(CKPort port, int typeId, string serialNumber, string version, byte address)
        {
            if (typeId == 16) return new Corneometer(port, typeId, ResourceStrings.Text070(), serialNumber, version, address);
            if (typeId == 23 || typeId == 2) return new Sebumeter(port, typeId, ResourceStrings.Text071(), serialNumber, version, address);
            if (typeId == 4) return new Cutometer(port, typeId, ResourceStrings.Text072(), serialNumber, version, address);
            if (typeId == 12) return new AirControl(port, typeId, ResourceStrings.Text073(), serialNumber, version, address);
            if (typeId == 18) return new ThermoHygrometer(port, typeId, ResourceStrings.Text074(), serialNumber, version, address);
            if (typeId == 19) return new Mexameter(port, typeId, ResourceStrings.Text075(), serialNumber, version, address);
            if (typeId == 47) return new Glossymeter(port, typeId, ResourceStrings.Text076(), serialNumber, version, address);
            if (typeId == 45) return new Phmeter(port, typeId, ResourceStrings.Text077(), serialNumber, version, address);
            if (typeId == 20) return new Tewameter(port, typeId, ResourceStrings.Text078(), serialNumber, version, address);
            if (typeId == 46) return new Colormeter(port, typeId, ResourceStrings.Text079(), serialNumber, version, address);
            return null;
        }

        /// <summary>
        /// Each class has a single id here, except that ids 52, 65, 66 and 67 all build an
        /// Indentometer with the same name and differ only in the TypeId they keep. Ids such as 16,
        /// 19 or 23 return null.
        /// </summary>
        private Probe CreateStandardProbe(CKPort port, int typeId, string serialNumber, string version, byte address)
        {
            if (typeId == 1) return new Corneometer(port, typeId, ResourceStrings.Text070(), serialNumber, version, address);
            if (typeId == 2) return new Sebumeter(port, typeId, ResourceStrings.Text071(), serialNumber, version, address);
            if (typeId == 4) return new Cutometer(port, typeId, ResourceStrings.Text072(), serialNumber, version, address);
            if (typeId == 12) return new AirControl(port, typeId, ResourceStrings.Text073(), serialNumber, version, address);
            if (typeId == 17) return new AirBoxProbe(port, typeId, ResourceStrings.Text080(), serialNumber, version, address);
            if (typeId == 18) return new ThermoHygrometer(port, typeId, ResourceStrings.Text074(), serialNumber, version, address);
            if (typeId == 6) return new Mexameter(port, typeId, ResourceStrings.Text075(), serialNumber, version, address);
            if (typeId == 27) return new Glossymeter(port, typeId, ResourceStrings.Text076(), serialNumber, version, address);
            if (typeId == 33) return new Meibometer(port, typeId, ResourceStrings.Text081(), serialNumber, version, address);
            if (typeId == 9) return new Thermometer(port, typeId, ResourceStrings.Text082(), serialNumber, version, address);
            if (typeId == 3) return new Phmeter(port, typeId, ResourceStrings.Text077(), serialNumber, version, address);
            if (typeId == 24) return new Frictiometer(port, typeId, ResourceStrings.Text083(), serialNumber, version, address);
            if (typeId == 5) return new Tewameter(port, typeId, ResourceStrings.Text078(), serialNumber, version, address);
            if (typeId == 63) return new TewameterHex(port, typeId, ResourceStrings.Text084(), serialNumber, version, address);
            if (typeId == 68) return new TewameterNano(port, typeId, ResourceStrings.Text085(), serialNumber, version, address);
            if (typeId == 41) return new TewameterTriple(port, typeId, ResourceStrings.Text086(), serialNumber, version, address);
            if (typeId == 54) return new InvitroTewameter(port, typeId, ResourceStrings.Text087(), serialNumber, version, address);
            if (typeId == 60) return new TewameterProviskin(port, typeId, ResourceStrings.Text088(), serialNumber, version, address);
            if (typeId == 61) return new TW24(port, typeId, ResourceStrings.Text089(), serialNumber, version, address);
            if (typeId == 8) return new Colormeter(port, typeId, ResourceStrings.Text079(), serialNumber, version, address);
            if (typeId == 71) return new ColorimeterFlex(port, typeId, ResourceStrings.Text090(), serialNumber, version, address);
            if (typeId == 52) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);
            if (typeId == 65) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);
            if (typeId == 66) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);
            if (typeId == 67) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);

            return null;
        }

        /// <summary>
        /// Accepts every Legacy id and every Standard id except 33 and 61, which return null here.
        /// Where both tables name a class, either id maps to it; for example, 6 and 19 both give a
        /// Mexameter that keeps the id it was built with.
        /// </summary>
        private Probe CreateExtendedProbe(CKPort port, int typeId, string serialNumber, string version, byte address)
        {
            if (typeId == 16 || typeId == 1) return new Corneometer(port, typeId, ResourceStrings.Text070(), serialNumber, version, address);
            if (typeId == 23 || typeId == 2) return new Sebumeter(port, typeId, ResourceStrings.Text071(), serialNumber, version, address);
            if (typeId == 4) return new Cutometer(port, typeId, ResourceStrings.Text072(), serialNumber, version, address);
            if (typeId == 12) return new AirControl(port, typeId, ResourceStrings.Text073(), serialNumber, version, address);
            if (typeId == 17) return new AirBoxProbe(port, typeId, ResourceStrings.Text080(), serialNumber, version, address);
            if (typeId == 18) return new ThermoHygrometer(port, typeId, ResourceStrings.Text074(), serialNumber, version, address);
            if (typeId == 6 || typeId == 19) return new Mexameter(port, typeId, ResourceStrings.Text075(), serialNumber, version, address);
            if (typeId == 47 || typeId == 27) return new Glossymeter(port, typeId, ResourceStrings.Text076(), serialNumber, version, address);
            if (typeId == 9) return new Thermometer(port, typeId, ResourceStrings.Text082(), serialNumber, version, address);
            if (typeId == 3 || typeId == 45) return new Phmeter(port, typeId, ResourceStrings.Text077(), serialNumber, version, address);
            if (typeId == 24) return new Frictiometer(port, typeId, ResourceStrings.Text083(), serialNumber, version, address);
            if (typeId == 63) return new TewameterHex(port, typeId, ResourceStrings.Text084(), serialNumber, version, address);
            if (typeId == 20 || typeId == 5) return new Tewameter(port, typeId, ResourceStrings.Text078(), serialNumber, version, address);
            if (typeId == 68) return new TewameterNano(port, typeId, ResourceStrings.Text085(), serialNumber, version, address);
            if (typeId == 41) return new TewameterTriple(port, typeId, ResourceStrings.Text086(), serialNumber, version, address);
            if (typeId == 54) return new InvitroTewameter(port, typeId, ResourceStrings.Text087(), serialNumber, version, address);
            if (typeId == 60) return new TewameterProviskin(port, typeId, ResourceStrings.Text088(), serialNumber, version, address);
            if (typeId == 46 || typeId == 8) return new Colormeter(port, typeId, ResourceStrings.Text079(), serialNumber, version, address);
            if (typeId == 71) return new ColorimeterFlex(port, typeId, ResourceStrings.Text090(), serialNumber, version, address);
            if (typeId == 52) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);
            if (typeId == 65) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);
            if (typeId == 66) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);
            if (typeId == 67) return new Indentometer(port, typeId, ResourceStrings.Text091(), serialNumber, version, address);

            return null;
        }

        #endregion
    }
}
