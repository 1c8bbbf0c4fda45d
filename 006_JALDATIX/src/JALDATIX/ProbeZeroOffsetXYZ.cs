/*
 * Holds the result of a zero-offset calibration on three axes. It stores the expected offsets with
 * one shared tolerance, along with the measured, raw dark, raw Hell and difference values taken
 * before and after calibration. Two pass/fail results are computed from the before and after
 * values unless a verdict has been stored for them. Serialize writes the last calibration date,
 * followed by either the rounded offsets or a fixed byte sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace JALDATIX
{
    /// <summary>
    /// MeasureValue für das Ergebnis der Zeronulleibrierung für das Ultrameter
    /// </summary>
    public class ProbeZeroOffsetXYZ : ProbeMeasureValue
    {
        #region Serialisierung

        /// <summary>
        /// Of all these values, Serialize writes only the three offsets; the tolerance and the
        /// before/after values are not part of its output.
        /// </summary>
        public double ZeroOffsetValueX { get; set; }
        public double ZeroOffsetValueY { get; set; }
        public double ZeroOffsetValueZ { get; set; }
        public double Tolerance { get; set; }
        public double XValueBeforeZeroCalibration { get; set; }
        public double YValueBeforeZeroCalibration { get; set; }
        public double ZValueBeforeZeroCalibration { get; set; }
        public double XRawDarkValueBeforeZeroCalibration { get; set; }
        public double YRawDarkValueBeforeZeroCalibration { get; set; }
        public double ZRawDarkValueBeforeZeroCalibration { get; set; }
        public double XRawHellValueBeforeZeroCalibration { get; set; }
        public double YRawHellValueBeforeZeroCalibration { get; set; }
        public double ZRawHellValueBeforeZeroCalibration { get; set; }
        public double XRawDarkValueAfterZeroCalibration { get; set; }
        public double YRawDarkValueAfterZeroCalibration { get; set; }
        public double ZRawDarkValueAfterZeroCalibration { get; set; }
        public double XRawHellValueAfterZeroCalibration { get; set; }
        public double YRawHellValueAfterZeroCalibration { get; set; }
        public double ZRawHellValueAfterZeroCalibration { get; set; }
        public double XValueAfterZeroCalibration { get; set; }
        public double YValueAfterZeroCalibration { get; set; }
        public double ZValueAfterZeroCalibration { get; set; }
        public double DiffXBeforeZeroCalibration { get; set; }
        public double DiffYBeforeZeroCalibration { get; set; }
        public double DiffZBeforeZeroCalibration { get; set; }
        public double DiffXAfterZeroCalibration { get; set; }
        public double DiffYAfterZeroCalibration { get; set; }
        public double DiffZAfterZeroCalibration { get; set; }



        /// <summary>
        /// The probe's own verdict once one has been set; until then a value passes only if it lies
        /// strictly inside (offset - Tolerance, offset + Tolerance) on all three axes. With offset
        /// 1.0 and tolerance 0.5, the value 1.5 fails.
        /// </summary>
        public bool IsResultBeforeZeroOffsetOK { 
            get {
                // A stored verdict always wins over the band test. Because the setter takes a
                // plain bool, the field never goes back to null once it has been set.
                if (isResultBeforeZeroOffsetOK.HasValue) return isResultBeforeZeroOffsetOK.Value;
                // Both bounds are strict, so a Tolerance of 0 or less makes every value fail.
                bool xUnderBound = XValueBeforeZeroCalibration < ZeroOffsetValueX + Tolerance;
                bool xOverBound = XValueBeforeZeroCalibration > ZeroOffsetValueX - Tolerance;
                bool yUnderBound = YValueBeforeZeroCalibration < ZeroOffsetValueY + Tolerance;
                bool yOverBound = YValueBeforeZeroCalibration > ZeroOffsetValueY - Tolerance;
                bool zUnderBound = ZValueBeforeZeroCalibration < ZeroOffsetValueZ + Tolerance;
                bool zOverBound = ZValueBeforeZeroCalibration > ZeroOffsetValueZ - Tolerance;
                return xUnderBound && xOverBound && yUnderBound && yOverBound && zUnderBound && zOverBound;
            } 
            set
            {
                isResultBeforeZeroOffsetOK = value;
            } 
        }

        /// <summary>
        /// Null means no verdict has been stored, and the getter then computes the result.
        /// </summary>
        private bool? isResultBeforeZeroOffsetOK;

        /// <summary>
        /// Like the "before" result: the probe's verdict once set, else the same strict band test
        /// applied to the values taken after calibration.
        /// </summary>
        public  bool IsResultAfterZeroOffsetOK {
            get
            {
                if (isResultAfterZeroOffsetOK.HasValue) return isResultAfterZeroOffsetOK.Value;
                bool xUnderBound = XValueAfterZeroCalibration < ZeroOffsetValueX + Tolerance;
                bool xOverBound = XValueAfterZeroCalibration > ZeroOffsetValueX - Tolerance;
                bool yUnderBound = YValueAfterZeroCalibration < ZeroOffsetValueY + Tolerance;
                bool yOverBound = YValueAfterZeroCalibration > ZeroOffsetValueY - Tolerance;
                bool zUnderBound = ZValueAfterZeroCalibration < ZeroOffsetValueZ + Tolerance;
                bool zOverBound = ZValueAfterZeroCalibration > ZeroOffsetValueZ - Tolerance;
                return xUnderBound && xOverBound && yUnderBound && yOverBound && zUnderBound && zOverBound;
            }
            set
            {
                isResultAfterZeroOffsetOK = value;
            }
        }

        /// <summary>
        /// Only the constructor sets this, and it sets it to true. Serialize uses it to choose
        /// between the offsets and the fixed sequence.
        /// </summary>
        public bool IsZeroCalibrationData {
            get => isZeroCalibrationData;
            private set => isZeroCalibrationData = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool? isResultAfterZeroOffsetOK;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isZeroCalibrationData;


        /// <summary>
        /// Serialize writes these six bytes in place of the offsets when IsZeroCalibrationData is
        /// false.
        /// </summary>
        private byte[] serializeNoZeroCalibration = [0x66, 9, 17, 10, 222, 10];

        #endregion

        /// <summary>
        /// The state defaults to null, and the values are passed on to the base class unchanged.
        /// The object is then marked as carrying calibration data.
        /// </summary>
        internal ProbeZeroOffsetXYZ(double xzero, double yzero, double zzero, double tol, ProbeState? state = null!, params double[] value) : base(state, value)
        {
            ZeroOffsetValueX = xzero;
            ZeroOffsetValueY = yzero;
            ZeroOffsetValueZ = zzero;
            Tolerance = tol;
            IsZeroCalibrationData = true;
        }

        /// <summary>
        /// Serialize writes this first through Util.DateTimeToBytes, ahead of the offsets.
        /// </summary>
        public DateTime? LastZeroOffsetDate = null;

        private byte[] ZeroOffsetValuesToBytes()
        {
            IEnumerable<byte> done1 = new byte[0];
            IEnumerable<byte> done2 = new byte[0];
            IEnumerable<byte> done3 = new byte[0];

            // Rounds each offset to two decimals before conversion, so 1.236 becomes 1.24.
            var shortedX = Math.Round(ZeroOffsetValueX, 2);
            var shortedY = Math.Round(ZeroOffsetValueY, 2);
            var shortedZ = Math.Round(ZeroOffsetValueZ, 2);

            var x = Util.TwoBytesFromDecimal(shortedX);
            var y = Util.TwoBytesFromDecimal(shortedY);
            var z = Util.TwoBytesFromDecimal(shortedZ);

            // On a big-endian host each converted group is reversed, giving the order a
            // little-endian host produces.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(x);
                Array.Reverse(y);
                Array.Reverse(z);
            }

            done1 = done1.Concat(x);
            done2 = done2.Concat(y);
            done3 = done3.Concat(z);

            // The output is the bytes for X, then Y, then Z.
            return done1.Concat(done2).Concat(done3).ToArray();
        }

        /// <summary>
        /// The layout is the date bytes followed by either the offset bytes or the fixed sequence;
        /// nothing else is appended.
        /// </summary>
        public byte[] Serialize()
        {
            IEnumerable<byte> done = Util.DateTimeToBytes(LastZeroOffsetDate);
            if (IsZeroCalibrationData)
            {
                done = done.Concat(ZeroOffsetValuesToBytes());
            }
            else
            {
                done = done.Concat(serializeNoZeroCalibration);
            }
            return done.ToArray();
        }
    }
}
