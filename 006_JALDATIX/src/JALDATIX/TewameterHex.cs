/*
 * Drives a probe whose sensor grid reports 5 rows by 6 columns of temperature and humidity plus a
 * TEWL value, over its CKPort. The constructor reads the probe's version into FullVersion, then
 * loads zero offsets and the TEWL calibration table into ZeroOffsets and CalData. If that fails,
 * it falls back to rewritten offsets or an all-NaN table. ZeroCalibrationCalc derives new offsets
 * from a series of grid readings with Huber estimates. SetCalibrationData only stores them, while
 * WriteCalibrationOffset writes them to the probe and reads them back for a byte comparison.
 * FullVersion also gates the air pressure commands, and the nested exception types report
 * calibration problems.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MathNet.Numerics.LinearAlgebra;
using AldeNo;
using App.Resources;

namespace JALDATIX
{
    public class TewameterHex : GenericSimpleProbe, ISimpleProbe
    {
        /// <summary>
        /// Base of the probe's exceptions, so one catch clause covers every calibration problem
        /// raised here.
        /// </summary>
        public class TewameterHexException : Exception
        {
            public TewameterHexException() { }
            public TewameterHexException(String message) : base(message) { }
            public TewameterHexException(String message, Exception inner) : base(message, inner) { }
        }
        public class TewameterHexNotCalibratedException : TewameterHexException
        {
            public TewameterHexNotCalibratedException() { }
            public TewameterHexNotCalibratedException(String message = "TMHex has never been calibrated!") : base(message) { }
            public TewameterHexNotCalibratedException(Exception inner) : base(ResourceStrings.Text210(), inner) { }
            public TewameterHexNotCalibratedException(String message, Exception inner) : base(message, inner) { }
        }
        public class TewameterHexNotImplementedException : TewameterHexException
        {
            public TewameterHexNotImplementedException() { }
            public TewameterHexNotImplementedException(String message = "Function is not implemented in this version of TMHex") : base(message) { }
            public TewameterHexNotImplementedException(Exception inner) : base(ResourceStrings.Text211(), inner) { }
            public TewameterHexNotImplementedException(String message, Exception inner) : base(message, inner) { }
        }
        public class TewameterHexCalibrationCorruptException : TewameterHexException
        {
            public TewameterHexCalibrationCorruptException() { }
            public TewameterHexCalibrationCorruptException(String message = "Calibration values are corrupt!") : base(message) { }
            public TewameterHexCalibrationCorruptException(Exception inner) : base(ResourceStrings.Text212(), inner) { }
            public TewameterHexCalibrationCorruptException(String message, Exception inner) : base(message, inner) { }
        }
        public class TewameterHexCalibrationVersionMissmatchException : TewameterHexException
        {
            public TewameterHexCalibrationVersionMissmatchException() { }
            /// <summary>
            /// Builds the message by interleaving resource texts with the probe and software major
            /// and minor numbers, with Text056 between each major and minor.
            /// </summary>
            public TewameterHexCalibrationVersionMissmatchException(UInt16 ProbeMajor, UInt16 ProbeMinor, UInt16 SoftwareMajor, UInt16 SoftwareMinor) : base(ResourceStrings.Text213() + ProbeMajor.ToString() + ResourceStrings.Text056() + ProbeMinor.ToString() + ResourceStrings.Text214() + SoftwareMajor.ToString() + ResourceStrings.Text056() + SoftwareMinor.ToString() + ResourceStrings.Text215()) { }
            public TewameterHexCalibrationVersionMissmatchException(String message = "Probe calibration version does not match software version!") : base(message) { }
            public TewameterHexCalibrationVersionMissmatchException(Exception inner) : base(ResourceStrings.Text216(), inner) { }
            public TewameterHexCalibrationVersionMissmatchException(String message, Exception inner) : base(message, inner) { }
        }


        /// <summary>
        /// Plain stored flag; the read methods in this class do not consult it.
        /// </summary>
        public Boolean IncludeRawData
        {
            get { return includeRawData; }
            set { includeRawData = value; }
        }


        /// <summary>
        /// Grid size passed to the result objects; the arrays themselves are indexed [row, col], so
        /// 5 by 6.
        /// </summary>
        public const uint nCols = 6;
        public const uint nRows = 5;


        /// <summary>
        /// Stored value only; WriteAirPressure and ReadAirPressure pass the pressure through
        /// parameters and leave this property alone.
        /// </summary>
        public Double AirPressure
        {
            get { return airPressure; }
            set { airPressure = value; }
        }

        public Boolean SetAirPressurePending
        {
            get { return setAirPressurePending; }
            set { setAirPressurePending = value; }
        }

        /// <summary>
        /// Major and minor come from the Version string and the two sub-version bytes from the
        /// probe; GetVersionTMHex fills it during construction.
        /// </summary>
        public byte[] FullVersion = new byte[4];
        public ProbeCalibrationTMHex CalData = null;
        public ProbeZeroTMHex ZeroOffsets = null;
        /// <summary>
        /// Geometry in metres, matching the millimetre notes below; SetSensorGeometry replaces all
        /// five at once.
        /// </summary>
        private Double zOffset = 0.0045;
        private Double zDistance = 0.003;
        private Double length = 0.0203;
        private Double diameter = 0.01; // Diameter of sensor is 10.0mm
        private Double evaluationPosition = 0.0075; // Evaluation Position is 7.5mm
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Double airPressure;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean setAirPressurePending;
        /// <summary>
        /// Red, green and blue levels for the status helpers: index 0 for error, 1 for OK and 2 for
        /// busy.
        /// </summary>
        private Double[] ledIntensities = new Double[5]
        {
        0.3,
        0.1,
        1.0,
        0.0,
        0.0
        };
        private Boolean includeRawData = false;

        /// <summary>
        /// Construction talks to the probe: it reads the version, then tries to load calibration.
        /// It falls back to writing fresh zero offsets when the probe holds none, and finally to an
        /// all-NaN calibration table sized from a live grid read.
        /// </summary>
        internal TewameterHex(CKPort port, Int32 typeId, String name, String serialNumber, String version, byte address) : base(port, typeId, name, serialNumber, version, address)
        {
            ContinousMeasurement = true;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
            MeasurementMinInterval = TimeSpan.FromSeconds(1.0);
            // Must run first, because it sets FullVersion, which the air pressure methods check
            // before sending anything.
            GetVersionTMHex();
            // Stores the same values the fields start with.
            SetSensorGeometry(zOffset, zDistance, length, diameter, evaluationPosition);
            try
            {
                // Replaces ZeroOffsets and CalData from the probe; throws
                // TewameterHexNotCalibratedException when the probe reports an empty offset block.
                GetCalibrationData();
            }
            catch (Exception ex)
            {
                // A read error occurred during calibration!
                ResetOffsets();
                // A probe that has never held offsets gets all-zero ones, so it holds a readable
                // block before the second read attempt; a read error or a corrupt table leaves the
                // stored offsets as they are.
                if (ex is TewameterHexNotCalibratedException) WriteCalibrationOffset();
                // try again
                try
                {
                    ProbeZeroTMHex z;
                    GetCalibrationData(out z);
                }
                catch (Exception)
                {
                    // try a last time
                    ProbeMeasureValueTMHex probeMeasureValueTMHex = ReadMeasureValueTMHex(flag: false);
                    // The table size comes from a live grid read, which always reports 5 by 6.
                    // Every cell is set to NaN so that no distance or offset reads as a real zero.
                    CalData = new ProbeCalibrationTMHex(probeMeasureValueTMHex.nRows, probeMeasureValueTMHex.nCols);
                    for (uint row = 0u; row < probeMeasureValueTMHex.nRows; row++)
                    {
                        for (uint col = 0u; col < probeMeasureValueTMHex.nCols; col++)
                        {
                            CalData.dist[row, col] = double.NaN;
                            CalData.Toffs[row, col] = double.NaN;
                            CalData.rHoffs[row, col] = double.NaN;
                        }
                    }
                }
            }
        }


        public void SetSensorGeometry(Double newzOffset, Double newzDistance, Double newLength, Double newDiameter, Double newEvaluationPosition)
        {
            zOffset = newzOffset;
            zDistance = newzDistance;
            length = newLength;
            diameter = newDiameter;
            evaluationPosition = newEvaluationPosition;
        }


        /// <summary>
        /// Replaces the offsets in memory only; nothing goes to the probe until
        /// WriteCalibrationOffset.
        /// </summary>
        public void ResetOffsets()
        {
            ZeroOffsets = new ProbeZeroTMHex(5, 6);
        }

        private ProbeState GetVersionTMHex()
        {
            // A local array is filled and assigned to the field only after the reply is parsed.
            byte[] FullVersion = new byte[4];
            // Takes the characters at index 0 and 2 of Version, so "2.5" gives major 2 and minor
            // 5; a non-digit there makes Convert.ToByte throw FormatException.
            FullVersion[0] = Convert.ToByte(Version.Substring(0, 1));
            FullVersion[1] = Convert.ToByte(Version.Substring(2, 1));
            //GET VERSION SUB
            byte[] paramcmd = new byte[] { 0xB5, 0x0E, 0xEE, 0xEE };
            // Reply is the 4-byte echo, the state at index 4, and the two sub-version bytes at 5
            // and 6.
            byte[] result = GetPort().DoCommand(paramcmd.Length + 3, paramcmd);

            ProbeState state = new ProbeState(result[4]);
            FullVersion[2] = result[5];
            FullVersion[3] = result[6];
            this.FullVersion = FullVersion;
            // Joins the two bytes with Text056; for example, 0 and 40 give "0" + Text056 + "40".
            Subversion = FullVersion[2] + ResourceStrings.Text056() + FullVersion[3];
            return state;
        }

        /// <summary>
        /// Each reading is first centred on the robust mean of its own 30 cells. Each cell's robust
        /// mean across readings then becomes its offset. Finally, all offsets are centred again on
        /// their own robust mean. Results land in ZeroOffsets in memory only. The returned list
        /// holds the per-cell Huber sigma matrices for T and rH, in that order.
        /// </summary>
        public List<Matrix<double>> ZeroCalibrationCalc(List<ProbeMeasureValueTMHex> val)
        {
            MathNet.Numerics.LinearAlgebra.Matrix<double>[] twoDtt = new MathNet.Numerics.LinearAlgebra.Matrix<double>[val.Count];
            MathNet.Numerics.LinearAlgebra.Matrix<double>[] twoDtrH = new MathNet.Numerics.LinearAlgebra.Matrix<double>[val.Count];
            double[] TEWLValues = new double[val.Count];
            for (int k = 0; k < val.Count; k++)
            {
                twoDtrH[k] = val[k].GetrH();
                twoDtt[k] = val[k].GetT();
                TEWLValues[k] = val[k].TEWL;
                HuberKEstimator estrH, estT;
                estrH = new HuberKEstimator(twoDtrH[k].AsColumnMajorArray(), AccuracyOfMean: 1e-4, ConstantK: 1.34);
                estT = new HuberKEstimator(twoDtt[k].AsColumnMajorArray(), AccuracyOfMean: 1e-4, ConstantK: 1.34);

                // Removes the reading's overall level so only each cell's deviation remains; a
                // cell that always reads 0.2 above the grid keeps 0.2 in every reading.
                twoDtrH[k] = twoDtrH[k] - estrH.mu;
                twoDtt[k] = twoDtt[k] - estT.mu;
                // now we have subtracted the robust mean from the values
            }

            // Only the spread of the TEWL series is kept, as TEWL_std.
            HuberKEstimator est = new HuberKEstimator(TEWLValues, AccuracyOfMean: 0.0001, ConstantK: 1.34);
            double TEWLmean = est.mu, TEWLsd = est.sigma;
            Matrix<double> sdValuest = Matrix<double>.Build.Dense(5, 6);
            Matrix<double> sdValuesrH = Matrix<double>.Build.Dense(5, 6);
            // An existing ZeroOffsets object is reused, so fields not written below keep their
            // values.
            if (ZeroOffsets == null) ZeroOffsets = new ProbeZeroTMHex(5, 6);
            for (int col = 0; col < 6; col++)
            {
                for (int row = 0; row < 5; row++)
                {
                    // Collects one cell's values across all readings, one element per reading.
                    var arr_T = Vector<double>.Build.DenseOfArray(Enumerable.Range(0, twoDtt.Length).Select(p => twoDtt[p][row, col]).ToArray());
                    var arr_rH = Vector<double>.Build.DenseOfArray(Enumerable.Range(0, twoDtrH.Length).Select(p => twoDtrH[p][row, col]).ToArray());

                    HuberKEstimator estT, estrH;
                    estT = new HuberKEstimator(arr_T.ToArray(), AccuracyOfMean: 1e-4, ConstantK: 1.34);
                    estrH = new HuberKEstimator(arr_rH.ToArray(), AccuracyOfMean: 1e-4, ConstantK: 1.34);
                    //mean as offset
                    ZeroOffsets.Toffs[row, col] = estT.mu;
                    ZeroOffsets.rHoffs[row, col] = estrH.mu;
                    sdValuest[row, col] = estT.sigma;
                    sdValuesrH[row, col] = estrH.sigma;
                }
            }
            ZeroOffsets.TEWL_std = TEWLsd;

            Matrix<double> tDelta = Matrix<double>.Build.DenseOfArray(ZeroOffsets.Toffs);
            HuberKEstimator esttoffset = new HuberKEstimator(tDelta.AsColumnMajorArray(), AccuracyOfMean: 0.0001, ConstantK: 1.34);
            // Recentres the offsets so their robust mean is zero; the cell from the example above
            // ends at 0.2 minus that mean.
            ZeroOffsets.Toffs = tDelta.Subtract(esttoffset.mu).ToArray();
            Matrix<double> rhDelta = Matrix<double>.Build.DenseOfArray(ZeroOffsets.rHoffs);
            HuberKEstimator estrhoffset = new HuberKEstimator(rhDelta.AsColumnMajorArray(), AccuracyOfMean: 0.0001, ConstantK: 1.34);
            ZeroOffsets.rHoffs = rhDelta.Subtract(estrhoffset.mu).ToArray();
            // The largest cell sigma stands for the whole grid.
            ZeroOffsets.T_std = sdValuest.ToColumnMajorArray().Max();
            ZeroOffsets.rH_std = sdValuesrH.ToColumnMajorArray().Max();

            // Stamped in UTC each time offsets are computed.
            ZeroOffsets.LastZeroOffsetDate = DateTime.UtcNow;

            return new List<Matrix<double>>
            {
                sdValuest,
                sdValuesrH
            };
        }
        /// <summary>
        /// The flag only picks the second command byte; both replies are parsed the same way.
        /// </summary>
        private ProbeMeasureValueTMHex ReadMeasureValueTMHex(Boolean flag = false)
        {
            Byte[] paramcmd = null;
            if (flag)
            {
                paramcmd = new Byte[] { 0xB1, 0x01 };
            }
            else
            {
                paramcmd = new Byte[] { 0xB1, 0x03 };
            }
            // The 240 data bytes are 60 four-byte floats, 30 temperatures then 30 humidities. They
            // follow the 2-byte echo and the state byte, making 243 bytes in all.
            UInt32 ansWithTimeOutLength = (UInt32)(240 + paramcmd.Length + 1);

            Byte[] result = GetPort().DoCommand((Int32)ansWithTimeOutLength, paramcmd);
            ProbeState state = new ProbeState(result[paramcmd.Length]);
            Double[,] rHvalues = new double[5, 6];
            Double[,] Tvalues = new double[5, 6];
            for (uint col = 0; col < 6; col++)
            {
                for (uint row = 0; row < 5; row++)
                {
                    // Cells are stored column by column from byte 3: row 1, column 2 gives (2 * 5
                    // + 1) * 4 + 3 = 47 for T, and 167 for rH, 120 bytes further on.
                    int offset = (int)((col * 5 + row) * 4 + 3);
                    int offset2 = (int)((col * 5 + row) * 4 + 3 + 120);
                    // BitConverter reads the floats in the machine's byte order.
                    Tvalues[row, col] = BitConverter.ToSingle(result, offset); // 4 Byte Float
                    rHvalues[row, col] = BitConverter.ToSingle(result, offset2);  // 4 Byte Float
                }
            }
            return new ProbeMeasureValueTMHex(state, 5, 6, Tvalues, rHvalues);
        }
        public ProbeMeasureValue ReadMeasureValue()
        {
            // The 42-byte reply is echo (1), state (1) and ten little-endian floats from byte 2;
            // only the last, the TEWL at byte 38, is kept.
            Byte[] paramcmd = { 0xB1 };
            Byte[] result = GetPort().DoCommand(42, paramcmd);
            ProbeState state = new ProbeState(result[1]);

            Double TEWL = BitConverter.ToSingle(result, 38);

            // This short read carries no grid, so both arrays stay null in the result.
            Double[,] Tvalues = null;
            Double[,] rHvalues = null;

            ProbeMeasureValueTMHex probeMeasureValueTMHex = new ProbeMeasureValueTMHex(
                state,
                nRows,
                nCols,
                Tvalues,
                rHvalues,
                newTEWL: TEWL);
            // Writes the state byte to the console through a resource format string.
            Console.WriteLine(ResourceStrings.Text151(), state.StateByte);
            return probeMeasureValueTMHex;
        }

        /// <summary>
        /// Uses two commands: the short read supplies the state and TEWL, then a full grid read
        /// supplies the 5 by 6 arrays, copied cell by cell.
        /// </summary>
        public ProbeMeasureValue ReadMeasureValueIncludingRawData()
        {
            Byte[] paramcmd = { 0xB1 };
            Byte[] result = GetPort().DoCommand(42, paramcmd);
            ProbeState state = new ProbeState(result[1]);

            Double TEWL = BitConverter.ToSingle(result, 38);

            Double[,] Tvalues = null;
            Double[,] rHvalues = null;
            ProbeMeasureValueTMHex TA = null;
            try
            {
                TA = ReadMeasureValueTMHex(false);
                Tvalues = new double[5, 6];
                rHvalues = new double[5, 6];
                Matrix<double> Tt = TA.GetT();
                Matrix<double> TrH = TA.GetrH();
                for (var row = 0; row < 5; row++)
                    for (var col = 0; col < 6; col++)
                    {
                        Tvalues[row, col] = Tt[row, col];
                        rHvalues[row, col] = TrH[row, col];
                    }
            }
            catch (Exception ex) { if (!(ex is TewameterHexNotImplementedException)) { throw ex; } }
            return new ProbeMeasureValueTMHex(
                state,
                nRows,
                nCols,
                Tvalues,
                rHvalues,
                newTEWL: TEWL);

        }

        /// <summary>
        /// Changes memory only and raises WriteCalibrationDataPending; nothing is sent to the probe
        /// here.
        /// </summary>
        public void SetCalibrationData(ProbeZeroTMHex probeZeroTMHex)
        {
            ZeroOffsets = probeZeroTMHex;
            WriteCalibrationDataPending = true;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean writeCalibrationDataPending;
        public Boolean WriteCalibrationDataPending
        {
            get { return writeCalibrationDataPending; }
            set { writeCalibrationDataPending = value; }
        }

        /// <summary>
        /// Overload that drops the raw bytes.
        /// </summary>
        public ProbeZeroTMHex ReadCalibrationOffset(out ProbeState state)
        {
            Byte[] result;
            return ReadCalibrationOffset(out state, out result);
        }
        public ProbeZeroTMHex ReadCalibrationOffset(out ProbeState state, out byte[] dataBytes)
        {
            ProbeZeroTMHex ZeroData;
            Byte[] paramcmd = { 0xB5, 0x0F, 0xFF, 0xFF };
            // The first step asks for the size: the state is at index 4 and the block length in
            // bytes 5 and 6. A length of 0 means the probe holds no offsets.
            Byte[] result = GetPort().DoCommand(7, paramcmd);
            state = new ProbeState(result[4]);
            Int32 numbytes = Util.IntFromTwoByte(result[5], result[6]);
            if (numbytes == 0)
                throw new TewameterHexNotCalibratedException();
            ProbeError error = ReadError();
            // Waits 3 seconds before asking for the block; every call pays this delay, including
            // the read-back in WriteCalibrationOffset.
            Thread.Sleep(3000);
            Byte[] paramcmd2 = { 0xB5, 0x10, 0x11, 0x11 };
            // Reply is the 4-byte echo, the state at index 4, and the numbytes-byte block from
            // index 5, which is both parsed and handed back raw.
            result = GetPort().DoCommand(numbytes + 5, paramcmd2);
            state = new ProbeState(result[4]);
            ZeroData = ProbeZeroTMHex.ProbeZeroTMHexFromBinary(result.Skip(5).ToArray());
            dataBytes = result.Skip(5).ToArray();
            return ZeroData;
        }

        /// <summary>
        /// Uses the same size-then-block read as ReadCalibrationOffset, but an empty table returns
        /// null instead of throwing, and there is no delay.
        /// </summary>
        public ProbeCalibrationTMHex ReadTEWLCalibration()
        {
            Byte[] paramcmd = { 0xB5, 0x11, 0x12, 0x13 };
            Byte[] result = GetPort().DoCommand(7, paramcmd);
            ProbeState state0 = new ProbeState(result[4]);
            Int32 numbytes = Util.IntFromTwoByte(result[5], result[6]);
            if (numbytes == 0)
                return null;
            ProbeError error = ReadError();
            Byte[] paramcmd2 = { 0xB5, 0x11, 0x12, 0x14 };
            result = GetPort().DoCommand(numbytes + 5, paramcmd2);
            ProbeState state = new ProbeState(result[4]);
            ProbeCalibrationTMHex probeCalibrationTMHex = ProbeCalibrationTMHex.ProbeCalibrationTMHexFromBinary(result.Skip(5).ToArray());
            var dist = probeCalibrationTMHex.dist;
            var maxx = dist.GetUpperBound(0);
            var maxy = dist.GetUpperBound(1);
            for (Int32 x = dist.GetLowerBound(0); x <= maxx; x++)
            {
                for (Int32 y = dist.GetLowerBound(1); y <= maxy; y++)
                {
                    Double value = dist[x, y];
                    // Every distance must lie within -1 to 1, ends included; one value outside
                    // rejects the whole table.
                    if ((value < -1.0) || (value > 1.0))
                        throw new TewameterHexCalibrationCorruptException(ResourceStrings.Text152());
                }
            }
            return probeCalibrationTMHex;
        }

        /// <summary>
        /// Needs ZeroOffsets to be set; the constructor calls ResetOffsets before its first use
        /// here.
        /// </summary>
        public ProbeState WriteCalibrationOffset()
        {
            // Both tables must be exactly 5 by 6 before anything is sent; the exception names the
            // table and the actual and expected sizes.
            if ((this.ZeroOffsets.Toffs.GetLength(0) != 5) || (this.ZeroOffsets.Toffs.GetLength(1) != 6))
                throw new ArgumentOutOfRangeException(ResourceStrings.Text153(), ResourceStrings.Text154() + this.ZeroOffsets.Toffs.GetLength(0) + ResourceStrings.Text155() + this.ZeroOffsets.Toffs.GetLength(1) + ResourceStrings.Text156(), ResourceStrings.Text157() + 5 + ResourceStrings.Text158() + 6 + ResourceStrings.Text121());
            if ((this.ZeroOffsets.rHoffs.GetLength(0) != 5) || (this.ZeroOffsets.rHoffs.GetLength(1) != 6))
                throw new ArgumentOutOfRangeException(ResourceStrings.Text159(), ResourceStrings.Text154() + this.ZeroOffsets.rHoffs.GetLength(0) + ResourceStrings.Text155() + this.ZeroOffsets.rHoffs.GetLength(1) + ResourceStrings.Text156(), ResourceStrings.Text157() + 5 + ResourceStrings.Text158() + 6 + ResourceStrings.Text121());

            Byte[] binaryData = this.ZeroOffsets.Serialize();
            Int32 numbytes0 = binaryData.Length;
            Byte[] numbytes = Util.TwoBytesFromInt(numbytes0);
            // The command is four header bytes, the two-byte block length, and then the serialized
            // offsets.
            Byte[] paramcmd = { 0xB5, 0x11, 0x12, 0x12, numbytes[0], numbytes[1] };
            Byte[] paraccmd2 = paramcmd.Concat(binaryData).ToArray();
            // Write received values to device EEPROM
            Int32 msPerByte = 20;
            // The timeout grows with the payload: 250 bytes give 250 * 20 + 500 = 5500 ms.
            Int32 timeOut = numbytes0 * msPerByte + 500;
            Byte[] result = GetPort().DoCommandWithTimeOut(1 + paraccmd2.Length, timeOut, paraccmd2);
            // The reply is one byte longer than the command, and its last byte is the state.
            ProbeState state = new ProbeState(result.Last());
            // Check state and compare values if everything is ok
            if (!state.isError)
            {
                // Check Data
                ProbeZeroTMHex probeZeroTMHex = ReadCalibrationOffset(out state, out var myresult);

                // compare values
                if (!BytesEqual(myresult, binaryData))
                {
                    throw new Exception(ResourceStrings.Text160());
                }
            }

            return state;
        }

        private static bool BytesEqual(byte[] x, byte[] y)
        {
            if (x.Length != y.Length) return false;
            for (int i = 0; i < x.Length; i++)
                if (x[i] != y[i]) return false;
            return true;
        }

        public ProbeCalibrationTMHex GetCalibrationData()
        {
            ProbeZeroTMHex ZeroData;
            return GetCalibrationData(out ZeroData);
        }
        /// <summary>
        /// ZeroOffsets is replaced before the table read, so it is updated even if that read then
        /// throws. A failed offset read leaves both ZeroOffsets and CalData unchanged.
        /// </summary>
        public ProbeCalibrationTMHex GetCalibrationData(out ProbeZeroTMHex ZeroData)
        {
            ProbeState state;
            ZeroOffsets = ReadCalibrationOffset(out state);
            ZeroData = ZeroOffsets;

            try
            {
                CalData = ReadTEWLCalibration();
            }
            catch (TewameterHexNotCalibratedException)
            {
                CalData = null;
            }
            return CalData;
        }

        /// <summary>
        /// Each channel defaults to NaN; the five values go to SetLeds in r, g, b, left, right
        /// order.
        /// </summary>
        public void SetStatusLEDs(Double r = double.NaN, Double g = double.NaN, Double b = double.NaN, Double left = double.NaN, Double right = double.NaN)
        {
            SetLeds(new Double[]
            {
            r,
            g,
            b,
            left,
            right
            });
        }

        private void SetLeds(Double[] values)
        {
        }
        // set status green
        public void SetLEDStatusOK()
        {
            SetStatusLEDs(0.0, ledIntensities[1], 0.0, double.NaN, double.NaN);
        }
        /// <summary>
        /// Error uses red at ledIntensities[0] (0.3), while OK above uses green at index 1 (0.1);
        /// left and right stay NaN in every helper.
        /// </summary>
        public void SetLEDStatusError()
        {
            SetStatusLEDs(ledIntensities[0], 0.0, 0.0, double.NaN, double.NaN);
        }
        /// <summary>
        /// Busy uses blue at ledIntensities[2], which is 1.0.
        /// </summary>
        public void SetLEDStatusBusy()
        {
            SetStatusLEDs(0.0, 0.0, ledIntensities[2], double.NaN, double.NaN);
        }
        public void SetLEDStatusOff()
        {
            SetStatusLEDs(0.0, 0.0, 0.0, double.NaN, double.NaN);
        }

        public ProbeState WriteAirPressure(Double pressure_hPA = 1013.25)
        {
            // When the probe reports version 9.9.0 with a fourth byte below 37, no command is sent
            // and a state built from 0 is returned.
            if (FullVersion[0] == 9 && FullVersion[1] == 9 && FullVersion[2] == 0 && FullVersion[3] < 37) return new ProbeState(0);

            IEnumerable<Byte> paramcmd = new Byte[] { 0xB5, 0x19, 0x1A, 0x21 };

            // The pressure is sent as a four-byte single in the machine's byte order; the default
            // is 1013.25 hPa.
            Byte[] Air_Pressure = BitConverter.GetBytes((Single)pressure_hPA);

            Byte[] param = paramcmd.Concat(Air_Pressure).ToArray();

            Byte[] result = GetPort().DoCommand(param.Length + 1, param);
            // The reply is one byte longer than the 8-byte command, so the state is at index 8.
            return new ProbeState(result[param.Count()]);
        }

        public ProbeState ReadAirPressure(out Double AirPressure)
        {
            // Same version gate as WriteAirPressure; the out value is NaN in that case.
            if (FullVersion[0] == 9 && FullVersion[1] == 9 && FullVersion[2] == 0 && FullVersion[3] < 37)
            {
                AirPressure = Double.NaN;
                return new ProbeState(0);
            }
            Byte[] paramcmd = { 0xB5, 0x1A, 0x1B, 0x22 };
            // Reply is the 4-byte echo, the state at index 4, and the four-byte single pressure
            // from index 5.
            Byte[] result = GetPort().DoCommand(paramcmd.Length + 1 + 4, paramcmd);
            ProbeState state = new ProbeState(result[4]);
            AirPressure = BitConverter.ToSingle(result, 5);
            return state;
        }

        /// <summary>
        /// Barometric formula
        /// </summary>
        /// <param name="p0"> zero point in hPa </param>
        /// <param name="height"> altitude in m </param>
        /// <returns></returns>
        public static Double BarometricHeightCorrection(Double p0, Double height)
        {
            // Standard-atmosphere form with lapse rate 0.0065 K/m and 288.15 K: p0 = 1013.25 at
            // 1000 m gives 1013.25 * 0.97744^5.255 ≈ 898.8 hPa. Above about 44,331 m the base
            // turns negative and the result is clamped to 0.
            Double val = 1.0 - 0.0065 * height / 288.15;
            if (val < 0) return 0;
            return p0 * Math.Pow(val, 5.255);
        }

        protected override String ErrorMessage(Int32 code)
        {
            // Codes 11 to 18, 26, 31 and 38 to 42 map to probe texts. Codes 19 to 25 break out
            // like any unlisted code and get the base class message.
            switch (code)
            {
                case 11:
                    return ResourceStrings.Text161();
                case 12:
                    return ResourceStrings.Text162();
                case 13:
                    return ResourceStrings.Text163();
                case 14:
                    return ResourceStrings.Text164();
                case 15:
                    return ResourceStrings.Text165();
                case 16:
                    return ResourceStrings.Text166();
                case 17:
                    return ResourceStrings.Text167();
                case 18:
                    return ResourceStrings.Text168();
                case 26:
                    return ResourceStrings.Text169();
                case 31:
                    return ResourceStrings.Text170();
                case 38:
                    return ResourceStrings.Text171();
                case 39:
                    return ResourceStrings.Text172();
                case 40:
                    return ResourceStrings.Text173();
                case 41:
                    return ResourceStrings.Text174();
                case 42:
                    return ResourceStrings.Text175();
                case 19: break;
                case 20: break;
                case 21: break;
                case 22: break;
                case 23: break;
                case 24: break;
                case 25: break;
            }
            return base.ErrorMessage(code);
        }
    }
}
