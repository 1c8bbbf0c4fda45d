using System;
using System.Diagnostics;
using App.Resources;

namespace JALDATIX;

/// <summary>
///     Diese die Sonde, der die Reibungskraft der Hautoberfläche misst.
///     Die Sonde besteht zunächst aus einem Lager.
///     Im Lager ist ein Sensor montiert, der einen Motor antreibt.
///     Zum Montieren und Herunternehmen der Sonde ist das Lager auf einer
///     Positionierschiene montiert, die z.B. mit einem Taster ein und aus gefahren
///     werden kann.
///     Das montierte Lager ist mit einem Gehäuse abgedeckt.
///     Die Sonde wird auf den Unterarm geklebt.
///     Zum Messen schiebt man das Gehäuse mit Lager auf den an der Haut montierten
///     Drehteller im Kleber, der die Umdrehung auf die Hautoberfläche überträgt.
///     Die Firmware des Probenkopfes realisiert die Kraftmessung als Strommessung auf Anfrage.
/// </summary>
public class Frictiometer : GenericSimpleProbe, ISimpleProbe
{
    /// <summary>
    /// Die gewünschte Motorgsschwindigkeit
    /// </summary>
    public int MotorSpeed { get; set; }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool writeCalibrationDataPending;

    public bool WriteCalibrationDataPending
    {
        get => writeCalibrationDataPending;
        set => writeCalibrationDataPending = value;
    }
    public ProbeState WriteCalibrationOffset() => ReadState();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool setSpeedPending;

    public bool SetSpeedPending
    {
        get => setSpeedPending;
        set => setSpeedPending = value;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool stopMotorPending;

    public bool StopMotorPending
    {
        get => stopMotorPending;
        set => stopMotorPending = value;
    }

    internal Frictiometer(CKPort port, int typeId, string name, string serialNumber,
        string version, byte address) : base(port, typeId, name, serialNumber,
        version, address)
    {
        ContinousMeasurement = true;
        UsedTriggerMode = TriggerMode.ReedswitchAndApplication;
        MeasurementMinInterval = TimeSpan.FromSeconds(1);
        // This speed is used until a caller sets another value. It is clamped to one byte when
        // sent.
        MotorSpeed = 60; //default value
    }


    /// <summary>
    /// Sends command byte 0xB1 with an expected length of 4. Byte 1 of the reply is the probe state
    /// and bytes 2 and 3 are the friction value.
    /// </summary>
    public ProbeMeasureValue ReadMeasureValue()
    {
        var getData = base.GetPort().DoCommand(0x4, new byte[] { 0xB1 });
        var state = new ProbeState(getData[1]);
        var data = Util.IntFromTwoByte(getData[2], getData[3]);
        // A negative reading is clamped to 0, so callers never see a value below zero.
        if (data < 0)
            data = 0;
        return new ProbeMeasureValue(state, data);
    }

    /// <summary>
    /// Sends the speed command.
    /// </summary>
    internal ProbeMeasureValue SetSpeed()
    {
        var speed = MotorSpeed;
        // The speed goes out as a single byte, so MotorSpeed is clamped to 0..255 first. For
        // example, 300 is sent as 255 and -5 as 0.
        if (speed > 255)
            speed = 255;
        if (speed < 0)
            speed = 0;
        var setSpeed = base.GetPort().DoCommand(0x2, new byte[] { 0xB2, (byte)speed });
        var state = new ProbeState(setSpeed[1]);
        return new ProbeMeasureValue(state);
    }


    internal ProbeMeasureValue StopMotor()
    {
        var stopMotor = base.GetPort().DoCommand(0x2, new byte[] { 0xB3 });
        var state = new ProbeState(stopMotor[1]);
        return new ProbeMeasureValue(state);
    }

    /// <summary>
    /// Codes 0x06, 0x0A and 0x0B have probe-specific texts. Every other code falls back to the base
    /// messages.
    /// </summary>
    protected override string ErrorMessage(int code)
    {
        if (code == 0x06)
            return ResourceStrings.Text135();
        if (code == 0x0A)
            return ResourceStrings.Text136();
        if (code == 0x0B)
            return ResourceStrings.Text137();
        return base.ErrorMessage(code);
    }
}
