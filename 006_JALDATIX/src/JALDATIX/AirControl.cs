using System;
using System.Diagnostics.CodeAnalysis;

namespace JALDATIX
{
    /// <summary>
    /// Class providing the Cutometer commands. To use this features the Cutometer should be in manual mode not in mode Auto 
    /// </summary>
    [SuppressMessage("Code Quality", "IDE0052:Ungelesene private Member entfernen")]
    public class AirControl : Probe
    {
        internal AirControl(CKPort port, int typeId, string name, string serialNumber, string version, byte address) :
                  base(port, typeId, name, serialNumber, version, address)
        {
        }

        /// <summary>
        /// Setting Auto Mode
        /// </summary>
        /// <param name="autoMode">One of the three verifically mounted air slit</param>
        /// <param name="Repetition">Number of repetitions of switching state on/off [0..127].<br/>
        ///                            In AutoMode_HiLo you must add  128 to Repetition ONLY for this Auto Mode see remark<br/>
        /// Range -256..-1<br/>
        /// Measurement Procedure of one cycle<br/>
        ///  0-12mmHg +12       1.00m/s               1.0s             <br/>
        ///  0-12mmHg +12       0.66m/s               1.5s<br/>
        /// -4-9mmHg -13        4.00m/s             2.0s<br/>
        ///<br/>
        ///Wait  *3<br/>
        /// Range 128-255<br/>
        /// Measurement Procedure of one cycle<br/>
        ///  7.5mmHg +7.5       0.66m/s              1.0s<br/>
        /// -15mmHg - 15        1.33m/s              2.0s<br/>
        ///0-15mmHg +15          1.00m/s          1.0s<br/>
        /// Wait *3 </param>
        /// <param name="Pressure">Min Pressure for Wait state between cycles in [mbar]</param>
        /// <param name="Atime">Time between cycles in on [ms] (0..6000)</param>
        /// <param name="Btime">Time between cylces in off [ms] (0..6000)</param>
        public void SetAutoMode(AutoMode autoMode, byte Repetition, int Pressure, int Atime, int Btime)
        {
            // Values are clamped rather than rejected; pressure 0-500 is sent halved and times
            // 0-6000 ms are sent in 10 ms units, so at most 600 fits.
            Pressure = Util.Clamp(0, 500, Pressure);
            Atime = Util.Clamp(0, 6000, Atime);
            Btime = Util.Clamp(0, 6000, Btime);

            byte[] byTimeOn = Util.TwoBytesFromInt(Atime / 10);
            byte[] byTimeOff = Util.TwoBytesFromInt(Btime / 10);

            byte[] ret = GetPort().DoCommand(9, new byte[] { 0xB2, (byte)autoMode, Repetition, (byte)(Pressure / 2), byTimeOn[0], byTimeOn[1], byTimeOff[0], byTimeOff[1] });
        }

        /// <summary>
        /// Airbox Auto Modes
        /// </summary>
        public enum AutoMode : byte
        {
            /// <summary>
            /// Postive Pressure
            /// </summary>
            M1_MiddleBottom = 1,
            /// <summary>
            /// Negative Pressure then positive
            /// </summary>
            M2_UpDownBottom,
            /// <summary>
            /// Only negative Pressure
            /// </summary>
            M3_MiddleDown,
            /// <summary>
            /// Only positive Pressure method 4
            /// </summary>
            M4_UpBottom
        }
    }
}
