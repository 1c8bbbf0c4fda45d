/*
 * Reads three TEWL channels, each with two humidity and temperature sensor pairs, over the CKPort,
 * and decodes 16-bit reply values divided by 100. Each channel gets the same caps on implausible
 * readings. Zero-offset commands run only after SelectProbe reports no error. The static pair
 * CalcSWMLPerSec and GetSSWLPerSec sum neighbouring readings as trapezoids and scale the sum by
 * the reading count over 3600.
 */
using AldeNo;
using System;
using System.Diagnostics.CodeAnalysis;
using App.Resources;


namespace JALDATIX
{
    public class TewameterTriple : GenericSimpleProbe, ISimpleProbe
    {
        public bool WriteCalibrationDataPending {get;set;}
        
        #region constructor
        //Triple Tewameter
        internal TewameterTriple(CKPort port, int typeId, string name, string serialNumber, string version, byte address) :
            base(port, typeId, name, serialNumber, version, address)
        {
            // Continuous measurement is started by reed switch or by application, with at least
            // one second between measurements.
            ContinousMeasurement = true;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
            MeasurementMinInterval = TimeSpan.FromSeconds(1f);

        }
        #endregion
        #region read the probe




        public ProbeMeasureValue ReadMeasureValue()
        {

            byte[] returnValue = GetPort().DoCommand(0x08, new byte[] { 0xB1 });
            ProbeState state1 = new ProbeState(returnValue[1]);
            // The 8-byte first reply has the status in byte 1 and the three TEWL channels in bytes
            // 2-3, 4-5 and 6-7.
            double TEWL1 = (double)Util.IntFromTwoByte(returnValue[2], returnValue[3]) / 100; //g/m2/h
            double TEWL2 = (double)Util.IntFromTwoByte(returnValue[4], returnValue[5]) / 100; //g/m2/h
            double TEWL3 = (double)Util.IntFromTwoByte(returnValue[6], returnValue[7]) / 100; //g/m2/h


            returnValue = GetPort().DoCommand(0x1A, new byte[] { 0xB2 });
            // The 26-byte second reply holds twelve values in bytes 2 to 25, four per channel in
            // the order humidity a, temperature a, humidity b, temperature b; the returned value
            // still carries the first reply's status.
            ProbeState state2 = new ProbeState(returnValue[1]);
            double RH1a = (double)Util.IntFromTwoByte(returnValue[2], returnValue[3]) / 100; //%
            double T1a = (double)Util.IntFromTwoByte(returnValue[4], returnValue[5]) / 100; //°C
            double RH1b = (double)Util.IntFromTwoByte(returnValue[6], returnValue[7]) / 100; //%
            double T1b = (double)Util.IntFromTwoByte(returnValue[8], returnValue[9]) / 100; //°C

            double RH2a = (double)Util.IntFromTwoByte(returnValue[10], returnValue[11]) / 100; //%
            double T2a = (double)Util.IntFromTwoByte(returnValue[12], returnValue[13]) / 100; //°C
            double RH2b = (double)Util.IntFromTwoByte(returnValue[14], returnValue[15]) / 100; //%
            double T2b = (double)Util.IntFromTwoByte(returnValue[16], returnValue[17]) / 100; //°C

            double RH3a = (double)Util.IntFromTwoByte(returnValue[18], returnValue[19]) / 100; //%
            double T3a = (double)Util.IntFromTwoByte(returnValue[20], returnValue[21]) / 100; //°C
            double RH3b = (double)Util.IntFromTwoByte(returnValue[22], returnValue[23]) / 100; //%
            double T3b = (double)Util.IntFromTwoByte(returnValue[24], returnValue[25]) / 100; //°C

            // validity checks
            if (TEWL1 > 650.0) TEWL1 = 0.0;
            // For every channel a TEWL above 650 becomes 0, humidity is capped at 50 and
            // temperature at 100.
            if (RH1a > 50.0) RH1a = 50.0;
            if (RH1b > 50.0) RH1b = 50.0;
            if (T1a > 100.0) T1a = 100.0;
            if (T1b > 100.0) T1b = 100.0;

            if (TEWL2 > 650.0) TEWL2 = 0.0;
            if (RH2a > 50.0) RH2a = 50.0;
            if (RH2b > 50.0) RH2b = 50.0;
            if (T2a > 100.0) T2a = 100.0;
            if (T2b > 100.0) T2b = 100.0;

            if (TEWL3 > 650.0) TEWL3 = 0.0;
            if (RH3a > 50.0) RH3a = 50.0;
            if (RH3b > 50.0) RH3b = 50.0;
            if (T3a > 100.0) T3a = 100.0;
            if (T3b > 100.0) T3b = 100.0;


            // Fifteen values come out, five per channel in the order TEWL, humidity a, temperature
            // a, humidity b, temperature b.
            return new ProbeMeasureValue(state1, new double[] { TEWL1, RH1a, T1a, RH1b, T1b, TEWL2, RH2a, T2a, RH2b, T2b, TEWL3, RH3a, T3a, RH3b, T3b });
        }



