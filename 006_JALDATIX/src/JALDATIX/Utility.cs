/*
 * Defines a decoded calibration record and three probe types that talk to hardware through the
 * inherited port's DoCommand calls, then read status and values from fixed byte positions in each
 * reply. The status byte sits at a different index depending on the command: index 0, index 1, the
 * last byte, index message.Length, or index 14. ColorimeterFlex keeps state across calls.
 * ReadHeadType sets the head flags, and SetZeroOffset creates ZeroOffsets. WriteCalibrationOffset
 * and IsCalibrationDone read that state, so SetZeroOffset must run before either of them, or
 * ZeroOffsets is null. The indentometer and glossmeter only decode single measurements and map
 * their own error codes.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;
using System.Timers;
using AldeNo;
using FTD2XX_NET;
using MathNet.Numerics.LinearAlgebra;
using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// Holds one factory calibration block exactly as read from the probe. Every numeric property
    /// keeps the raw integer from the block; nothing is scaled, even though the properties are
    /// typed as double.
    /// </summary>
    public class ProbeCalibrationXYZ
    {
        public uint DEC_44 { get; set; }
        public uint LED_Brightness { get; set; }
        public double Offset_X { get; set; }
        public double Gain_X { get; set; }
        public double Offset_Y { get; set; }
        public double Gain_Y { get; set; }
        public double Offset_Z { get; set; }
        public double Gain_Z { get; set; }
        public double X_White { get; set; }
        public double Y_White { get; set; }
        public double Z_White { get; set; }
        public double XX_Factor { get; set; }
        public double XY_Factor { get; set; }
        public double XZ_Factor { get; set; }
        public double YX_Factor { get; set; }
        public double YY_Factor { get; set; }
        public double YZ_Factor { get; set; }
        public double ZX_Factor { get; set; }
        public double ZY_Factor { get; set; }
        public double ZZ_Factor { get; set; }
        public DateTime? LastCalibrationDate = null;

        public ProbeCalibrationXYZ() { }
        /// <summary>
        /// Reads bytes 0 and 1 as single unsigned bytes. It then reads eighteen Int16 values at
        /// even offsets 2 through 36 using BitConverter, which uses the machine's byte order. For
        /// example, bytes 0x10,0x00 at offsets 2 and 3 give Offset_X = 16 on a little-endian
        /// machine. The date is read last, starting at offset 38.
        /// </summary>
        public static ProbeCalibrationXYZ ProbeCalibrationFromBinary(byte[] data)
        {
            // The 45-byte minimum covers indices up to 44, which leaves bytes 38 to 44 for the
            // date. A shorter array throws; a null array fails on the Length access.
            if (data.Length >= 45)
            {
                ProbeCalibrationXYZ calibration = new ProbeCalibrationXYZ();
                calibration.DEC_44 = data[0];
                calibration.LED_Brightness = data[1];
                calibration.Offset_X = BitConverter.ToInt16(data, 2);
                calibration.Gain_X = BitConverter.ToInt16(data, 4);
                calibration.Offset_Y = BitConverter.ToInt16(data, 6);
                calibration.Gain_Y = BitConverter.ToInt16(data, 8);
                calibration.Offset_Z = BitConverter.ToInt16(data, 10);
                calibration.Gain_Z = BitConverter.ToInt16(data, 12);
                calibration.X_White = BitConverter.ToInt16(data, 14);
                calibration.Y_White = BitConverter.ToInt16(data, 16);
                calibration.Z_White = BitConverter.ToInt16(data, 18);
                calibration.XX_Factor = BitConverter.ToInt16(data, 20);
                calibration.XY_Factor = BitConverter.ToInt16(data, 22);
                calibration.XZ_Factor = BitConverter.ToInt16(data, 24);
                calibration.YX_Factor = BitConverter.ToInt16(data, 26);
                calibration.YY_Factor = BitConverter.ToInt16(data, 28);
                calibration.YZ_Factor = BitConverter.ToInt16(data, 30);
                calibration.ZX_Factor = BitConverter.ToInt16(data, 32);
                calibration.ZY_Factor = BitConverter.ToInt16(data, 34);
                calibration.ZZ_Factor = BitConverter.ToInt16(data, 36);
                calibration.LastCalibrationDate = Util.BytesToDateTime(data, 38);
                return calibration;
            }
            throw new Exception(ResourceStrings.Text000());
        }
    }
    /// <summary>
    /// Colorimeter probe with interchangeable cone and cylinder heads, a readable factory
    /// calibration block, and a zero-offset calibration whose timestamp is written to the probe and
    /// later compared back.
    /// </summary>
    public class ColorimeterFlex : GenericSimpleProbe, ISimpleProbe
    {
        // general
        public const string ZERO_OFFSET_CALIBRATION_STARTED = "Zero offset calibration started";
        public const string ZERO_OFFSET_CALIBRATION_ENDED = "Zero offset calibration ended";
        public const string HEAD_CHANGED = "Head changed";
        public const string HEAD_UNKNOWED = "Head unknowed";
        public bool IsSetCylinderHeadPending { get; set; } = false;
        public bool IsSetConeHeadPending { get; set; } = false;
        public bool IsCheckCalMode { get; set; } = false;
        public bool IsReadHeadTypePending { get; set; } = false;
        public bool IsReadCalibrationDataPending { get; set; } = false;
        public bool WriteCalibrationDataPending { get; set; } = false;
        public bool IsReadLastZeroOffsetDateTimePending { get; set; } = false;
        public bool IsZeroOffsetDone { get; set; } = false;
        public bool IsConeHeadMounted { get; set; } = false;
        public bool IsCylinderHeadMounted { get; set; } = false;
        public bool IsInitialized { get; internal set; } = false;
        public bool IsCheckCalStartReady { get; internal set; } = false;
        public DateTime? LastDateZeroOffsetCheckCalCone { get; set; } = null;
        public DateTime? LastDateZeroOffsetCheckCalCylinder { get; set; } = null;
        public ProbeCalibrationXYZ CalibrationData { get; set; } = null;
        public ProbeZeroOffsetXYZ ZeroOffsets { get; set; } = null;

        /// <summary>
        /// Used only for the calibration timeout: 16 * 20 + 20000 = 20320. The tolerance parameter
        /// of SetZeroOffset is separate and never changes this field.
        /// </summary>
        int tolerance = 16;
        byte[] writeModeAutoHSSrcLCD = new byte[] { 0x66, 0x09, 0x11, 0x0A, 0xDE, 0x0A };
        byte[] GetTimestampCalibration = new byte[] { 0xCB };
        byte[] setAutoLuxRangeModeAndHighSpeedMode = new byte[] { 0xB3, 0x05 };
        byte[] GetCalibrationData = new byte[] { 0xB8 };
        byte[] setAutoLuxRangeMode = new byte[] { 0xB3, 0x07 };
        byte[] setCylinderHead = new byte[] { 0xB4, 0x07, 0x01 };
        byte[] setConeHead = new byte[] { 0xB4, 0x07, 0x02 };
        byte[] SetCalibrationOffset = new byte[] { 0xB4, 0x0B, 0x05 };

        /// <summary>
        /// Configures single-shot measurement, triggered either by the reed switch or by the
        /// application.
        /// </summary>
        internal ColorimeterFlex(CKPort port, int typeId, string name,
           string serialNumber, string version, byte address) : base(port, typeId,
           name, serialNumber, version, address)
        {
            ContinousMeasurement = false;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
        }

        /// <summary>
        /// The reply is 22 bytes with the status at index 1. Nine two-byte values follow at indices
        /// 2 to 19; index 0 is not read.
        /// </summary>
        public ProbeMeasureValue ReadMeasureValue()
        {
            byte[] data = base.GetPort().DoCommand(22, new byte[] { 0xB1 });
            Thread.SpinWait(2);
            ProbeState ProbeState = new ProbeState(data[1]);

            // Each pair is divided by 100, so a decoded 2345 becomes 23.45.
            double X = Util.IntFromTwoByte(data[2], data[3]) / (double)100;
            double Y = Util.IntFromTwoByte(data[4], data[5]) / (double)100;
            double Z = Util.IntFromTwoByte(data[6], data[7]) / (double)100;
            double LMS_L = Util.IntFromTwoByte(data[8], data[9]) / (double)100;
            double LMS_M = Util.IntFromTwoByte(data[10], data[11]) / (double)100;
            double LMS_S = Util.IntFromTwoByte(data[12], data[13]) / (double)100;
            double Lab_L = Util.IntFromTwoByte(data[14], data[15]) / (double)100;
            double Lab_a = Util.IntFromTwoByte(data[16], data[17]) / (double)100;
            double Lab_b = Util.IntFromTwoByte(data[18], data[19]) / (double)100;
            // The last two bytes are single raw bytes and are not scaled.
            double RawData_XHell = data[20];
            double RawData_YHell = data[21];

            return new ProbeMeasureValue(ProbeState,X,Y,Z, LMS_L, LMS_M, LMS_S, Lab_L, Lab_a, Lab_b,
                RawData_XHell, RawData_YHell);
        }

        /// <summary>
        /// Runs in two commands. The first sends SetCalibrationOffset. The second sends
        /// GetTimestampCalibration followed by the serialized ZeroOffsets, and its reply fills the
        /// before/after results back into ZeroOffsets. The method throws if SetZeroOffset has not
        /// created ZeroOffsets.
        /// </summary>
        public ProbeState WriteCalibrationOffset()
        {
            byte[] message = SetCalibrationOffset;
            byte[] receivedData = base.GetPort().DoCommand(1 + message.Length, message);
            // For this first reply the status is the final byte. On error the method returns
            // before ZeroOffsets is touched.
            ProbeState ProbeState = new ProbeState(receivedData.Last());
            if (ProbeState.isError)
            {
                return ProbeState;
            }

            message = GetTimestampCalibration;
            // The timestamp is set before serializing, so the same date travels to the probe.
            // IsCalibrationDone later compares this date against what the probe reports. It stays
            // set even if the second command fails.
            ZeroOffsets.LastZeroOffsetDate = DateTime.Now;
            byte[] calibrationData = ZeroOffsets.Serialize();
            byte[] parameter = message.Concat(calibrationData).ToArray();
            int average = 20;
            int calibrationTook = tolerance * average + 20000; // 20 seconds for calibration
            // The reply length passed in is 51 plus the payload sent. The 20320 value computed
            // above is passed as the timeout.
            receivedData = base.GetPort().DoCommandWithTimeOut(51 + parameter.Length, calibrationTook, parameter);
            // With offset 13, this reply follows ReadMeasureValue's layout shifted by 13: the
            // status is at 1 + 13 = 14, and the first value starts at 2 + 13 = 15.
            ProbeState = new ProbeState(receivedData[14]);
            if (!ProbeState.isError)
            {
                // Each value is a two-byte pair divided by 100. For example, X before calibration
                // comes from indices 15 and 16, and the last pair (Z diff after) comes from
                // indices 61 and 62.
                int offset = 0x0D;
                //Get the current offset values from the probe
                double XValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[2 + offset], receivedData[3 + offset]) / (double)100;
                double YValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[4 + offset], receivedData[5 + offset]) / (double)100;
                double ZValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[6 + offset], receivedData[7 + offset]) / (double)100;
                double XRawDarkValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[8 + offset], receivedData[9 + offset]) / (double)100;
                double YRawDarkValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[10 + offset], receivedData[11 + offset]) / (double)100;
                double ZRawDarkValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[12 + offset], receivedData[13 + offset]) / (double)100;
                double XRawHellValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[14 + offset], receivedData[15 + offset]) / (double)100;
                double YRawHellValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[16 + offset], receivedData[17 + offset]) / (double)100;
                double ZRawHellValueBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[18 + offset], receivedData[19 + offset]) / (double)100;
                double XValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[20 + offset], receivedData[21 + offset]) / (double)100;
                double YValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[22 + offset], receivedData[23 + offset]) / (double)100;
                double ZValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[24 + offset], receivedData[25 + offset]) / (double)100;
                double XRawDarkValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[26 + offset], receivedData[27 + offset]) / (double)100;
                double YRawDarkValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[28 + offset], receivedData[29 + offset]) / (double)100;
                double ZRawDarkValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[30 + offset], receivedData[31 + offset]) / (double)100;
                double XRawHellValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[32 + offset], receivedData[33 + offset]) / (double)100;
                double YRawHellValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[34 + offset], receivedData[35 + offset]) / (double)100;
                double ZRawHellValueAfterZeroCalibration = Util.IntFromTwoByte(receivedData[36 + offset], receivedData[37 + offset]) / (double)100;
                double DiffXBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[38 + offset], receivedData[39 + offset]) / (double)100;
                double DiffYBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[40 + offset], receivedData[41 + offset]) / (double)100;
                double DiffZBeforeZeroCalibration = Util.IntFromTwoByte(receivedData[42 + offset], receivedData[43 + offset]) / (double)100;
                double DiffXAfterZeroCalibration = Util.IntFromTwoByte(receivedData[44 + offset], receivedData[45 + offset]) / (double)100;
                double DiffYAfterZeroCalibration = Util.IntFromTwoByte(receivedData[46 + offset], receivedData[47 + offset]) / (double)100;
                double DiffZAfterZeroCalibration = Util.IntFromTwoByte(receivedData[48 + offset], receivedData[49 + offset]) / (double)100;
                // These flags sit at indices 63 and 64. BitConverter.ToBoolean treats any nonzero
                // byte as true.
                bool IsResultBeforeZeroOffsetOK = BitConverter.ToBoolean(receivedData, 50 + offset);
                bool IsResultAfterZeroOffsetOK = BitConverter.ToBoolean(receivedData, 51 + offset);
                //Set in ZeroOffsetXYZ class
                ZeroOffsets.XValueBeforeZeroCalibration = XValueBeforeZeroCalibration;
                ZeroOffsets.YValueBeforeZeroCalibration = YValueBeforeZeroCalibration;
                ZeroOffsets.ZValueBeforeZeroCalibration = ZValueBeforeZeroCalibration;
                ZeroOffsets.XRawDarkValueBeforeZeroCalibration = XRawDarkValueBeforeZeroCalibration;
                ZeroOffsets.YRawDarkValueBeforeZeroCalibration = YRawDarkValueBeforeZeroCalibration;
                ZeroOffsets.ZRawDarkValueBeforeZeroCalibration = ZRawDarkValueBeforeZeroCalibration;
                ZeroOffsets.XRawHellValueBeforeZeroCalibration = XRawHellValueBeforeZeroCalibration;
                ZeroOffsets.YRawHellValueBeforeZeroCalibration = YRawHellValueBeforeZeroCalibration;
                ZeroOffsets.ZRawHellValueBeforeZeroCalibration = ZRawHellValueBeforeZeroCalibration;
                ZeroOffsets.XValueAfterZeroCalibration = XValueAfterZeroCalibration;
                ZeroOffsets.YValueAfterZeroCalibration = YValueAfterZeroCalibration;
                ZeroOffsets.ZValueAfterZeroCalibration = ZValueAfterZeroCalibration;
                ZeroOffsets.XRawDarkValueAfterZeroCalibration = XRawDarkValueAfterZeroCalibration;
                ZeroOffsets.YRawDarkValueAfterZeroCalibration = YRawDarkValueAfterZeroCalibration;
                ZeroOffsets.ZRawDarkValueAfterZeroCalibration = ZRawDarkValueAfterZeroCalibration;
                ZeroOffsets.XRawHellValueAfterZeroCalibration = XRawHellValueAfterZeroCalibration;
                ZeroOffsets.YRawHellValueAfterZeroCalibration = YRawHellValueAfterZeroCalibration;
                ZeroOffsets.ZRawHellValueAfterZeroCalibration = ZRawHellValueAfterZeroCalibration;
                ZeroOffsets.DiffYBeforeZeroCalibration = DiffYBeforeZeroCalibration;
                ZeroOffsets.DiffXBeforeZeroCalibration = DiffXBeforeZeroCalibration;
                ZeroOffsets.DiffZBeforeZeroCalibration = DiffZBeforeZeroCalibration;
                ZeroOffsets.DiffXAfterZeroCalibration = DiffXAfterZeroCalibration;
                ZeroOffsets.DiffYAfterZeroCalibration = DiffYAfterZeroCalibration;
                ZeroOffsets.DiffZAfterZeroCalibration = DiffZAfterZeroCalibration;
                ZeroOffsets.IsResultAfterZeroOffsetOK = IsResultAfterZeroOffsetOK;
                ZeroOffsets.IsResultBeforeZeroOffsetOK = IsResultBeforeZeroOffsetOK;
            }
            return ProbeState;
        }

        /// <summary>
        /// Maps the codes this probe adds (9, 10, 11, 12, 26 and 31) to localized texts. Every
        /// other code is resolved by the base class.
        /// </summary>
        protected override string ErrorMessage(int code)
        {
            if (code == 9)
                return ResourceStrings.Text123();
            if (code == 10)
                return ResourceStrings.Text124();
            if (code == 11)
                return ResourceStrings.Text125();
            if (code == 12)
                return ResourceStrings.Text126();
            if (code == 26)
                return ResourceStrings.Text127();
            if (code == 31)
                return ResourceStrings.Text128();
            return base.ErrorMessage(code);
        }

        /// <summary>
        /// Reads the factory calibration block. It expects 46 bytes: a status byte followed by the
        /// 45-byte block.
        /// </summary>
        internal ProbeState ReadCalibrationData()
        {
            ProbeState state;
            byte[] message = GetCalibrationData;
            byte[] receivedData = base.GetPort().DoCommand(message.Length + 45, GetCalibrationData);
            // The status read sits outside the try, so an empty reply throws to the caller instead
            // of clearing CalibrationData.
            state = new ProbeState(receivedData[0]);
            try
            {
                if (!state.isError)
                {
                    // Skip(1) drops the status byte and leaves the 45 bytes that
                    // ProbeCalibrationFromBinary requires at minimum.
                    CalibrationData = ProbeCalibrationXYZ.ProbeCalibrationFromBinary(receivedData.Skip(1).ToArray());
                    return state;
                }
                CalibrationData = null;
                return state;
            }
            catch (Exception)
            {
                // A short or malformed block clears CalibrationData, but the probe status is still
                // returned. A non-error state can therefore come with null CalibrationData.
                CalibrationData = null;
                return state;
            }
        }
        /// <summary>
        /// Sends the bytes held in setAutoLuxRangeModeAndHighSpeedMode and expects 2 + 1 + 14 = 17
        /// bytes back, with the status at index 0.
        /// </summary>
        internal ProbeState ReadLastZeroOffsetDateTime()
        {
            byte[] message = setAutoLuxRangeModeAndHighSpeedMode;
            byte[] receivedData = base.GetPort().DoCommand(message.Length + 1 + 14, message);
            ProbeState ProbeState = new ProbeState(receivedData[0]);
            if (!ProbeState.isError)
            {
                // Indices 3 to 9 hold the cone date, and indices 10 to 16 hold the cylinder date;
                // indices 1 and 2 are not read. On an error status both stored dates keep their
                // earlier values.
                byte[] dateCone = receivedData.Skip(3).Take(7).ToArray();
                LastDateZeroOffsetCheckCalCone = Util.BytesToDateTime(dateCone, 0);
                byte[] dateCylinder = receivedData.Skip(10).ToArray();
                LastDateZeroOffsetCheckCalCylinder = Util.BytesToDateTime(dateCylinder, 0);
            }
            return ProbeState;
        }
        /// <summary>
        /// Returns true or false only when the date read succeeds and a head is mounted. It returns
        /// null if the read fails or if ReadHeadType has reported neither head.
        /// </summary>
        bool? IsCalibrationDone()
        {
            bool? result = null;
            ProbeState ProbeState = ReadLastZeroOffsetDateTime();
            if (!ProbeState.isError)
            {
                // Both dates are converted with Util.DateTimeToBytes and compared byte by byte, so
                // the comparison only sees what that encoding keeps. The cone head is checked
                // before the cylinder head.
                byte[] zeroOffsetDate = Util.DateTimeToBytes(ZeroOffsets.LastZeroOffsetDate);
                if (IsConeHeadMounted)
                {
                    byte[] probeLastDateZeroOffsetCheckCal = Util.DateTimeToBytes(LastDateZeroOffsetCheckCalCone);
                    result = Util.ByteArrayCompare(zeroOffsetDate, probeLastDateZeroOffsetCheckCal);
                }
                else if (IsCylinderHeadMounted)
                {
                    byte[] probeLastDateZeroOffsetCheckCal = Util.DateTimeToBytes(LastDateZeroOffsetCheckCalCylinder);
                    result = Util.ByteArrayCompare(zeroOffsetDate, probeLastDateZeroOffsetCheckCal);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces ZeroOffsets completely, which discards any results a previous
        /// WriteCalibrationOffset stored in it.
        /// </summary>
        public void SetZeroOffset(double x, double y, double z, double tolerance, bool isReadyToStart = false)
        {
            ZeroOffsets = new ProbeZeroOffsetXYZ(x, y, z, tolerance);
            IsCheckCalStartReady = isReadyToStart;
        }

        /// <summary>
        /// Sends the bytes held in setAutoLuxRangeMode and expects a 4-byte reply. The head type is
        /// at index 3 and the status at index 0.
        /// </summary>
        internal ProbeMeasureValue ReadHeadType()
        {
            byte[] message = setAutoLuxRangeMode;
            byte[] receivedData = base.GetPort().DoCommand(1 + message.Length + 1, message);
            Thread.SpinWait(10);
            // The mounted-head flags are updated from this byte before the status is examined, so
            // an error reply still changes them. Type 1 means cylinder, type 2 means cone, and any
            // other value clears both flags.
            int type = Convert.ToInt32(receivedData[3]);
            if (type == 1)
            {
                IsCylinderHeadMounted = true;
                IsConeHeadMounted = false;
            }
            else if (type == 2)
            {
                IsCylinderHeadMounted = false;
                IsConeHeadMounted = true;
            }
            else
            {
                IsCylinderHeadMounted = false;
                IsConeHeadMounted = false;
            }
            ProbeState ProbeState = new ProbeState(receivedData[0]);
            // Returns the raw type byte rather than a decoded head, together with the status.
            return new ProbeMeasureValue(ProbeState, receivedData[3]);
        }

        internal ProbeState StartWhitePointCalibration()
        {
            byte[] message = new byte[] { 0xB4, 0x0C };
            // Expects 12 bytes back and reads the status from index 1.
            byte[] receivedData = base.GetPort().DoCommand(message.Length + 10, message);
            Thread.SpinWait(2);
            return new ProbeState(receivedData[1]);
        }

        /// <summary>
        /// The third command byte 0x01 matches head type 1 reported by ReadHeadType.
        /// </summary>
        public ProbeState SetCylinderHead()
        {
            byte[] message = new byte[] { 0xB4, 0x07, 0x01 };
            byte[] receivedData = base.GetPort().DoCommand(message.Length + 2, message);
            Thread.SpinWait(2);
            // The status sits right after the echoed three command bytes, at index 3 of a 5-byte
            // reply. The mounted-head flags are not updated here; call ReadHeadType to refresh
            // them.
            return new ProbeState(receivedData[message.Length]);
        }

        /// <summary>
        /// The third command byte 0x02 matches head type 2 reported by ReadHeadType.
        /// </summary>
        public ProbeState SetConeHead()
        {
            byte[] message = new byte[] { 0xB4, 0x07, 0x02 };
            byte[] receivedData = base.GetPort().DoCommand(message.Length + 2, message);
            Thread.SpinWait(2);
            // Same reply layout as SetCylinderHead, and this method also leaves the head flags
            // unchanged.
            return new ProbeState(receivedData[message.Length]);
        }
    }
    /// <summary>
    /// Indentometer probe that returns one reading per reed-switch trigger and has no calibration
    /// write of its own.
    /// </summary>
    public class Indentometer : GenericSimpleProbe, ISimpleProbe
    {
        public bool WriteCalibrationDataPending { get; set; } = false;
        /// <summary>
        /// No command is sent to write calibration; the method only returns the probe's current
        /// state.
        /// </summary>
        public ProbeState WriteCalibrationOffset() => ReadState();

        internal Indentometer(CKPort port, int typeId, string name,
            string serialNumber, string version, byte address) : base(port, typeId,
            name, serialNumber, version, address)
        {
            ContinousMeasurement = false;
            UsedTriggerMode = TriggerMode.Reedswitch;
            // Limits triggers to at most one measurement per second.
            MeasurementMinInterval = TimeSpan.FromSeconds(1);
        }

        public ProbeMeasureValue ReadMeasureValue()
        {
            byte[] data = GetPort().DoCommand(4, new byte[] { 0xB1 });
            ProbeState probeState = new ProbeState(data[1]);
            // Uses a 4-byte reply with the status at index 1. The pair is divided by 10000, so
            // 2500 becomes 0.25, and any negative result is clamped to 0.
            double p_incorr = Util.IntFromTwoByte(data[2], data[3]) / (double)10000;
            if (p_incorr < 0)
            { p_incorr = 0; }
            return new ProbeMeasureValue(probeState, p_incorr);
        }

        /// <summary>
        /// Handles codes 10, 11, 20 and 25 here and passes every other code to the base class.
        /// </summary>
        protected override string ErrorMessage(int code)
        {
            if (code == 10)
                return ResourceStrings.Text129();
            if (code == 11)
                return ResourceStrings.Text130();
            if (code == 20)
                return ResourceStrings.Text131();
            if (code == 25)
                return ResourceStrings.Text060();
            return base.ErrorMessage(code);
        }
    }
    /// <summary>
    /// Glossmeter probe whose reply layout and scaling depend on the firmware version string.
    /// </summary>
    public class Glossymeter : GenericSimpleProbe, ISimpleProbe
    {
        public bool WriteCalibrationDataPending { get; set; } = false;
        /// <summary>
        /// Like the indentometer, this only reads state and writes nothing.
        /// </summary>
        public ProbeState WriteCalibrationOffset() => ReadState();

        internal Glossymeter(CKPort port, int typeId, string name,
            string serialNumber, string version, byte address) : base(port, typeId,
            name, serialNumber, version, address)
        {
            ContinousMeasurement = false;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
        }

        public ProbeMeasureValue ReadMeasureValue()
        {
            ProbeState ProbeState = null;
            double X=0;
            double Y=0;
            double Z=0;
            // With a null or empty Version no command is sent, and the result carries a null
            // ProbeState with X, Y and Z all 0.
            if (!string.IsNullOrEmpty(Version))
            {
                if (Version != ResourceStrings.Text132())
                {
                    // Any version other than the resource text reads a 6-byte reply: X and Y are
                    // unscaled and Z stays 0.
                    byte[] data = GetPort().DoCommand(6, new byte[] { 0xB1 });
                    ProbeState = new ProbeState(data[1]);
                    X = Util.IntFromTwoByte(data[2], data[3]);
                    Y = Util.IntFromTwoByte(data[4], data[5]);
                }
                else
                {
                    // The matching version reads an 8-byte reply with a third value. X and Z are
                    // scaled by 0.01 and Y by 0.1, so a raw 1234 gives X 12.34 but Y 123.4.
                    byte[] data = GetPort().DoCommand(8, new byte[] { 0xB1 });
                    ProbeState = new ProbeState(data[1]);
                    X = Util.IntFromTwoByte(data[2], data[3]) * 0.01;
                    Y = Util.IntFromTwoByte(data[4], data[5]) * 0.1;
                    Z = Util.IntFromTwoByte(data[6], data[7]) * 0.01;
                }
            }
            return new ProbeMeasureValue(ProbeState, X, Y, Z);
        }

        /// <summary>
        /// Only codes 10 and 11 have glossmeter-specific texts; every other code falls back to the
        /// base class.
        /// </summary>
        protected override string ErrorMessage(int code)
        {
            if (code == 10)
                return ResourceStrings.Text133();
            if (code == 11)
                return ResourceStrings.Text134();
            return base.ErrorMessage(code);
        }
    }
}
