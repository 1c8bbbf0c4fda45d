/*
 * Represents a pH meter probe. It reads one two-byte value scaled by 0.01, sends a calibration
 * value and reads back two results, and maps error codes 10..16 to resource texts. The constructor
 * sets single measurements, a reed switch or application trigger, and a one-second minimum
 * interval between measurements. SetCalibrationData only raises the pending flag; WriteCalibration
 * neither reads nor clears it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// Class representing the Phmeter
    /// </summary>
    public class Phmeter : GenericSimpleProbe, ISimpleProbe
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mWriteCalibrationDataPending;
        internal Phmeter(CKPort port, int typeId, string name, string serialNumber, string version, byte address) :
            base(port, typeId, name, serialNumber, version, address)
        {
            this.ContinousMeasurement = false;
            this.UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
            // Sets a minimum gap of one second between measurements.
            this.MeasurementMinInterval = TimeSpan.FromSeconds(1);
        }


        /// <summary>
        /// Indicates, whether calibration data is available
        /// </summary>
        public bool WriteCalibrationDataPending { get => mWriteCalibrationDataPending; set => mWriteCalibrationDataPending = value; }
        /// <summary>
        /// Only reads the probe state; no calibration data is sent.
        /// </summary>
        public ProbeState WriteCalibrationOffset() => ReadState();

        /// <summary>
        /// Reads the measurement values
        /// </summary>
        /// <returns>An array containing the measurement.</returns>
        public ProbeMeasureValue ReadMeasureValue()
        {
            // The reply has the status at index 1 and the value at indices 2 and 3.
            byte[] ret = GetPort().DoCommand(4, new byte[] { 0xb1 });
            ProbeState pbstate = new ProbeState(ret[1]);
            int val = Util.IntFromTwoByte(ret[2], ret[3]);
            // The raw value is in hundredths, so 712 gives 7.12.
            double measureval = 0.01 * val;

            return new ProbeMeasureValue(pbstate, new double[] { measureval });
        }
        /// <summary>
        /// Sets the internal flags: Calibration data is available
        /// </summary>
        public void SetCalibrationData() => WriteCalibrationDataPending = true;
        /// <summary>
        /// Performs a calibration at the PHMeter
        /// </summary>
        /// <param name="PH">PH data. Values greater 0, lower 14.00</param>
        /// <returns>PH-DATA(calibrated),PH-DATA(calibrated)</returns>
        public ProbeMeasureValue WriteCalibration(int PH)
        {
            // PH is an integer and is scaled by 100 before sending, so 7 becomes 700 and is split
            // into two bytes.
            byte[] _PH = Util.TwoBytesFromInt(PH * 100);
            byte[] ret;
            ret = GetPort().DoCommand(8, new byte[] { 0xb2, _PH[0], _PH[1] });
            // The results are divided by 10, not by 100 as in ReadMeasureValue, so a raw 70 gives
            // 7.0.
            var _retph1 = Util.IntFromTwoByte(ret[4], ret[5]) / 10.00;
            var _retph2 = Util.IntFromTwoByte(ret[6], ret[7]) / 10.00;


            // In this reply the status sits at index 3, not at index 1 as in ReadMeasureValue.
            return new ProbeMeasureValue(new ProbeState(ret[3]), new double[] { _retph1, _retph2 });
        }

        protected override string ErrorMessage(int code)
        {
            switch (code)
            {
                case 10: return ResourceStrings.Text147();
                case 11: return ResourceStrings.Text137();
                case 12: return ResourceStrings.Text176();
                case 13: return ResourceStrings.Text177();
                case 14: return ResourceStrings.Text178();
                case 15: return ResourceStrings.Text179();
                case 16: return ResourceStrings.Text180();
                // Codes outside 10..16 fall through to the base class message.
                default: return base.ErrorMessage(code);
            };
        }
    }
}
