/*
 * Represents a Mexameter probe. It reads two raw two-byte values with one command, rescales them
 * to 0..99 in some cases, and maps device error codes 10 and 11 to resource texts. The constructor
 * sets single (non-continuous) measurements, triggered by reed switch or by the application.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// Class representing a Mexameter probe
    /// </summary>
    public class Mexameter : GenericSimpleProbe, ISimpleProbe
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mWriteCalibrationDataPending;
        internal Mexameter(CKPort port, int typeId, string name, string serialNumber, string version, byte address) :
            base(port, typeId, name, serialNumber, version, address)
        {
            this.ContinousMeasurement = false;
            this.UsedTriggerMode = TriggerMode.ReedswitchAndApplication;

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
        /// <returns>An array containing the measurement: Emel, Mel.<br/>
        /// Values are 0-fixed, as long it is not a mexameter MX18 (Types 19)</returns>
        public ProbeMeasureValue ReadMeasureValue()
        {
            byte[] ret_raw;
            // The reply has the status at index 1 and the two values at indices 2-3 and 4-5; the
            // count passed is one more than the last index read.
            ret_raw = GetPort().DoCommand(6, new byte[] { 0xb1 });
            ProbeState state = new ProbeState(ret_raw[1]);
            double emel = Util.IntFromTwoByte(ret_raw[2], ret_raw[3]);
            double mel = Util.IntFromTwoByte(ret_raw[4], ret_raw[5]);
            // Rescaling applies in legacy factory mode or for type id 19. Emel maps 0..990 and mel
            // maps 0..800 linearly onto 0..99, then each is rounded and clamped. For example, raw
            // mel 1000 gives 123.75, which rounds to 124 and is clamped to 99.
            if (Factory.CurrentMode == Factory.FactoryMode.Legacy || this.Probe.TypeId == 19)
            {
                //generate the 0 - 99.00 values
                emel = Util.LinearInterPolation(0d, 0d, 990d, 99d, emel);
                emel = Util.Clamp(0d, 99d, Math.Round(emel));
                mel = Util.LinearInterPolation(0d, 0d, 800d, 99d, mel);
                mel = Util.Clamp(0d, 99d, Math.Round(mel));
            }
            // In every mode, negative results are raised to 0.
            if (emel < 0.00) emel = 0;
            if (mel < 0.00) mel = 0;
            return new ProbeMeasureValue(state, new double[] { emel, mel });
        }

        protected override string ErrorMessage(int code)
        {
            switch (code)
            {
                case 10: return ResourceStrings.Text181();
                case 11: return ResourceStrings.Text105();
                // Codes other than 10 and 11 fall through to the base class message.
                default: return base.ErrorMessage(code);
            };
        }
    }
}
