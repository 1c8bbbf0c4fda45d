/*
 * Holds only enums and one probe interface, with no logic. ISimpleProbe pairs selection, start,
 * stop and read calls returning probe state, error and measure value with settable properties.
 * Those properties record the last measurement, the last reedswitch state, a timestamp and a
 * minimum interval.
 */
namespace JALDATIX
{
    using System;

    public enum TriggerMode
    {
        /// <summary>
        /// Each value is set explicitly, so integer casts stay the same if the members are
        /// reordered.
        /// </summary>
        Reedswitch = 0,
        Application = 1,
        ReedswitchAndApplication = 2,
    }

    public enum CheckCalibrationStatus
    {
        CheckcalStarted = 0,
        CheckcalEnded = 1,
        Headchanged = 2,
    }

    public enum CutoDualErrorCode
    {
        NoMPA = 0,
        NoCutoDual = 1,
        NoCutoAtPos = 2,
        NoCutoSelected = 3,
    }

    public enum HeadType
    {
        /// <summary>
        /// As the zero value, undefined is what a default or uninitialised HeadType holds.
        /// </summary>
        undefined = 0,
        cylinder = 1,
        cone = 2,
    }

    public interface ISimpleProbe
    {
        Probe Probe { get; }

        void StartMeasurement();

        void StopMeasurement();

        ProbeState SelectProbe();

        ProbeError ReadError();

        ProbeState ReadState();

        ProbeMeasureValue ReadMeasureValue();

        ProbeState WriteCalibrationOffset();

        bool ContinousMeasurement { get; set; }

        bool MeasurementStarted { get; }

        bool LastMeasurementStarted { get; set; }

        bool LastReedswitchStateActive { get; set; }

        DateTime? TimeStampBeforeLastMeasurement { get; set; }

        TimeSpan MeasurementMinInterval { get; set; }

        bool WriteCalibrationDataPending { get; set; }

        TriggerMode UsedTriggerMode { get; }
    }

    public enum CutometerDiameterTyp
    {
        CT102 = 0,
        CT104 = 1,
        CT106 = 2,
        CT108 = 3,
    }

    public enum CutometerDualPos
    {
        Left = 0,
        Right = 1,
    }

    /// <summary>
    /// CutometerAutoMode defines the values of the mode to be selected:
    /// M1_MiddleBottom
    /// M2_UpDownBottom
    /// M3_MiddleDown
    /// M4_UpBottom
    /// </summary>
    public enum CutometerAutoMode : byte
    {
        /// <summary>
        /// Numbering starts at 1 on a byte base, so default(CutometerAutoMode), which is 0, matches
        /// no named mode.
        /// </summary>
        M1_MiddleBottom = 1,
        M2_UpDownBottom = 2,
        M3_MiddleDown = 3,
        M4_UpBottom = 4,
    }

} // ~ namespace