        /// <summary>
        /// Device codes 10 to 16 have their own texts, and any other code goes to the base probe.
        /// </summary>
        protected override string ErrorMessage(int code)
            {
            switch (code)
            {
                case 10:
                    return ResourceStrings.Text138();
                case 11:
                    return ResourceStrings.Text139();
                case 12:
                    return ResourceStrings.Text140();
                case 13:
                    return ResourceStrings.Text141();
                case 14:
                    return ResourceStrings.Text142();
                case 15:
                    return ResourceStrings.Text143();
                case 16:
                    return ResourceStrings.Text144();
                default:
                    return base.ErrorMessage(code);
            }


            }

        public ProbeState DoZeroCalibrationOffset()
        {

            // When selection fails, its state is returned and no calibration command is sent.
            ProbeState state = SelectProbe();
            if (state.isError)
            {
                return state;
            }
            byte[] args = new byte[] { 0xB3 };
            byte[] returnValue = GetPort().DoCommand(0x03, args);
            state = new ProbeState(returnValue[2]);
            return state;
        }

        public ProbeMeasureValue ReadZeroOffsets()
        {
            int SIZE_OF_ZERO_OFFSET = 4;
            int NUMBER_OF_ZERO_OFFSETS = 2;
            int nrSensors = 2;
            double[] returnArray = new double[NUMBER_OF_ZERO_OFFSETS * nrSensors];

            ProbeState state = SelectProbe();
            if (state.isError)
            {
                return new ProbeMeasureValue(state, returnArray);
            }

            byte[] args = new byte[] { 0xB3, 0x01 };
            byte[] returnValue = GetPort().DoCommand(3 + (SIZE_OF_ZERO_OFFSET * nrSensors), args);
            // The status sits in byte 2 of the 11-byte reply; with nrSensors at 2, four offsets
            // are read.
            state = new ProbeState(returnValue[2]);
            if (state.isError)
            {
                return new ProbeMeasureValue(state, returnArray);
            }

            for (int i = 0; i < nrSensors; i++)
            {
                returnArray[i] = (Util.IntFromTwoByte(returnValue[3 + (i * SIZE_OF_ZERO_OFFSET)], returnValue[4 + (i * SIZE_OF_ZERO_OFFSET)]) * 0.01);
                // Offsets are arranged as [first of sensor 0, first of sensor 1, second of sensor
                // 0, second of sensor 1], each scaled by 0.01, so a raw 250 becomes 2.5.
                returnArray[i + nrSensors] = Util.IntFromTwoByte(returnValue[5 + (i * SIZE_OF_ZERO_OFFSET)], returnValue[6 + (i * SIZE_OF_ZERO_OFFSET)]) * 0.01;
            }
            return new ProbeMeasureValue(state, returnArray);
        }

        public ProbeState WriteCalibrationOffset()
        {
            byte[] args = new byte[] { 0xB3 };
            // Unlike DoZeroCalibrationOffset, no probe selection happens first, and the reply is 2
            // bytes with the status in byte 1.
            byte[] returnValue = GetPort().DoCommand(0x02, args);
            return new ProbeState(returnValue[1]);
        }
        #endregion


        private static double CalcSWMLPerSec(double[] c)
        {
            double DeltaTEWL= 0.0;
            if (c.Length == 1)
            {
                DeltaTEWL = c[0];
            }
            else
            {
                for (int i = 1; i < c.Length; i++)
                {
                    // Trapezoid sum: [1, 3] gives (1 + 3) / 2 = 2, and a single reading is
                    // returned unchanged.
                    DeltaTEWL += (c[i - 1] + c[i]) / 2;
                }
            }

            return DeltaTEWL;
        }


        public static double GetSSWLPerSec            (double[] data)
        {
        const int Measurement_interval = 3600;

            int available_measurements = data.Length;
            double SSWLPerSec = -1.0;


            SSWLPerSec= CalcSWMLPerSec(data);

            // With [1, 3] the result is 2 / 3600 * 2 ≈ 0.00111; an empty array yields 0.
            SSWLPerSec = SSWLPerSec / Measurement_interval * available_measurements;

            return SSWLPerSec;
        }

    }
}
