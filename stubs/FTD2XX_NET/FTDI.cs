// Stand-in for FTDI's D2XX wrapper (FTD2XX_NET), which no registry serves and whose driver
// needs a USB converter. It holds only the members the device library calls. Instead of USB
// converters it serves simulated adapters (SimulatedAdapter.cs): one plain text file an
// adapter, named after its serial number, in the folder MPA_SIMULATOR_DIR names (the current
// folder when unset). With no such file it answers as a machine with no converter attached:
// no devices, and FT_DEVICE_NOT_FOUND on open.
using System.Linq;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_232R
        }

        public class FT_DATA_BITS
        {
            public const byte FT_BITS_8 = 8;
        }

        public class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0;
        }

        public class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public FT_DEVICE Type;
            public uint ID;
            public string SerialNumber;
        }

        private SimulatedAdapter adapter;

        public bool IsOpen => adapter != null;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)SimulatedAdapter.List().Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            var serials = SimulatedAdapter.List();
            for (int i = 0; i < devicelist.Length && i < serials.Length; i++)
            {
                devicelist[i] = new FT_DEVICE_INFO_NODE { Type = FT_DEVICE.FT_DEVICE_232R, ID = 0x434B5532, SerialNumber = serials[i] };
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            if (!SimulatedAdapter.List().Contains(serialnumber)) return FT_STATUS.FT_DEVICE_NOT_FOUND;
            adapter = new SimulatedAdapter(serialnumber);
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            adapter = null;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// A name that is no serial device of the machine, so opening it as a COM port fails.
        /// </summary>
        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = IsOpen ? "SIM-" + adapter.SerialNumber : string.Empty;
            return Status();
        }

        public FT_STATUS SetBaudRate(uint BaudRate) => Status();

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity) => Status();

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout) => Status();

        public FT_STATUS SetDTR(bool Enable) => Status();

        public FT_STATUS SetLatency(byte Latency) => Status();

        public FT_STATUS StopInTask() => Status();

        public FT_STATUS RestartInTask() => Status();

        /// <summary>
        /// Bit 0 of the mask (purge RX) drops the bytes still queued for reading.
        /// </summary>
        public FT_STATUS Purge(uint purgemask)
        {
            if (IsOpen && (purgemask & 1) != 0) adapter.Received.Clear();
            return Status();
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            RxQueue = IsOpen ? (uint)adapter.Received.Count : 0;
            return Status();
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            if (!IsOpen) return Status();
            adapter.Send(dataBuffer.Take(numBytesToWrite).ToArray());
            numBytesWritten = (uint)numBytesToWrite;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Takes at most numBytesToRead of the queued bytes; fewer are read when fewer are queued,
        /// as on a read timeout.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            while (IsOpen && numBytesRead < numBytesToRead && adapter.Received.Count > 0)
                dataBuffer[numBytesRead++] = adapter.Received.Dequeue();
            return Status();
        }

        private FT_STATUS Status()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }
    }
}
