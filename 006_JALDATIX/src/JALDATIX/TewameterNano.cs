/*
 * Reads one TEWL channel and two humidity and temperature sensors over the CKPort, decodes 16-bit
 * reply values scaled by 100 and caps implausible readings. The zero-offset methods select the
 * probe first and stop on an error state. A static helper turns a series of readings into a rate
 * per second by trapezoidal summation.
 */
using AldeNo;
using System;
using System.Diagnostics.CodeAnalysis;
using App.Resources;

namespace JALDATIX
{
    public class TewameterNano : GenericSimpleProbe, ISimpleProbe
    {
        public bool WriteCalibrationDataPending {get;set;}
        
        #region constructor
        internal TewameterNano(CKPort port, int typeId, string name, string serialNumber, string version, byte address) :
            base(port, typeId, name, serialNumber, version, address)
        {
            ContinousMeasurement = true;
            UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
            MeasurementMinInterval = TimeSpan.FromSeconds(1f);
        }

        #endregion
        #region read the probe




        public ProbeMeasureValue ReadMeasureValue()
        {

            byte[] returnValue = GetPort().DoCommand(0x04, new byte[] { 0xB1 });
            ProbeState state1 = new ProbeState(returnValue[1]);
            // The first reply is 4 bytes, with the status in byte 1 and TEWL in bytes 2 and 3; a
            // raw 1234 gives 12.34.
            double TEWL1 = (double)Util.IntFromTwoByte(returnValue[2], returnValue[3]) / 100; //g/m2/h


            returnValue = GetPort().DoCommand(0x0B, new byte[] { 0xB1, 0x03 });
            ProbeState state2 = new ProbeState(returnValue[1]);
            // The second reply is 11 bytes and carries the four sensor values in bytes 3 to 10;
            // the returned value carries the first reply's status.
            double RH1 = (double)Util.IntFromTwoByte(returnValue[3], returnValue[4]) / 100; //%
            double T1 = (double)Util.IntFromTwoByte(returnValue[5], returnValue[6]) / 100; //°C
            double RH2 = (double)Util.IntFromTwoByte(returnValue[7], returnValue[8]) / 100; //%
            double T2 = (double)Util.IntFromTwoByte(returnValue[9], returnValue[10]) / 100; //°C

            // validity checks
            if (TEWL1 > 650.0) TEWL1 = 0.0;
            // Humidity is capped at 50 and temperature at 100, whereas a TEWL above 650 is
            // replaced by 0.
            if (RH1 > 50.0) RH1 = 50.0;
            if (RH2 > 50.0) RH2 = 50.0;
            if (T1 > 100.0) T1 = 100.0;
            if (T2 > 100.0) T2 = 100.0;
           
            return new ProbeMeasureValue(state1, new double[] { TEWL1, RH1, T1, RH2, T2 });
        }



        protected override string ErrorMessage(int code)
        {
            switch (code)
            {
                case 11:
                    return ResourceStrings.Text145();
                case 12:
                    return ResourceStrings.Text146();
                case 13:
                    return ResourceStrings.Text143();
                case 14:
                    return ResourceStrings.Text144();
                default:
                    return base.ErrorMessage(code);
            }
        }

        public ProbeState DoZeroCalibrationOffset()
        {
            ProbeState state = SelectProbe();
            if (state.isError)
            {
                return state;
            }
            byte[] args = new byte[] { 0xB3 };
            byte[] returnValue = GetPort().DoCommand(0x03, args);
            // The 3-byte reply carries the status in byte 2, not in byte 1 as the measurement
            // replies do.
            state = new ProbeState(returnValue[2]);
            return state;


        }

        public ProbeMeasureValue ReadZeroOffsets()
        {
            int SIZE_OF_ZERO_OFFSET = 4;//the protocol says I have two double zero offsets of size 2 each => 4 
            int NUMBER_OF_ZERO_OFFSETS = 2;
            int nrSensors = 2;
            double[] returnArray = new double[NUMBER_OF_ZERO_OFFSETS * nrSensors];

            ProbeState state = SelectProbe();
            if (state.isError)
            {
                return new ProbeMeasureValue(state, returnArray);
            }

            byte[] args = new byte[] { 0xB3, 0x01 };
            // The reply is 3 + 4 * 2 = 11 bytes; on any error state all four slots stay 0.
            byte[] returnValue = GetPort().DoCommand(3 + (SIZE_OF_ZERO_OFFSET * nrSensors), args);
            //3 bytes are overhead 
            state = new ProbeState(returnValue[2]);
            if (state.isError)
            {
                return new ProbeMeasureValue(state, returnArray);
            }

            for (int i = 0; i < nrSensors; i++)
            {
                //we need to divide them by 100 to get the double values
                returnArray[i] = (Util.IntFromTwoByte(returnValue[3 + (i * SIZE_OF_ZERO_OFFSET)], returnValue[4 + (i * SIZE_OF_ZERO_OFFSET)]) * 0.01);
                // Sensor i's first value goes to index i and its second to i + 2, giving [first of
                // sensor 0, first of sensor 1, second of sensor 0, second of sensor 1]; sensor 1
                // reads bytes 7 to 10.
                returnArray[i + nrSensors] = Util.IntFromTwoByte(returnValue[5 + (i * SIZE_OF_ZERO_OFFSET)], returnValue[6 + (i * SIZE_OF_ZERO_OFFSET)]) * 0.01;
            }
            return new ProbeMeasureValue(state, returnArray);
        }

        public ProbeState WriteCalibrationOffset()
        {
            byte[] args = new byte[] { 0xB3 };
            // Sends the same 0xB3 as DoZeroCalibrationOffset, but without selecting the probe, and
            // expects a 2-byte reply with the status in byte 1.
            byte[] returnValue = GetPort().DoCommand(0x02, args);
            return new ProbeState(returnValue[1]);
        }
        #endregion

        private static double CalcSWMLPerSec(double[] c)
        {
            double DeltaTEWL = 0.0;
            if (c.Length == 1)
            {
                DeltaTEWL = c[0];
            }
            else
            {
                for (int i = 1; i < c.Length; i++)
                {
                    // Each step adds the mean of two neighbours, so [2, 4, 6] gives 3 + 5 = 8; an
                    // empty array gives 0, and a single value is returned as it is.
                    DeltaTEWL += (c[i - 1] + c[i]) / 2;
                }
            }

            return DeltaTEWL;
        }


        public static double GetSSWLPerSec(double[] data)
        {
            const int Measurement_interval = 3600;

            int available_measurements = data.Length;
            double SSWLPerSec = -1.0;


            SSWLPerSec = CalcSWMLPerSec(data);

            // Continuing the example, 8 / 3600 * 3 ≈ 0.00667; the start value of -1 is always
            // overwritten.
            SSWLPerSec = SSWLPerSec / Measurement_interval * available_measurements;

            return SSWLPerSec;
        }
    }
}
