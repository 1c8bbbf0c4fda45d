/*
 * Holds the air box command bytes and a set of auto-mode settings shared by the whole process. The
 * public static properties wrap private static fields whose defaults are mode M1_MiddleBottom, 1
 * repetition, 300 mbar, and 1000 ms on and off. Any reader sees the last value set from anywhere
 * in the program. The internal codes are the first byte of commands built by the probe classes.
 * The valve arrays pair an open or close code with a slot number.
 */
using System.Diagnostics;

namespace JALDATIX
{
    /// <summary>
    /// Command codes and auto mode settings of the air box
    /// </summary>
    public class AirBoxCmd
    {
        /// <summary>
        /// Auto mode used for the air box
        /// </summary>
        public static CutometerAutoMode AutoMode { get => mAutoMode; set => mAutoMode = value; }
        /// <summary>
        /// Number of repetitions
        /// </summary>
        public static byte Repetition { get => mRepetition; set => mRepetition = value; }
        /// <summary>
        /// Pressure in [mbar]
        /// </summary>
        public static int Pressure { get => mPressure; set => mPressure = value; }
        /// <summary>
        /// On time in [ms]
        /// </summary>
        public static int OnTime { get => mOnTime; set => mOnTime = value; }
        /// <summary>
        /// Off time in [ms]
        /// </summary>
        public static int OffTime { get => mOffTime; set => mOffTime = value; }

        /// <summary>
        /// An instance carries no state of its own, because every member is static.
        /// </summary>
        public AirBoxCmd()
        {
        }

        /// <summary>
        /// AirBoxProbe.ReadChannelValue compares its id against ReadMeasureCommand to choose
        /// between a one-byte and a two-byte reply.
        /// </summary>
        internal static readonly byte ConfigCommand = 0xB0;
        internal static readonly byte ReadMeasureCommand = 0xB1;
        internal static readonly byte ReadPressureCommand = 0xB6;
        internal static readonly byte ReadTimeCommand = 0xB7;
        internal static readonly byte WriteTimeCommand = 0xB8;
        internal static readonly byte ReadStatusCommand = 0xB9;
        internal static readonly byte ResetCommand = 0xBA;
        /// <summary>
        /// Each valve array is the open code (0xB4) or close code (0xB5) followed by the slot index
        /// 0..3, which matches ValveOpenCode and ValveCloseCode.
        /// </summary>
        internal static readonly byte[] ValveOpenSlot0 = new byte[] { 0xB4, 0x00 };
        internal static readonly byte[] ValveCloseSlot0 = new byte[] { 0xB5, 0x00 };
        internal static readonly byte[] ValveOpenSlot1 = new byte[] { 0xB4, 0x01 };
        internal static readonly byte[] ValveCloseSlot1 = new byte[] { 0xB5, 0x01 };
        internal static readonly byte[] ValveOpenSlot2 = new byte[] { 0xB4, 0x02 };
        internal static readonly byte[] ValveCloseSlot2 = new byte[] { 0xB5, 0x02 };
        internal static readonly byte[] ValveOpenSlot3 = new byte[] { 0xB4, 0x03 };
        internal static readonly byte[] ValveCloseSlot3 = new byte[] { 0xB5, 0x03 };
        internal static readonly byte ValveOpenCode = 0xB4;
        internal static readonly byte ValveCloseCode = 0xB5;
        /// <summary>
        /// AirBoxProbe.ConfigureAutoMode sends this code as the first byte of its eight-byte
        /// payload, followed by mode, repetitions, halved pressure, and on and off times.
        /// </summary>
        internal static readonly byte SetAutoModeCommand = 0xB2;
        /// <summary>
        /// The code also acts as a filter: AirBoxProbe.LogStatus(byte, int) ignores every other id.
        /// </summary>
        internal static readonly byte SetPressureCommand = 0xB3;
        /// <summary>
        /// ValveStateCommand has the same value as ValveOpenCode.
        /// </summary>
        internal static readonly byte ValveStateCommand = 0xB4;
        internal static readonly byte ClearErrorCommand = 0xBB;
        internal static readonly int UnsetValue = 0xFFFF;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static CutometerAutoMode mAutoMode = CutometerAutoMode.M1_MiddleBottom;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static byte mRepetition = 1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int mPressure = 300;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int mOnTime = 1000;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static int mOffTime = 1000;
    }
}
