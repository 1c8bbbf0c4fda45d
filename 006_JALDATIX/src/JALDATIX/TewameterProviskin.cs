/*
 * Drives a probe over the shared port using the same command set as InvitroTewameter. A reading
 * fetches a main value and then, after a short pause, four parameter values. The raw two-byte
 * integers are scaled by 1/100 and limited. Zero calibration runs in order:
 * DoZeroCalibrationOffset, then ReadZeroOffsets, then WriteCalibrationOffset. The static helpers
 * turn a one-second series into a rate.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using App.Resources;

namespace JALDATIX;

/// <summary>
///     Der Tewameter ist eine differentielle Hygroemtriesonde, die anhand des Wasserdampfflusses über die Hautoberfläche
///     auf den Wassergehalt des Gewebes schließt.
/// </summary>
public class TewameterProviskin : GenericSimpleProbe, ISimpleProbe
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
    internal TewameterProviskin(CKPort port, int typeId, string name, string serialNumber,
        string version, byte address) : base(port, typeId, name, serialNumber, version, address)
    {
        ContinousMeasurement = true;
        UsedTriggerMode = TriggerMode.ReedswitchAndApplication;

        MeasurementMinInterval = TimeSpan.FromSeconds(1);
    }

    public ProbeMeasureValue ReadMeasureValue()
    {
        var getData = GetPort().DoCommand(0x4, new byte[] { 0xB1 });
        var state = new ProbeState(getData[1]);
        // The state byte is at index 1 and the value is in bytes 2 and 3, in hundredths: a raw
        // 2500 becomes 25.0.
        var Wert = Util.IntFromTwoByte(getData[2], getData[3]) / 100.0;
        // Waits 2 ms before the next command.
        Task.Delay(2).Wait();
        // Because Wait() blocks the calling thread, the method stays fully synchronous during the
        // pause.
        var getParamData = GetPort().DoCommand(0x0A, new byte[] { 0xB2 });
        var paramState = new ProbeState(getParamData[1]);
        var abs_humidity = Util.IntFromTwoByte(getParamData[2], getParamData[3]) / 100.0;
        var ir_surface_temp = Util.IntFromTwoByte(getParamData[4], getParamData[5]) / 100.0;
        var temp = Util.IntFromTwoByte(getParamData[6], getParamData[7]) / 100.0;
        var press = Util.IntFromTwoByte(getParamData[8], getParamData[9]) / 100.0;

        // A main value above 650 becomes 0 instead of being capped. The parameters are capped at
        // 50, 50, 100 and 100, and none of them has a lower bound.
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

    /// <summary>
    /// Codes 0x0A through 0x10 each get their own text; every other code falls through to the base
    /// class.
    /// </summary>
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
        // A failed select returns its state without sending the calibration command.
        var state = SelectProbe();
        if (state.isError)
        {
            return state;
        }
        var data = new byte[] { 0xB3 };
        var done = GetPort().DoCommand(0x03, data);
        // The state is read at index 2 of this reply.
        return new ProbeState(done[2]);
    }

    public ProbeMeasureValue ReadZeroOffsets()
    {
        int readChannels = 4;
        int outputChannels = 2;
        int valuesInChannels = 2;
        // Four offsets are returned in every case, and they are all 0 if the select or the read
        // fails.
        double[] zeros = new double[outputChannels * valuesInChannels];
        var state = SelectProbe();
        if (state.isError)
        {
            return new ProbeMeasureValue(state, zeros);
        }
        var data = new byte[] { 0xB3, 0x01 };
        var getData = GetPort().DoCommand(0x03 + readChannels * valuesInChannels, data);
        state = new ProbeState(getData[2]);

        if(state.isError)
        {
            return new ProbeMeasureValue(state, zeros);
        }
        // Offsets are interleaved: bytes 3-4 and 7-8 fill zeros[0] and zeros[1], while bytes 5-6
        // and 9-10 fill zeros[2] and zeros[3]. Each value is scaled by 0.01.
        for(int chan = 0; chan < valuesInChannels; chan++)
        {
            zeros[chan] = Util.IntFromTwoByte(getData[3+chan*4], getData[4+chan*4]) * 0.01;
            zeros[chan + valuesInChannels] = Util.IntFromTwoByte(getData[5 + chan * 4], getData[6 + chan * 4]) * 0.01;
        }
        return new ProbeMeasureValue(state, zeros);
    }

    public  ProbeState WriteCalibrationOffset()
    {
        // Unlike the two calibration steps above, this sends without selecting first and takes the
        // state from index 1.
        byte[] data = [0xB3];
        var getData = GetPort().DoCommand(2, data);
        return new ProbeState(getData[1]);
    }


    /// <summary>
    ///     Berechnet die SSWL pro Zeit aufgrund der Differenzenmethode
    /// </summary>
    /// <param name="data">Werte, die im Abstand von 1 sec. aufgenommen wurden</param>
    /// <returns>SSWL/h</returns>
    private static double SswlPerTime(double[] data)
    {
        // With n values this adds n - 1 trapezoids: [1, 3] gives 2. A single value counts as
        // itself, and an empty array leaves 0.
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
    /// Divides the sum by 3600 and multiplies by the number of values. For example, [1, 3] gives 2
    /// / 3600 * 2 ≈ 0.00111.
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
