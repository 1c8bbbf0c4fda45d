/*
 * A probe that measures continuously, is triggered by the application and has a minimum
 * measurement interval of 30 seconds. It reads temperature and humidity with one command and, when
 * the version's first digit is above 4, air pressure with another. On such probes AirPressure
 * holds 1013.0 until ReadAirPressure replaces it, and error codes 10 and 11 get their own texts.
 */
using System;
using System.Diagnostics;
using App.Resources;

namespace JALDATIX
{
    public class ThermoHygrometer : GenericSimpleProbe, ISimpleProbe
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _providesAirPressure;
        public bool ProvidesAirPressure
        {
            get { return _providesAirPressure; }
            set { _providesAirPressure = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _airPressure;
        public double AirPressure
        {
            get { return _airPressure; }
            set { _airPressure = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _writeCalibrationDataPending;
        public bool WriteCalibrationDataPending
        {
            get { return _writeCalibrationDataPending; }
            set { _writeCalibrationDataPending = value; }
        }
        /// <summary>
        /// Only reads the probe state and returns it.
        /// </summary>
        public ProbeState WriteCalibrationOffset() => ReadState();

        internal ThermoHygrometer(CKPort port, int typeId, string name, string sN, string version, byte address)
          : base(port, typeId, name, sN, version, address)
        {
            ContinousMeasurement = true;
            UsedTriggerMode = TriggerMode.Application;

            MeasurementMinInterval = TimeSpan.FromSeconds(30);

            // Only the first character of the version is parsed: "5.1" gives air pressure, while
            // "4.9" and "10.0" do not. An empty version or a non-digit first character throws.
            if (int.Parse(version.Substring(0, 1)) > 4)
            {
                ProvidesAirPressure = true;
                AirPressure = 1013.0;
            }
            else
                ProvidesAirPressure = false;
        }


        public ProbeMeasureValue ReadMeasureValue()
        {
            byte[] data = GetPort().DoCommand(6, new byte[] { 0xB1 });
            var status = new ProbeState(data[1]);
            // Values are signed tenths, low byte first; for example, bytes 0xF6, 0xFF give -10,
            // which becomes -1.0.
            double temp = 0.1 * Util.IntFromTwoByte(data[2], data[3]);
            double humi = 0.1 * Util.IntFromTwoByte(data[4], data[5]);
            return new ProbeMeasureValue(status, new double[] { temp, humi });
        }

        public ProbeState ReadAirPressure()
        {
            byte[] command = new byte[] { 0xB5, 27, 28, 35 }; ;
            // The 9-byte reply holds the state at byte 4 and a float in machine byte order at
            // bytes 5 to 8; for example, 10130000 divided by 10000 gives 1013.0.
            var data = GetPort().DoCommand(command.Length + 5, command);
            var probeState = new ProbeState(data[4]);
            AirPressure = BitConverter.ToSingle(data, 5) / 10000.0;
            return probeState;
        }

        private void EnterCalibrationMode()
        {
            byte[] command = new byte[] { 0xB5, 14, 0xEE, 0xEE };
            byte[] data = GetPort().DoCommand(command.Length + 3, command);
            var status = new ProbeState(data[4]);

        }

        protected override string ErrorMessage(int code)
        {
            if (code == 10) return ResourceStrings.Text208();
            if (code == 11) return ResourceStrings.Text209();
            return base.ErrorMessage(code);
        }
    }
}
