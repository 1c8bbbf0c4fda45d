/*
 * Drives a probe over the shared port. Each reading uses two commands: one fetches a main value
 * and the other fetches four parameter values. Every raw two-byte integer is divided by 100 and
 * limited before it is wrapped in a ProbeMeasureValue. Zero calibration is a separate sequence:
 * DoZeroCalibrationOffset selects the probe and starts the calibration, ReadZeroOffsets selects it
 * again and reads four offsets, and WriteCalibrationOffset sends its command without selecting
 * first. Two static helpers turn a series of readings into a rate.
 */
using System;
using System.Diagnostics;
using App.Resources;

namespace JALDATIX;

/// <summary>
///     Der Tewameter ist eine differentielle Hygroemtriesonde, die anhand des Wasserdampfflusses über die Hautoberfläche
///     auf den Wassergehalt des Gewebes schließt.
/// </summary>
public class InvitroTewameter : GenericSimpleProbe, ISimpleProbe
{
    /// <summary>
    /// Only stored here; nothing in this class reads or sets the flag.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool writeCalibrationDataPending;

    public bool WriteCalibrationDataPending
    {
        get => writeCalibrationDataPending;
        set => writeCalibrationDataPending = value;
    }

    /// <summary>
    /// Readings run continuously, are triggered by reed switch or application, and have a minimum
    /// interval of one second between them.
    /// </summary>
    internal InvitroTewameter(CKPort port, int typeId, string name, string serialNumber,
        string version, byte address) : base(port, typeId, name, serialNumber, version, address)
    {
        ContinousMeasurement = true;
        UsedTriggerMode = TriggerMode.ReedswitchAndApplication;

        MeasurementMinInterval = TimeSpan.FromSeconds(1);
    }

    public ProbeMeasureValue ReadMeasureValue()
    {
        // The reply is read up to index 3: the state byte is at index 1 and the value is in bytes
        // 2 and 3.
        var getData = GetPort().DoCommand(0x4, new byte[] { 0xB1 });
        var state = new ProbeState(getData[1]);
        // The value arrives in hundredths, so a raw 1234 becomes 12.34.
        var Wert = Util.IntFromTwoByte(getData[2], getData[3]) / 100.0;

        var getParamData = GetPort().DoCommand(0x0A, new byte[] { 0xB2 });
        var paramState = new ProbeState(getParamData[1]);
        var abs_humidity = Util.IntFromTwoByte(getParamData[2], getParamData[3]) / 100.0;
        var ir_surface_temp = Util.IntFromTwoByte(getParamData[4], getParamData[5]) / 100.0;
        var temp = Util.IntFromTwoByte(getParamData[6], getParamData[7]) / 100.0;
        var press = Util.IntFromTwoByte(getParamData[8], getParamData[9]) / 100.0;

        // A main value above 650 is replaced by 0 rather than capped. The four parameters below
        // are capped at their limit instead, and none of the values has a lower bound.
        if (Wert > 650)
            Wert = 0;

        if (abs_humidity > 50)
            abs_humidity = 50;

        if (temp > 50)
            temp = 50;

        if (ir_surface_temp > 100)
            ir_surface_temp = 100;

        if (press > 100)
            press = 100;

        return new ProbeMeasureValue(state, Wert, abs_humidity, ir_surface_temp, temp, press);
    }

    protected override string ErrorMessage(int code)
    {
        if (code == 0x0A)
            return ResourceStrings.Text138();
        if (code == 0x0B)
            return ResourceStrings.Text139();
        if (code == 0x0C)
            return ResourceStrings.Text140();
        if (code == 0x0D)
            return ResourceStrings.Text141();
        if (code == 0x0E)
            return ResourceStrings.Text142();
        if (code == 0x0F)
            return ResourceStrings.Text143();
        if (code == 0x10)
            return ResourceStrings.Text144();
        return base.ErrorMessage(code);
    }

    /// <summary>
    /// Probebeschreibung für die Ermittlung des Nullnullpunktes
    /// </summary>
    public ProbeState DoZeroCalibrationOffset()
    {
        // If selecting fails, its state is returned and no calibration command is sent.
        var state = SelectProbe();
        if (state.isError)
        {
            return state;
        }
        var data = new byte[] { 0xB3 };
        var done = GetPort().DoCommand(0x03, data);
        // This reply carries its state at index 2, whereas the read commands take it from index 1.
        return new ProbeState(done[2]);
    }

    public ProbeMeasureValue ReadZeroOffsets()
    {
        int readChannels = 4;
        int outputChannels = 2;
        int valuesInChannels = 2;
        // The result always holds four offsets; on any error all four stay 0.
        double[] zeros = new double[outputChannels * valuesInChannels];
        var state = SelectProbe();
        if (state.isError)
        {
            return new ProbeMeasureValue(state, zeros);
        }
        var data = new byte[] { 0xB3, 0x01 };
        // The reply length passed is 3 + 4 * 2 = 11, and the reply is decoded from byte 3 through
        // byte 10.
        var getData = GetPort().DoCommand(0x03 + readChannels * valuesInChannels, data);
        state = new ProbeState(getData[2]);

        if(state.isError)
        {
            return new ProbeMeasureValue(state, zeros);
        }
        // For chan 0, bytes 3-4 go to zeros[0] and bytes 5-6 to zeros[2]; for chan 1, bytes 7-8 go
        // to zeros[1] and bytes 9-10 to zeros[3]. Each value is scaled by 0.01.
        for(int chan = 0; chan < valuesInChannels; chan++)
        {
            zeros[chan] = Util.IntFromTwoByte(getData[3+chan*4], getData[4+chan*4]) * 0.01;
            zeros[chan + valuesInChannels] = Util.IntFromTwoByte(getData[5 + chan * 4], getData[6 + chan * 4]) * 0.01;
        }
        return new ProbeMeasureValue(state, zeros);
    }

    public  ProbeState WriteCalibrationOffset()
    {
        byte[] data = [0xB3];
        var getData = GetPort().DoCommand(2, data);
        return new ProbeState(getData[1]);
    }

    /// <summary>
    /// Sums the trapezoids between neighbouring values, so n values give n - 1 terms. For example,
    /// [2, 4, 6] gives 3 + 5 = 8. A single value is returned as it is, and an empty array gives 0.
    /// </summary>
    private static double SswlPerTime(double[] data)
    {
        var SSWLPerSec = 0d;
        if (data.Length == 1)
        {
            SSWLPerSec = data[0];
        }
        else
        {
            for (var i = 1; i < data.Length; i++)
                SSWLPerSec += (data[i - 1] + data[i]) / 2;
        }

        return SSWLPerSec;
    }

    /// <summary>
    /// Divides the sum by 3600 and multiplies by the number of values. For example, [2, 4, 6] gives
    /// 8 / 3600 * 3 ≈ 0.00667.
    /// </summary>
    public static double GetSSWLPerSec(double[] data)
    {
        var measureDurationInSec = 3600;
        //in einer Stunde sind 3600 sec.
        var dataLength = data.Length;
        var SSWL = -1D;
        SSWL = SswlPerTime(data);
        SSWL = SSWL / measureDurationInSec * dataLength;
        return SSWL;
    }
}
