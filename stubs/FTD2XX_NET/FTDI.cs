// Stand-in for FTDI's D2XX wrapper (FTD2XX_NET), which no registry serves and whose driver
// needs a USB converter. It holds only the members the device library calls. With no
// converter behind it, it answers as a machine with none attached: no devices, and
// FT_DEVICE_NOT_FOUND on open.
namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_OTHER_ERROR = 18
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_BM,
            FT_DEVICE_AM,
            FT_DEVICE_100AX,
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_2232,
            FT_DEVICE_232R
        }

        public class FT_DATA_BITS
        {
            public const byte FT_BITS_8 = 8;
            public const byte FT_BITS_7 = 7;
        }

        public class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0;
            public const byte FT_STOP_BITS_2 = 2;
        }

        public class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0;
            public const byte FT_PARITY_ODD = 1;
            public const byte FT_PARITY_EVEN = 2;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public FT_DEVICE Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        public bool IsOpen { get; private set; }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            return devicelist.Length == 0 ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close()
        {
            IsOpen = false;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetCOMPort(out string ComPortName)
        {
            ComPortName = string.Empty;
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS SetBaudRate(uint BaudRate) => Status();

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity) => Status();

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout) => Status();

        public FT_STATUS SetDTR(bool Enable) => Status();

        public FT_STATUS SetLatency(byte Latency) => Status();

        public FT_STATUS StopInTask() => Status();

        public FT_STATUS RestartInTask() => Status();

        public FT_STATUS Purge(uint purgemask) => Status();

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            RxQueue = 0;
            return Status();
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            return Status();
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            return Status();
        }

        private FT_STATUS Status()
        {
            return IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }
    }
}
