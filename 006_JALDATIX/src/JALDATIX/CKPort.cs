using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;

using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// Definition of a Serial port class
    /// </summary>
    public class CKPort
    {

        #region Attributes

        SerialPort _port;
        FTD2XX_NET.FTDI _portFTDI;
        FTD2XX_NET.FTDI.FT_STATUS _ftStatus = FTD2XX_NET.FTDI.FT_STATUS.FT_OK;
        /// <summary>
        /// Command timeout in seconds.
        /// </summary>
        private const int TIMEOUT_S = 2;


        bool? isFTDI;

        /// <summary>
        /// Gets a value indicating whether this instance is last command timed out.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is last command timed out; otherwise, <c>false</c>.
        /// </value>
        public bool isLastCommandTimedOut { get { return _isLastCommandTimedOut; } private set { _isLastCommandTimedOut = value; } }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isLastCommandTimedOut;


        /// <summary>
        /// Gets a value indicating whether this instance is opened.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is opened; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpened {
            // Throws if the one-argument constructor was used on an object whose UseFtdi was never
            // set; that path always takes _port.
            get { return UseFtdi ? _portFTDI.IsOpen : _port.IsOpen; } 
        }

        internal bool UseFtdi
        {
            get { return _useFTDI; }
            private set { _useFTDI = value; }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _useFTDI;

        internal string PortName
        {
            get { return _portName; }
            private set { _portName = value; }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _portName;

        /// <summary>
        /// Initializes a new instance of the <see cref="CKPort" /> class.
        /// </summary>
        /// <param name="ComPort">The link to the serial port.</param>
        public CKPort(string ComPort)
        {
            _port = new SerialPort(ComPort);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CKPort" /> class.
        /// </summary>
        /// <param name="ComPort">The link to the serial port.</param>
        public CKPort(string ComPort, bool useFTDI = false)
        {
            // In D2XX mode, the string is used as the converter's serial number for
            // OpenBySerialNumber, not as a COM port name.
            UseFtdi = useFTDI;
            if (useFTDI)
            {
                _portFTDI = new FTD2XX_NET.FTDI();
                PortName = ComPort;
            }
            else
            {
                _port = new SerialPort(ComPort);
            }
        }

        /// <summary>
        /// Opens the serial port if total number of port > 0
        /// Switches the port in SPI mode by using the procedures given in user-manual.
        /// Set Port characteristics like BaudRate, port number and timeout etc.
        /// </summary>
        /// <remarks>The user-manual contains detailed about the port <![CDATA[communication]]>.</remarks>
        public void Open()
        {

            if (UseFtdi)
            {

                try
                {
                    _ftStatus = _portFTDI.OpenBySerialNumber(PortName);
                    // Only "not opened" and "not found" are turned into exceptions here; any other
                    // failed open status falls through to the configuration calls.
                    if (_ftStatus == FTD2XX_NET.FTDI.FT_STATUS.FT_DEVICE_NOT_OPENED)
                    {
                        throw new Exception(ResourceStrings.Text020());
                    }
                    if (_ftStatus == FTD2XX_NET.FTDI.FT_STATUS.FT_DEVICE_NOT_FOUND)
                    {
                        throw new Exception(ResourceStrings.Text021());
                    }
                    _ftStatus = _portFTDI.SetBaudRate(9600);
                    if (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                        System.Console.WriteLine(ResourceStrings.Text022() + _ftStatus.ToString() + ResourceStrings.Text004());
                        throw new Exception(ResourceStrings.Text022() + _ftStatus.ToString() + ResourceStrings.Text004());
                    }
                    _ftStatus = _portFTDI.SetDataCharacteristics(FTD2XX_NET.FTDI.FT_DATA_BITS.FT_BITS_8, FTD2XX_NET.FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTD2XX_NET.FTDI.FT_PARITY.FT_PARITY_NONE);
                    if (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                        System.Console.WriteLine(ResourceStrings.Text023() + _ftStatus.ToString() + ResourceStrings.Text004());
                        throw new Exception(ResourceStrings.Text023() + _ftStatus.ToString()+ResourceStrings.Text004());
                    }
                    // Sets a 1000 ms read timeout and a write timeout of 0; DoCommandWithTimeOut
                    // sets its own read timeout for each command.
                    _ftStatus = _portFTDI.SetTimeouts(1000, 0);
                    if (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                        System.Console.WriteLine(ResourceStrings.Text024()+ _ftStatus.ToString() + ResourceStrings.Text004());
                        throw new Exception(ResourceStrings.Text024() + _ftStatus.ToString() + ResourceStrings.Text004());
                    }
                    _ftStatus = _portFTDI.SetDTR(true);
                    Thread.Sleep(500);
                    if (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                        System.Console.WriteLine(ResourceStrings.Text025() + _ftStatus.ToString() + ResourceStrings.Text004());
                        throw new Exception(ResourceStrings.Text025() + _ftStatus.ToString()+ ResourceStrings.Text004());
                    }

                }
                catch (UnauthorizedAccessException)
                {
                    throw; //threw exception for already opened port
                }
                catch (System.IO.IOException)
                {
                    throw; //throw exception if port not found          
                }

            }
            else
            {
                //Attempt to open a standard serial port
                try
                {
                    _port.Open();
                    // Detect whether this port is an FTDI based serial port or not
                    var response = GetFirstResponse();
                    // The adapter's first reply decides isFTDI. If it contains neither marker,
                    // isFTDI stays null, no mode command is sent, and Close later sends nothing
                    // either.
                    if (response.Contains(ResourceStrings.Text026())) isFTDI = false;
                    else if (response.Contains(ResourceStrings.Text027())) isFTDI = true;
                    if (isFTDI.HasValue && isFTDI.Value)
                    {
                        SendSpiEnable(ResourceStrings.Text028(), true);
                    }
                    else if (isFTDI.HasValue && isFTDI == false)
                    {
                        SendSpiEnable(ResourceStrings.Text028(), true);
                    }

                }
                catch (UnauthorizedAccessException)
                {
                    throw; //threw exception for already opened port
                }
                catch (System.IO.IOException)
                {
                    throw; //throw exception if port not found          
                }

                // Also runs when detection failed, as long as no exception was thrown.
                _port.DtrEnable = true; // This line is necessary or MPA will disconnect after 3s
                Thread.Sleep(500);
            }

        }

        /// <summary>
        /// Closes the serial port if total number of port > 0.
        /// </summary>
        public void Close()
        {
            if (UseFtdi)
            {
                try
                {
                    _portFTDI.SetDTR(false);
                    _portFTDI.Close();

                }
                catch (Exception ex)
                {

                    throw new Exception(ex.Message);
                }

            }
            else
            {
                // The adapter keeps its SPI state across sessions, so leaving mode is sent before
                // the port closes. Both branches always use a break signal.
                try
                {
                    // Disabling SPI since MPA retain SPI state
                    if (isFTDI.HasValue && isFTDI.Value)
                    {
                        SendSpiEnable(ResourceStrings.Text029(), true);
                    }
                    else if (isFTDI.HasValue && isFTDI == false)
                    {
                        SendSpiEnable(ResourceStrings.Text030(), false);
                    }
                    _port.DtrEnable = false;
                    _port.Close();
                }
                catch (Exception ex)
                {
                    _port.Close();
                    throw new Exception(ex.Message);
                }
            }
        }



        /// <summary>
        /// Does the command with time out.
        /// </summary>
        /// <param name="ExpectedReadBytesCount">The expected read bytes count.</param>
        /// <param name="timeOut_ms">The time out_ms.</param>
        /// <param name="cmdBuffer">The command buffer.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">
        /// </exception>
        public byte[] DoCommandWithTimeOut(int ExpectedReadBytesCount, int timeOut_ms, params byte[] cmdBuffer)
        {
            // Stale bytes are discarded first so that the response read next belongs to this
            // command. The 2 ms pause follows the purge.
            ClearBuffers();
            isLastCommandTimedOut = false;
            Thread.Sleep(2);

            if (UseFtdi)
            {
                byte[] ResponseBytes;
                uint ftWrittenBytes = 0;
                uint ftReadBytes = 0;

                _portFTDI.SetTimeouts((uint)timeOut_ms, 0);
                // Write the data
                _ftStatus = _portFTDI.Write(cmdBuffer, cmdBuffer.Length, ref ftWrittenBytes);
                if (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    System.Console.WriteLine(ResourceStrings.Text031() + _ftStatus.ToString() + ResourceStrings.Text004());
                    throw new Exception(ResourceStrings.Text031() + _ftStatus.ToString() + ResourceStrings.Text004());
                }



                ResponseBytes = new byte[ExpectedReadBytesCount];
                _ftStatus = _portFTDI.Read(ResponseBytes, (uint)ExpectedReadBytesCount, ref ftReadBytes);
                // A short read is fatal except for command byte 160, whose reply may legitimately
                // be missing. In that case the buffer is returned padded with zeros and
                // isLastCommandTimedOut set.
                if (ftReadBytes < ExpectedReadBytesCount)
                {
                    isLastCommandTimedOut = true;
                    if (cmdBuffer[0] != 160) throw new Exception(ResourceStrings.Text032());
                }

                return ResponseBytes;

            }
            else
            {
                //Set time out
                _port.ReadTimeout = timeOut_ms;
                _port.Write(cmdBuffer, 0, cmdBuffer.Length);
                int index = 0;

                byte[] ResponseBytes = new byte[ExpectedReadBytesCount];

                do
                {
                    try
                    {
                        ResponseBytes[index] = (byte)_port.ReadByte();
                    }
                    catch (TimeoutException timeOutEx)
                    {
                        isLastCommandTimedOut = true;
                        ClearBuffers();
                        //If response received for fwd Command, the response might be 'zero' if no buffer space is available. It will be cleared out automatically on next successful command.
                        if (cmdBuffer[0] != 160) throw new Exception(string.Format(ResourceStrings.Text033(), cmdBuffer[0]), timeOutEx);
                        break;
                    }
                }
                while (++index < ExpectedReadBytesCount);

                return ResponseBytes;
            }
        }

        /// <summary>
        /// Does the command with 2000ms timeout.
        /// </summary>
        /// <param name="ExpectedReadBytesCount">The expected read bytes count.</param>
        /// <param name="cmdBuffer">The command buffer.</param>
        /// <returns></returns>
        public byte[] DoCommand(int ExpectedReadBytesCount, params byte[] cmdBuffer)
        {
            // TIMEOUT_S is in seconds; 2 × 1000 gives 2000 ms.
            return DoCommandWithTimeOut(ExpectedReadBytesCount, TIMEOUT_S * 1000, cmdBuffer);
        }

        /// <summary>
        /// Clears the input and output buffers of the port link.
        /// </summary>
        public void ClearBuffers()
        {
            if (UseFtdi)
            {
                // Each of these loops retries until the driver reports OK, for at most the command
                // timeout together; a converter still failing then (closed or unplugged) is left
                // for the command's write to report.
                var retryUntil = DateTime.UtcNow.AddSeconds(TIMEOUT_S);
                do
                {   // Stop the receive task
                    _ftStatus = _portFTDI.StopInTask();
                }
                while (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK && DateTime.UtcNow < retryUntil);

                // A mask of 3 purges both the receive and transmit buffers.
                _ftStatus = _portFTDI.Purge(3);
                // Restart the receive task
                do
                {
                    _ftStatus = _portFTDI.RestartInTask();
                }
                while (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK && DateTime.UtcNow < retryUntil);

                // Every clear also resets the latency timer to 2 ms.
                _portFTDI.SetLatency(2);
            }
            else
            {
                _port.DiscardInBuffer();
                _port.DiscardOutBuffer();
                _port.BaseStream.Flush();
            }
        }

        /// <summary>
        /// Reads the existing.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public byte[] ReadExisting()
        {


            if (UseFtdi)
            {
                uint rxBytesAvailable = 0;

                _ftStatus = _portFTDI.GetRxBytesAvailable(ref rxBytesAvailable);


                if (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    System.Console.WriteLine(ResourceStrings.Text034() + _ftStatus.ToString()+ResourceStrings.Text004());
                    throw new Exception(ResourceStrings.Text034() + _ftStatus.ToString()+ResourceStrings.Text004());
                }

                // Only the count taken before this pause is read; bytes arriving during it remain
                // for later.
                Thread.Sleep(10);
                byte[] bytes = new byte[rxBytesAvailable];
                uint bytesRead = 0;
                _ftStatus = _portFTDI.Read(bytes, rxBytesAvailable, ref bytesRead);
                if (_ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    System.Console.WriteLine(ResourceStrings.Text035()+ _ftStatus.ToString() + ResourceStrings.Text004());
                    throw new Exception(ResourceStrings.Text035() + _ftStatus.ToString() + ResourceStrings.Text004());
                }
                return bytes;

            }
            else
            {
                var existing = new byte[_port.BytesToRead];
                _port.Read(existing, 0, existing.Length);
                return existing;
            }

        }

        /// <summary>
        /// Only works in serial-port mode and silently does nothing when the port is closed. The
        /// optional break pulse lasts about 5 ms. DTR is dropped before the prefix is written.
        /// </summary>
        private void SendSpiEnable(string prefix = "ENTER_MPA_MODE", bool sendBreak = true)
        {
            if (_port == null || !_port.IsOpen) return;
            try
            {
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                if (sendBreak)
                {
                    _port.BreakState = true;
                    Thread.Sleep(5);
                    _port.BreakState = false;
                }
                else _port.BreakState = false;
                if (_port.DtrEnable) _port.DtrEnable = false;
                var data = encoding.GetBytes(prefix);
                _port.BaseStream.Write(data, 0, data.Count());

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(ResourceStrings.Text036() + ex.Message, _port.PortName));
            }

        }

        /// <summary>
        /// Sends the probe string after a break and waits for DTR only on the first raise. If the
        /// adapter echoes the probe, it is reset, put back into mode and given 3 s to settle. The
        /// loop condition is never true, so the body runs at most once.
        /// </summary>
        private string GetFirstResponse()
        {
            int count = 0;
            if (_port == null || !_port.IsOpen) return null;


            try
            {
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                var firstResponse = "";
                do
                {
                    _port.BreakState = true;
                    Thread.Sleep(5);
                    _port.BreakState = false;
                    ClearBuffers();
                    var command = encoding.GetBytes(ResourceStrings.Text037());
                    _port.BaseStream.Write(command, 0, command.Count());
                    if (!_port.DtrEnable)
                    {
                        _port.DtrEnable = true;
                        Thread.Sleep(500);
                    }
                    // Reads only what arrived by now. Without the 500 ms DTR wait, which happens
                    // only the first time, this is often empty.
                    var data = new byte[_port.BytesToRead];
                    _port.Read(data, 0, data.Length);
                    firstResponse = Encoding.ASCII.GetString(data);
                    if (firstResponse.Contains(ResourceStrings.Text037()))
                    {
                        SendSpiEnable(ResourceStrings.Text030(), false); // Reset SPI
                        Thread.Sleep(50);
                        SendSpiEnable(ResourceStrings.Text029());
                        Thread.Sleep(3000);
                        count++;
                    }
                    else
                        break;
                    if (count > 0) break;
                } while (count < 0);

                return firstResponse;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(ResourceStrings.Text038() + ex.Message, _port.PortName));
            }


        }
        #endregion
    }
}
