/*
 * Reads a probe over its CKPort: each public method sends a short command, takes the state byte
 * from a fixed reply position and scales two-byte values by 1/100. ReadMeasureValue returns five
 * clamped channels. The zero-offset methods either select the probe first
 * (DoZeroCalibrationOffset, ReadZeroOffsets) or talk to it directly (WriteCalibrationOffset). The
 * static GetSSWLPerSec integrates a sample series with the trapezoid rule, treating each sample as
 * one second.
 */
using System;
using System.Diagnostics;
using App.Resources;

namespace JALDATIX
{
    public class Tewameter : GenericSimpleProbe, ISimpleProbe
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _writeCalibrationDataPending;
        /// <summary>
        /// Plain flag with no side effect in this class; setting it sends nothing to the probe.
        /// </summary>
        public bool WriteCalibrationDataPending
        {
            get { return _writeCalibrationDataPending; }
            set { _writeCalibrationDataPending = value; }
        }
        /// <summary>
        /// Only fixes measurement settings; unlike the grid probe, construction sends no command to
        /// the device.
        /// </summary>
        internal Tewameter(CKPort port, Int32 typeId, String name, String serialNumber, String version, byte address) : base(port, typeId, name, serialNumber, version, address)
        {
            ContinousMeasurement = true;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
            MeasurementMinInterval = TimeSpan.FromSeconds(1);
        }

        public ProbeMeasureValue ReadMeasureValue()
        {
            Byte[] paramcmd = { 0xB1 };
            // Asks for a 12-byte reply. Index 1 is the state, and indexes 2 to 11 hold five
            // two-byte values, each divided by 100, so a raw 2345 becomes 23.45.
            Byte[] result = GetPort().DoCommand(12, paramcmd);
            ProbeState state = new ProbeState(result[1]);
            Double T = Util.IntFromTwoByte(result[2], result[3]) / 100.0;
            Double rH_Back = Util.IntFromTwoByte(result[4], result[5]) / 100.0;
            Double rH_Surface = Util.IntFromTwoByte(result[6], result[7]) / 100.0;
            Double Flux = Util.IntFromTwoByte(result[8], result[9]) / 100.0;
            Double temperatureInCh4Sensor = Util.IntFromTwoByte(result[10], result[11]) / 100.0;
            // Filter Tewameter 
            if (T > 650) T = 0;
            // Readings above a channel's ceiling are clamped: back humidity and flux stop at 50,
            // and surface humidity and the sensor temperature stop at 100. A temperature above 650
            // becomes 0 rather than a ceiling.
            if (rH_Back > 50) rH_Back = 50;
            if (Flux > 50) Flux = 50;
            if (rH_Surface > 100) rH_Surface = 100;
            if (temperatureInCh4Sensor > 100) temperatureInCh4Sensor = 100;
            // Array order is T, rH_Back, rH_Surface, Flux, sensor temperature; callers index by
            // this position.
            return new ProbeMeasureValue(state, new double[] { T, rH_Back, rH_Surface, Flux, temperatureInCh4Sensor });
        }
        protected override String ErrorMessage(Int32 code)
        {
            // Codes 11 to 14 get probe-specific texts; any other code falls back to the base class
            // message.
            switch (code)
            {
                case 11: return ResourceStrings.Text145();
                case 12: return ResourceStrings.Text146();
                case 13: return ResourceStrings.Text143();
                case 14: return ResourceStrings.Text144();
                default:
                    return base.ErrorMessage(code);
            }
        }

        public ProbeState DoZeroCalibrationOffset()
        {
            // 1. Select Probe
            ProbeState Tewstate = SelectProbe();
            // A failed selection is returned as is, and no calibration command is sent.
            if (Tewstate.isError) return Tewstate;
            Byte[] paramcmd = { 0xB3 };                        // do calibration
            // The reply here is three bytes with the state at index 2, one position later than in
            // ReadMeasureValue.
            Byte[] result = GetPort().DoCommand(3, paramcmd);
            Tewstate = new ProbeState(result[2]);
            return Tewstate;
        }
        public ProbeMeasureValue ReadZeroOffsets()
        {
            Int32 numcols = 4;
            Int32 numrows = 2;
            Int32 datasize = 2;
            // Holds four values; on a selection or command error, the array is returned still all
            // zero alongside the error state.
            Double[] res = new Double[numrows * datasize];
            // 1. Select Probe
            ProbeState Tewstate = SelectProbe();
            if (Tewstate.isError) return new ProbeMeasureValue(Tewstate, res);
            Byte[] paramcmd = { 0xB3, 0x01 };                 // get zero offsets
            // Reply is 3 + 4 * 2 = 11 bytes, with the state at index 2 and data from index 3.
            Byte[] result = GetPort().DoCommand(3 + numcols * datasize, paramcmd);
            Tewstate = new ProbeState(result[2]);
            if (Tewstate.isError) return new ProbeMeasureValue(Tewstate, res);
            for (Int32 k = 0; k < datasize; k++)
            {
                // Each k consumes four bytes: k = 0 puts bytes 3-4 in res[0] and 5-6 in res[2]; k
                // = 1 puts bytes 7-8 in res[1] and 9-10 in res[3]. Each value is scaled by 0.01.
                res[k] = Util.IntFromTwoByte(result[3 + k * 4], result[4 + k * 4]) * 0.01;
                res[k + datasize] = Util.IntFromTwoByte(result[5 + k * 4], result[6 + k * 4]) * 0.01;
            }
            return new ProbeMeasureValue(Tewstate, res);
        }


        public ProbeState WriteCalibrationOffset()
        {
            // Sends the same command byte as DoZeroCalibrationOffset, but skips probe selection
            // and expects a two-byte reply with the state at index 1.
            Byte[] paramcmd = { 0xB3 /*do calibration*/  };
            Byte[] result = GetPort().DoCommand(2, paramcmd);
            return new ProbeState(result[1]);
        }

        /// <summary>
        /// Sums trapezoids between neighbouring samples: {2, 4, 6} gives (2+4)/2 + (4+6)/2 = 8. A
        /// single sample is returned unchanged, and an empty array gives 0.
        /// </summary>
        private static Double Trapezodify(Double[] tewl)
        {
            double sum = 0;
            if (1 == tewl.Length)
            {
                sum = tewl[0];
            }
            else
            {
                for (int i = 1; i < tewl.Length; i++)
                {
                    sum += (tewl[i - 1] + tewl[i]) / 2;
                }
            }
            return sum;
        }
        public static Double GetSSWLPerSec(Double[] data)
        {
            Double ssw;

            int secondsInHour = 3600;
            // The sample count is taken as the duration in seconds; for {2, 4, 6}, the integral 8
            // becomes 8 / 3600 * 3 ≈ 0.00667.
            int seconds = data.Length;

            ssw = Trapezodify(data);
            //Divide with 3600 s to get value in Wsec/m2/s
            //Multiply with seconds to get value in Wsec/m2
            ssw = ssw / secondsInHour * seconds;
            //Now the value is in Wsec/m2

            return ssw;

        }
    }
}
