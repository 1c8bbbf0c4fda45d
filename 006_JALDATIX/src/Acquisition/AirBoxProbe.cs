/*
 * Drives an air box probe over its port. It sends auto-mode settings and pressure commands,
 * forwards status bytes, and reads one measured channel value. Each operation builds a byte array
 * whose first byte is a code from AirBoxCmd and passes it to GetPort().DoCommand. Pressures are
 * clamped to 0..500 and halved so they fit one byte. Times are sent in tens of milliseconds as two
 * bytes.
 */
using System.Threading;

namespace Acquisition
{
    internal class AirBoxProbe : JALDATIX.ProbeEx
    {
        internal AirBoxProbe(JALDATIX.CKPort port, int typeId, string name, string serialNumber, string version, byte address) :
                  base(port, typeId, name, serialNumber, version, address)
        {
        }

        internal void ConfigureAutoMode(JALDATIX.CutometerAutoMode mode, byte rep, int pressure, int timeOn, int timeOff)
        {
            // The clamp keeps pressure / 2 within 0..250 so it fits one byte; for example 700 mbar
            // becomes 500 and is sent as 250.
            pressure = JALDATIX.Util.Clamp(0, 500, pressure);
            // Integer division sends times in units of 10 ms, so both 1000 ms and 1005 ms become
            // 100.
            byte[] byTimeOn = JALDATIX.Util.TwoBytesFromInt(timeOn / 10);
            byte[] byTimeOff = JALDATIX.Util.TwoBytesFromInt(timeOff / 10);

            byte[] ret = GetPort().DoCommand(9, new byte[] { JALDATIX.AirBoxCmd.SetAutoModeCommand, (byte)mode, rep, (byte)(pressure / 2), byTimeOn[0], byTimeOn[1], byTimeOff[0], byTimeOff[1] });

            // Waits 10 ms before returning, so a following command cannot reach the port sooner
            // than that.
            Thread.Sleep(10);
        }

        internal override void LogStatus(byte id)
        {
            base.LogStatus(id);
            byte[] ret = GetPort().DoCommand(2, new byte[] { id });
            JALDATIX.ProbeState pbstate = new JALDATIX.ProbeState(ret[1]);
        }

        internal override void LogStatus(byte[] values)
        {
            base.LogStatus(values);
            byte[] ret = GetPort().DoCommand(1 + values.Length, values);
        }

        internal override void LogStatus(byte id, int pressure)
        {
            // Only the set-pressure command is handled; any other id returns before the base class
            // or the port is called.
            if (!(JALDATIX.AirBoxCmd.SetPressureCommand == id)) return;
            base.LogStatus(id, pressure);
            pressure = JALDATIX.Util.Clamp(0, 500, pressure);
            // Halving drops odd values, so 301 mbar is sent as 150, the same as 300.
            pressure = pressure / 2;
            byte[] ret = GetPort().DoCommand(3, new byte[] { JALDATIX.AirBoxCmd.SetPressureCommand, (byte)pressure });
        }

        internal JALDATIX.ProbeMeasureValue ReadChannelValue(byte id)
        {
            // The probe is selected before any read. If its state reports an error, the error is
            // read, and the measurement still goes ahead with that state attached to the result.
            JALDATIX.ProbeState pbstate = SelectProbe();
            if (pbstate.isError)
            {
                JALDATIX.ProbeError pberr = ReadError();
            }

            if (JALDATIX.AirBoxCmd.ReadMeasureCommand == id)
            {
                byte[] ret = GetPort().DoCommand(3, new byte[] { id });
                // The single reply byte is doubled, mirroring the halving used when pressure is
                // sent; a reply of 150 gives 300.
                double _mv = ret[2] * 2;

                return new JALDATIX.ProbeMeasureValue(pbstate, new double[] { _mv });
            }
            else
            {

                // Any other id reads a two-byte value from reply bytes 2 and 3.
                byte[] ret = GetPort().DoCommand(4, new byte[] { id });
                double _mv = JALDATIX.Util.IntFromTwoByte(ret[2], ret[3]);

                return new JALDATIX.ProbeMeasureValue(pbstate, new double[] { _mv });
            }
        }
    }
}
