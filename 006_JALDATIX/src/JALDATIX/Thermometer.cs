/*
 * Reads a single temperature from a probe over its CKPort and offers a static Celsius to
 * Fahrenheit conversion; unlike the other probes, it is set up without continuous measurement.
 */
using System.Diagnostics;
using System;

namespace JALDATIX
{
    public class Thermometer : GenericSimpleProbe, ISimpleProbe
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _writeCalibrationDataPending;
        /// <summary>
        /// Plain flag; nothing in this class acts on it.
        /// </summary>
        public bool WriteCalibrationDataPending
        {
            get { return _writeCalibrationDataPending; }
            set { _writeCalibrationDataPending = value; }
        }
        /// <summary>
        /// Writes nothing: it only reads and returns the probe's current state.
        /// </summary>
        public ProbeState WriteCalibrationOffset() => ReadState();
        internal Thermometer(CKPort port, Int32 typeId, String name, String serialNumber, String version, byte address) : base(port, typeId, name, serialNumber, version, address)
        {
            ContinousMeasurement = false;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
            MeasurementMinInterval = TimeSpan.FromSeconds(1);
        }

        public ProbeMeasureValue ReadMeasureValue()
        {
            Byte[] paramcmd = { 0xB1 };
            // Four-byte reply: the state is at index 1, and the temperature in bytes 2 and 3 is
            // divided by 100, so 2150 gives 21.50.
            Byte[] result = GetPort().DoCommand(4, paramcmd);
            ProbeState state = new ProbeState(result[1]);
            Double T = Util.IntFromTwoByte(result[2], result[3]) / 100.0;
            return new ProbeMeasureValue(state, new double[] { T });
        }


        public static void CelsiusToFahrenheit(Double celsius, out Double fahrenheit)
        {
            try
            {
                // For example, 37 °C * 9 / 5 + 32 gives 98.6 °F.
                fahrenheit = celsius * 9.0 / 5.0 + 32.0;
            }
            catch (Exception ex)
            {
                // Any caught exception is replaced by a plain Exception carrying the original
                // message and stack trace as text.
                throw new Exception(ex.Message + ex.StackTrace);
            }
        }

    }
}
