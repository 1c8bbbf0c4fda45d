using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// Class representing the TW24 probe
    /// </summary>
    public class TW24 : GenericSimpleProbe, ISimpleProbe
    {
        /// <summary>
        /// False-value for sensor values
        /// </summary>
        public const double FALSE_VALUE_T = 160.00;
        /// <summary>
        /// False-value for sensor values
        /// </summary>
        public const double FALSE_VALUE_RH = 170.00;
        /// <summary>
        /// False-value for sensor values
        /// </summary>
        public const double FALSE_VALUE_TEWL = 327.66;
        /// <summary>
        /// False-value for sensor values
        /// </summary>
        public const double FALSE_VALUE_TOFS = 320.00;
        /// <summary>
        /// False-value for sensor values
        /// </summary>
        public const double FALSE_VALUE_RHOFS = 320.00;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] mFullVersion;
        private const int SensorsPerSlot = 4;
        private const int SlotCount = 6;
        private const int SensorCount = 24;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool mWriteCalibrationDataPending;
        /// <summary>
        /// The full version of the probe. The last 2 bytes are for the subversion
        /// </summary>
        public byte[] FullVersion
        {
            get { return this.mFullVersion; }
            private set { this.mFullVersion = value; }
        }

        /// <summary>
        /// Definition of the available sensor sites of the TW24 probe
        /// </summary>
        public enum Sensor : Int32
        {
            A1 = 0,
            B1,
            C1,
            D1,
            A2,
            B2,
            C2,
            D2,
            A3,
            B3,
            C3,
            D3,
            A4,
            B4,
            C4,
            D4,
            A5,
            B5,
            C5,
            D5,
            A6,
            B6,
            C6,
            D6
        };

        /// <summary>
        /// The number of posible Sensors of a TW24 probe
        /// </summary>
        public int MaxAvailableSensors { get { return (Int32)Sensor.D6 + 1; } }

        /// <summary>
        /// The number of insertable Slots of a TW24 probe
        /// </summary>
        public int InsertableSlots { get { return SlotCount; } }

        /// <summary>
        /// One flag per insertable slot, all false until CheckAvailableSlots reads the probe;
        /// AvailableSensors therefore stays empty before that call.
        /// </summary>
        private List<bool> mAvailableSlots = new List<bool>() { false, false, false, false, false, false }; // 6 insertable sites

        /// <summary>
        /// Available slots of the TW24 probe
        /// </summary>
        public List<bool> AvailableSlots { get { return new List<bool>(this.mAvailableSlots); } }

        /// <summary>
        /// A list with TW24 sens
        /// </summary>
        public List<Sensor> AvailableSensors
        {
            get
            {
                List<Sensor> tr = new List<Sensor>();
                for (int i = 0; i < mAvailableSlots.Count; i++)
                {
                    if (mAvailableSlots[i])
                    {
                        // Slot i owns the four consecutive sensor indices 4*i to 4*i+3, e.g. slot
                        // 2 gives A3, B3, C3, D3 (indices 8 to 11).
                        tr.AddRange(GetSlotSensors(i));
                    }
                }
                return tr;
            }
        }

        /// <summary>
        /// Indicates, whether calibration data is available
        /// </summary>
        public bool WriteCalibrationDataPending { get => mWriteCalibrationDataPending; set => mWriteCalibrationDataPending = value; }
        public ProbeState WriteCalibrationOffset() => ReadState();

        /// <summary>
        /// Returns all available sensor sites for a TW24 slot
        /// </summary>
        /// <param name="idx">Slot number</param>
        /// <returns>List with the sensor-sites</returns>
        public static List<Sensor> GetSlotSensors(int idx)
        {
            List<Sensor> s = new List<Sensor>();
            for (int i = 0; i < SensorsPerSlot; i++)
            {
                // Enum values run slot by slot, so slot idx and position i map to idx*4+i; idx
                // above 5 yields values outside the defined enum members.
                s.Add((TW24.Sensor)(idx * SensorsPerSlot + i));
            }
            return s;
        }
        /// <summary>
        /// Returns all available sensor sites for a TW24 probe
        /// </summary>
        /// <returns>List with the sensor-sites</returns>
        public static List<Sensor> GetAllSensors()
        {
            List<Sensor> s = new List<Sensor>();
            for (int i = 0; i < SlotCount; i++)
            {
                s.AddRange(GetSlotSensors(i));
            }
            return s;
        }

        /// <summary>
        /// Converts a ProbeMeasureValue object to a list with 
        /// </summary>
        public static List<TW24.SensorMeasurement> ProbeMeasureValueToSensorMeasurement(double[] mv)
        {
            List<TW24.SensorMeasurement> tr = new List<SensorMeasurement>();
            // The input holds five blocks of 24 values (TEWL, T1, T2, rH1, rH2), so the 120-value
            // array from ReadMeasureValue gives 24 measurements.
            for (int i = 0; i < mv.Length / 5; i++)
            {
                SensorMeasurement ms = new SensorMeasurement();
                ms.TEWL = mv[i];
                // A value equal to the matching false value marks no reading and becomes null; the
                // comparison is exact, so any scaling change breaks it.
                if (ms.TEWL == TW24.FALSE_VALUE_TEWL) ms.TEWL = null;
                ms.T1 = mv[i + TW24.SensorCount];
                if (ms.T1 == TW24.FALSE_VALUE_T) ms.T1 = null;
                ms.T2 = mv[i + 2 * SensorCount];
                if (ms.T2 == TW24.FALSE_VALUE_T) ms.T2 = null;
                ms.rH1 = mv[i + 3 * SensorCount];
                if (ms.rH1 == TW24.FALSE_VALUE_RH) ms.rH1 = null;
                ms.rH2 = mv[i + 4 * SensorCount];
                if (ms.rH2 == TW24.FALSE_VALUE_RH) ms.rH2 = null;
                tr.Add(ms);
            }

            return tr;
        }


        /// <summary>
        /// Measurement values of a sensor
        /// </summary>
        public class SensorMeasurement
        {

            private double? tEWL;
            private double? t1;
            private double? t2;
            private double? rh1;
            private double? rh2;

            /// <summary>
            /// TEWL measurement of a TW24 sensor
            /// </summary>
            public double? TEWL { get => tEWL; internal set => tEWL = value; }
            /// <summary>
            /// Temperature 1 measurement of a TW24 sensor
            /// </summary>
            public double? T1 { get => t1; internal set => t1 = value; }
            /// <summary>
            /// Temperature 2 measurement of a TW24 sensor
            /// </summary>
            public double? T2 { get => t2; set => t2 = value; }
            /// <summary>
            /// Humidity 1 measurement of a TW24 sensor
            /// </summary>
            public double? rH1 { get => rh1; set => rh1 = value; }
            /// <summary>
            /// Humidity 2 measurement of a TW24 sensor
            /// </summary>
            public double? rH2 { get => rh2; set => rh2 = value; }
        }


        internal TW24(CKPort port, int typeId, string name, string serialNumber, string version, byte address) :
          base(port, typeId, name, serialNumber, version, address)
        {
            this.ContinousMeasurement = true;
            this.UsedTriggerMode = TriggerMode.Application;
            // The full version is read during construction, and CheckMinProbeVersion depends on
            // it; a failed read aborts creation of the probe.
            ProbeState pbstate = _getFullVersionNumber();
            if (pbstate.isError) throw new Exception(ResourceStrings.Text182());
        }


        /// <summary>
        /// Reads the measurements from all available slots
        /// </summary>
        /// <returns>TEWL,T1,T2,rH1,rH2</returns>
        public ProbeMeasureValue ReadMeasureValue()
        {
            // TEWL,T1,T2,rH1,rH2
            int val_cnt = 5;
            // Result layout is 5 blocks of 24: TEWL 0-23, T1 24-47, T2 48-71, rH1 72-95, rH2
            // 96-119. On early errors the zero-filled array is returned.
            double[] tr = new double[this.MaxAvailableSensors * val_cnt];

            ProbeState selprbstate = SelectProbe();
            if (selprbstate.isError)
            {
                return new ProbeMeasureValue(selprbstate, tr);
            }

            // Reply is one leading byte, a status byte, then 24 two-byte TEWL values.
            byte[] ret = GetPort().DoCommand(2 + 2 * this.MaxAvailableSensors, new byte[] { 0xB1 });
            ProbeState pbstate = new ProbeState(ret[1]);
            if (pbstate.isError)
            {
                return new ProbeMeasureValue(pbstate, tr);
            }
            for (int i = 0; i < this.MaxAvailableSensors; i++)
            {
                // The probe sends TEWL values grouped by position across the six slots; this
                // reorders them into enum order. For i = 7: 7 % 6 = 1, 4*1 + 7/6 = 5, so the value
                // lands at B2.
                int blck_id = i % SlotCount;
                blck_id = SensorsPerSlot * blck_id + i / SlotCount;
                // Raw values are in hundredths, e.g. 1234 gives 12.34.
                tr[blck_id] = Util.IntFromTwoByte(ret[2 + i * 2], ret[3 + i * 2]) * 0.01;
            }

            byte[] send = new byte[] { 0xB1, 0x03 };
            // Reply holds two status-prefixed bytes, then 24 pairs of (T, rH) and another 24
            // pairs, four bytes per sensor; the status byte of this reply is not checked before
            // decoding.
            ret = GetPort().DoCommand(3 + 8 * this.MaxAvailableSensors, send);
            pbstate = new ProbeState(ret[2]);
            int startDestIndex = this.MaxAvailableSensors;
            for (int i = 0; i < this.MaxAvailableSensors; i++)
            {
                tr[startDestIndex + i + 0 * this.MaxAvailableSensors] = Util.IntFromTwoByte(ret[3 + i * 4], ret[4 + i * 4]) * 0.01;

                tr[startDestIndex + i + 2 * this.MaxAvailableSensors] = Util.IntFromTwoByte(ret[5 + i * 4], ret[6 + i * 4]) * 0.01;

                // The second group of 24 pairs starts 4*24 bytes later and supplies T2 and rH2.
                tr[startDestIndex + i + 1 * this.MaxAvailableSensors] = Util.IntFromTwoByte(ret[3 + 4 * (i + this.MaxAvailableSensors)],
                                                                         ret[4 + 4 * (i + this.MaxAvailableSensors)]) * 0.01;


                tr[startDestIndex + i + 3 * this.MaxAvailableSensors] = Util.IntFromTwoByte(ret[5 + 4 * (i + this.MaxAvailableSensors)],
                                                                         ret[6 + 4 * (i + this.MaxAvailableSensors)]) * 0.01;
            }

            return new ProbeMeasureValue(pbstate, tr);
        }

        /// <summary>
        /// Performs a zero calibration for all values for the given sensor
        /// </summary>
        /// <param name="sensorIdx">Available sensor to measure</param>
        /// <returns>ProbeState. ProbeState.isError is true, when values are out side of calibration state.</returns>
        public ProbeState DoZeroCal(int sensorIdx)
        {
            ProbeState selprbstate = SelectProbe();
            if (selprbstate.isError)
            {
                return selprbstate;
            }

            // A measurement is taken before zeroing, and its error state stops the calibration.
            ProbeMeasureValue mv = this.ReadMeasureValue();
            selprbstate = mv.State;
            if (selprbstate.isError)
            {
                return selprbstate;
            }

            // Sensor indices on the wire are shifted by 2, so sensor 0 is sent as 2.
            byte[] send = new byte[] { 0xB3, Convert.ToByte(2 + sensorIdx) };
            byte[] ret = GetPort().DoCommand(3, send);

            selprbstate = new ProbeState(ret[2]);

            return selprbstate;
        }
        /// <summary>
        /// Performs a zero calibration for all values for the given sensors. Status: Probe needs calibration, when a value is outside of the zero-point-calibration-allowance.
        /// </summary>
        /// <param name="sensorIdxs">Sensors to perform the zero-point-calibration</param>
        /// <param name="errorSensorIdx">The Sensor, when a zero point calibration failed because an value is to large</param>
        /// <returns>ProbeState in success of the first error.</returns>
        public ProbeState DoZeroCal(IEnumerable<int> sensorIdxs, ref int errorSensorIdx)
        {
            ProbeState selprbstate = SelectProbe();
            if (selprbstate.isError)
            {
                return selprbstate;
            }

            ProbeMeasureValue mv = this.ReadMeasureValue();
            selprbstate = mv.State;
            if (selprbstate.isError)
            {
                return mv.State;
            }
            // Sensors are zeroed in the given order and the loop stops at the first error, leaving
            // later sensors untouched; errorSensorIdx is only written on such an error.
            foreach (int i in sensorIdxs)
            {
                byte[] send = new byte[] { 0xB3, Convert.ToByte(2 + i) };
                byte[] ret = GetPort().DoCommand(3, send);

                selprbstate = new ProbeState(ret[2]);
                if (selprbstate.isError)
                {
                    errorSensorIdx = i;
                    return selprbstate;
                }
            }

            // With an empty sequence this returns the measurement state.
            return selprbstate;
        }
        /// <summary>
        /// Performs a zero calibration for all values for the given sensors. Status: Probe needs calibration, when a value is outside of the zero-point-calibration-allowance.
        /// </summary>
        /// <param name="sensors">Sensors to perform the zero-point-calibration</param>
        /// <param name="errorSensor">The Sensor, when a zero point calibration failed because an value is to large</param>
        /// <returns>ProbeState in success of the first error.</returns>
        public ProbeState DoZeroCal(IEnumerable<Sensor> sensors, ref Sensor errorSensor)
        {
            ProbeState returnValue;
            int indx = 0;
            List<int> sensorintegers = new List<int>();
            foreach (Sensor s in sensors)
            {
                sensorintegers.Add((int)s);
            }

            returnValue = DoZeroCal(sensorintegers, ref indx);
            // When no sensor fails, indx stays 0 and errorSensor reports A1, so check the returned
            // state before using it.
            errorSensor = (Sensor)indx;

            return returnValue;
        }
        /// <summary>
        /// Checks, which slots are available (TW24 Sensors are physically attached)
        /// </summary>
        public ProbeState CheckAvailableSlots(ref List<bool> availableSlots)
        {
            ProbeState pbstate;

            pbstate = SelectProbe();
            if (pbstate.isError)
            {
                return pbstate;
            }

            byte[] send = new byte[] { 0xB3, 0x26 };
            // Reply: two leading bytes, status, then one byte per slot where any nonzero value
            // means the slot is populated.
            byte[] ret = GetPort().DoCommand(9, send);

            pbstate = new ProbeState(ret[2]);
            if (pbstate.isError)
            {
                return pbstate;
            }

            for (int i = 0; i < SlotCount; i++)
            {
                this.mAvailableSlots[i] = (ret[i + 3] == 0x00) ? false : true;
            }
            // The caller receives a copy, not the internal list.
            availableSlots = new List<bool>(mAvailableSlots);

            return pbstate;
        }
        /// <summary>
        /// Gets the subversion numbers of the TW24 probe
        /// </summary>
        /// <param name="sub_version1">Subversion1</param>
        /// <param name="sub_version2">Subversion2</param>
        public ProbeState ReadFWSubVersion(out byte sub_version1, out byte sub_version2)
        {
            ProbeState pbstate = SelectProbe();
            if (pbstate.isError)
            {
                sub_version1 = 0;
                sub_version2 = 0;
                return pbstate;
            }
            byte[] send = new byte[] { 0xB5, 0x0E, 0xEE, 0xEE };
            byte[] ret = GetPort().DoCommand(7, send);
            pbstate = new ProbeState(ret[4]);
            sub_version1 = ret[5];
            sub_version2 = ret[6];

            return pbstate;
        }

        /// <summary>
        /// Reads all zero-offsets stored at the TW24 probe
        /// </summary>
        /// <returns>Only values `gt  FALSE_VALUE_TOFS + FALSE_VALUE_RhOFS*size_number_of_sensors*size_number_of_values` (FALSE_VALUE_TOFS = 320, FALSE_VALUE_RhOFS = 320, 24 Sensors)<br/>
        /// list Layout <br/>
        /// 0-23 = Toffsets<br/>
        /// 24-47 = rHoffsets
        /// </returns>
        public ProbeMeasureValue ReadZeroOffsets()
        {
            int val_count = 4;
            int returnValueCount = 2;
            double[] tr = new double[this.MaxAvailableSensors * returnValueCount];

            ProbeState selprbstate = SelectProbe();
            if (selprbstate.isError)
            {
                return new ProbeMeasureValue(selprbstate, tr);
            }

            byte[] send = new byte[] { 0xB3, 0x01 };
            // Four bytes per sensor (T offset, rH offset), after three header bytes.
            byte[] ret = GetPort().DoCommand(3 + val_count * this.MaxAvailableSensors, send);

            selprbstate = new ProbeState(ret[2]);
            if (selprbstate.isError)
            {
                return new ProbeMeasureValue(selprbstate, tr);
            }

            for (int i = 0; i < this.MaxAvailableSensors; i++)
            {
                // Same slot reordering as in ReadMeasureValue; T offsets land in 0-23 and rH
                // offsets in 24-47.
                int blck_id = i % SlotCount;
                blck_id = SensorsPerSlot * blck_id + i / SlotCount;
                tr[blck_id] = Util.IntFromTwoByte(ret[3 + i * 4], ret[4 + i * 4]) * 0.01;
                tr[blck_id + MaxAvailableSensors] = Util.IntFromTwoByte(ret[5 + i * 4], ret[6 + i * 4]) * 0.01;
            }
            return new ProbeMeasureValue(selprbstate, tr);
        }

        /// <summary>
        /// Returns true when the probe version is at least the given version, compared byte by byte
        /// from the most significant byte; equal versions pass. Lengths must match.
        /// </summary>
        public Boolean CheckMinProbeVersion(Byte[] fullversion)
        {
            if (fullversion.Length != FullVersion.Length) throw new ArgumentOutOfRangeException(ResourceStrings.Text183(), fullversion.Length, ResourceStrings.Text184() + FullVersion.Length.ToString() + ResourceStrings.Text185());
            for (int i = 0; i < fullversion.Length; i++)
            {
                if (fullversion[i] != FullVersion[i])
                {
                    if (fullversion[i] > FullVersion[i])
                    {
                        return false;
                    }
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// *** Just for production ***
        /// </summary>
        public ProbeState SetCalibrationMode()
        {
            // The serial number is parsed as hex digit pairs and sent in reverse byte order; an
            // odd-length or non-hex serial number throws.
            byte[] rsn = new byte[SerialNumber.Length / 2];
            for (int i = 0; i < SerialNumber.Length; i += 2) rsn[i / 2] = Convert.ToByte(SerialNumber.Substring(i, 2), 16);
            byte[] send = new byte[] { 0xbc, rsn[3], rsn[2], rsn[1], rsn[0] };
            byte[] ret = GetPort().DoCommand(6, send);
            return new ProbeState(ret[5]);
        }
        /// <summary>
        /// *** Just for production ***
        /// </summary>
        /// <param name="deltaT">&gt; -160 and &lt; 160 , resolution 0.01</param>
        /// <param name="deltarH">&gt; -170 and &lt; 170 , resolution 0.01</param>
        public ProbeState Cal_WriteOffsets(int sensorIdx, double deltaT, double deltarH)
        {

            if (!CheckMinProbeVersion(new byte[] { 1, 0, 0, 27 }))
                throw new NotSupportedException(ResourceStrings.Text186() + FullVersion[0] + ResourceStrings.Text056() + FullVersion[1] + ResourceStrings.Text056() + FullVersion[2] + ResourceStrings.Text056() + FullVersion[3] + ResourceStrings.Text187());

            // Offsets must stay below the false values, so a stored offset can never be mistaken
            // for the no-value marker.
            if (Math.Abs(deltaT) >= FALSE_VALUE_T) throw new ArgumentOutOfRangeException(ResourceStrings.Text188(), deltaT, ResourceStrings.Text189() + FALSE_VALUE_T.ToString());
            if (Math.Abs(deltarH) >= FALSE_VALUE_RH) throw new ArgumentOutOfRangeException(ResourceStrings.Text188(), deltarH, ResourceStrings.Text190() + FALSE_VALUE_RH.ToString());
#pragma warning disable CA2201 // Ausnahmetypen "Außerhalb" nicht auslösen
            // Offsets are sent in hundredths as signed 16-bit values, low byte first; e.g. -1.25
            // becomes -125.
            Int16 tOff = Convert.ToInt16(Math.Round(deltaT * 100));
            Int16 rhOff = Convert.ToInt16(Math.Round(deltarH * 100));
            // Converts the enum index into the probe's column-major numbering: sensorIdx 5 (B2)
            // gives row 1, col 1, index 7, sent as 9.
            int row = sensorIdx / SensorsPerSlot;
            int col = sensorIdx % SensorsPerSlot;
            int index = col * SlotCount + row;
            byte sensorId = (byte)(2 + index);
            byte[] send = new byte[] { 0xB3, sensorId, 0xcc, 0xdd, (byte)(tOff & 0xff), (byte)(tOff >> 8), (byte)(rhOff & 0xff), (byte)(rhOff >> 8) };
            byte[] ret = GetPort().DoCommand(send.Length + 1, send);

            // The status is taken from the last reply byte.
            return new ProbeState(ret.Last());


        }

        protected override string ErrorMessage(int code)
        {
            switch (code)
            {
                case 21: return ResourceStrings.Text191();
                case 22: return ResourceStrings.Text192();
                case 23: return ResourceStrings.Text193();
                case 24: return ResourceStrings.Text194();
                case 25: return ResourceStrings.Text195();
                case 26: return ResourceStrings.Text196();
                case 27: return ResourceStrings.Text197();
                case 28: return ResourceStrings.Text198();
                case 29: return ResourceStrings.Text199();
                case 30: return ResourceStrings.Text200();
                case 31: return ResourceStrings.Text201();
                case 32: return ResourceStrings.Text202();
                case 33: return ResourceStrings.Text203();
                case 34: return ResourceStrings.Text204();
                case 35: return ResourceStrings.Text205();
                case 36: return ResourceStrings.Text206();
                case 37: return ResourceStrings.Text207();
                default: return base.ErrorMessage(code);
            }
        }


        private ProbeState _getFullVersionNumber()
        {
            byte[] Vsend = new byte[4];
            // Assumes Version has the form "d.d" with single-digit major and minor parts; other
            // forms throw.
            Vsend[0] = Convert.ToByte(this.Version.Substring(0, 1));
            Vsend[1] = Convert.ToByte(this.Version.Substring(2, 1));

            //get subversions
            byte[] Ssend = new byte[] { 0xB5, 0x0E, 0xEE, 0xEE };


            // Reply is the four echoed bytes followed by status and two subversion bytes.
            byte[] ret = GetPort().DoCommand(Ssend.Length + 3, Ssend); //status + 2 more
            ProbeState pbstate = new ProbeState(ret[4]);


            Vsend[2] = ret[5];
            Vsend[3] = ret[6];

            FullVersion = Vsend;

            this.Subversion = Vsend[2].ToString() + ResourceStrings.Text056() + Vsend[3].ToString();
            return pbstate;
        }
    }
}
