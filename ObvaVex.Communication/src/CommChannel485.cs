/*
 * Drives one RS-485 serial link to a device. ConnectEx builds and opens the port from
 * SerialConfig, Send and Receive move byte blocks, and Disconnect closes the port and writes any
 * traffic log. Send paces frames with a microsecond stopwatch that Receive restarts after every
 * block it reads, so each new frame waits at least the inter-frame delay after the last reply
 * byte. GetConfiguration needs an open port; it asks the device for its frame configuration and
 * stores the frame size as the buffer sizes that the next ConnectEx applies. Traffic logging is
 * switched on by a marker file and kept in memory from connect to disconnect.
 */
using ObvaVex.Services;
using ObvaVex.Components.Entities;
using ObvaVex.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Communications channel over an RS-485 serial port
    /// </summary>
    class CommChannel485 : DisposableEntity, ICommChannel
    {
        /// <summary>
        /// Serial port for communication
        /// </summary>
        private ISerialPort SerialPort { get; set; }

        /// <summary>
        /// Serial port configuration
        /// </summary>
        public SerialCfg SerialConfig { get; set; } = new SerialCfg();

        /// <summary>
        /// Cached result of the file check; null means the file has not been checked yet.
        /// </summary>
        private bool? allowLogSerial = null;
        public bool AllowLogSerial
        {
            get
            {
                // The file is probed only on first access, so creating or deleting it later has no
                // effect on this instance.
                if (!allowLogSerial.HasValue)
                {
                    allowLogSerial = File.Exists(Constants.AllowLogSerial);
                }
                return allowLogSerial.Value;
            }
        }

        /// <summary>
        /// Accurately calculates the delay between two frames.
        /// </summary>
        private MicroStopwatch Microtimer { get; } = new MicroStopwatch();

        /// <summary>
        ///  Connection status changed event.
        /// </summary>
        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

        /// <summary>
        /// Opens the port with the given timeouts in milliseconds. Returns Err.Ok, or a
        /// Ser485_Connect error chosen by exception type. ConnectionStatusChanged fires with
        /// Connected only on success.
        /// </summary>
        public Err ConnectEx(
            int readTimeout = RECV_TIMEOUT,
            int writeTimeout = SEND_TIMEOUT)
        {
            // A leftover port is first closed through Disconnect, which also raises Disconnected
            // and flushes any pending log.
            if (SerialPort != null)
            {
                Disconnect();
                CommTrace.Trace(this, "Caution: serial already open, this should never happen !!");
            }
            try
            {
                SerialCfg ser = this.SerialConfig;
                // The port comes from the ISerialService registered in the IoC container; BaudRate
                // and DataBits are cast to int for it.
                SerialPort = IoC.Instance.Resolve<ISerialService>().CreatePort(
                    ser.ComPort,
                    (int)ser.BaudRate,
                    ser.Parity,
                    (int)ser.DataBits,
                    ser.StopBits);

                // A size of zero, which holds until GetConfiguration sets one, leaves the port's
                // own buffer size unchanged.
                if (this.ReceiveBufferSize > 0)
                {
                    // when buffer size is odd SerialPort adjust it to an even value by adding 1,
                    // so to avoid a second call to the SetBufferSize, we adjust the value here
                    SerialPort.ReadBufferSize = ReceiveBufferSize % 2 == 0 ? ReceiveBufferSize : ReceiveBufferSize + 1;
                }

                if (SendBufferSize > 0)
                {
                    // Same even rounding as the read buffer: 255 becomes 256.
                    SerialPort.WriteBufferSize = SendBufferSize % 2 == 0 ? SendBufferSize : SendBufferSize + 1;
                }

                // Timeouts and the inter-frame delay are set before Open, so they already hold for
                // the first transfer.
                SerialPort.WriteTimeout = writeTimeout;
                SerialPort.ReadTimeout = readTimeout;
                CalculateInterFrameDelay(ser);
                SerialPort.Open();

                if (this.AllowLogSerial)
                {
                    // A fresh log buffer starts on each connect, headed by the port settings.
                    this.LogCOM = new StringBuilder();
                    this.LogCOM.AppendLine(Environment.NewLine);
                    this.LogCOM.AppendLine("CONNECT!");
                    this.LogCOM.AppendLine($"{DateTime.Now.Year}/{DateTime.Now.Month}/{DateTime.Now.Day} {DateTime.Now.Hour}:{DateTime.Now.Minute}:{DateTime.Now.Second}");
                    this.LogCOM.AppendLine(this.SerialConfig.ComPort);
                    this.LogCOM.AppendLine(this.SerialConfig.BaudRate.ToString());
                    this.LogCOM.AppendLine(this.SerialConfig.DataBits.ToString());
                    this.LogCOM.AppendLine(this.SerialConfig.Parity.ToString());
                    this.LogCOM.AppendLine(this.SerialConfig.StopBits.ToString());
                    this.LogCOM.AppendLine(Environment.NewLine);
                    // Called only to reset the timestamp baseline, so the first logged entry shows
                    // milliseconds since connect; the returned text is discarded.
                    this.GetTimeStamp();
                }
            }
            catch (IOException e)
            {
                return CommErr.SetErr(Err.Ser485_ConnectIO, string.Format("{0} ({1})", SerialConfig.ToString(), e.Message));
            }
            catch (ArgumentOutOfRangeException)
            {
                // ArgumentOutOfRangeException derives from ArgumentException, so this catch must
                // stay before the ArgumentException one to keep its own error code.
                return CommErr.SetErr(Err.Ser485_ConnectInvalidArgs, SerialConfig.ToString());
            }
            catch (UnauthorizedAccessException)
            {
                return CommErr.SetErr(Err.Ser485_ConnectAuthorization, SerialConfig.ComPort);
            }
            catch (ArgumentException)
            {
                return CommErr.SetErr(Err.Ser485_ConnectNotSupported, SerialConfig.ComPort);
            }
            catch (InvalidOperationException)
            {
                return CommErr.SetErr(Err.Ser485_ConnectInvalidOp, SerialConfig.ComPort);
            }

            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Connected);

            return Err.Ok;
        }

        /// <summary>
        /// Stores the new configuration even when no port is open, so the next ConnectEx uses it.
        /// Returns true only if an open port accepts the new settings, and false when there is no
        /// port or an exception was traced.
        /// </summary>
        public bool ChangeSetting(SerialCfg serialCfg)
        {
            SerialConfig = serialCfg;
            try
            {
                if (SerialPort != null)
                {
                    CalculateInterFrameDelay(serialCfg);
                    return SerialPort.ChangeSetting(
                        (int)SerialConfig.BaudRate,
                        SerialConfig.Parity,
                        (int)SerialConfig.DataBits,
                        SerialConfig.StopBits);
                }
            }
            catch (Exception e)
            {
                CommTrace.Trace(this, "ChangeSetting Exception : {0}", e.Message);
            }
            return false;
        }

        private long timeStamp = 0;
        /// <summary>
        /// Returns the milliseconds since the previous call, zero-padded to at least four digits,
        /// then moves the baseline to now. For example, 37 ms gives "(0037) ". Ticks are 100 ns,
        /// hence the division by 10000.
        /// </summary>
        private string GetTimeStamp()
        {
            string tovratiti = $"({((DateTime.Now.Ticks - timeStamp) / 10000).ToString("D4")}) ";
            timeStamp = DateTime.Now.Ticks;
            return tovratiti;
        }

        #region Debug

        StringBuilder LogCOM;

        #endregion

        /// <summary>
        /// Gap in microseconds that Send keeps after the last received block; it is recalculated
        /// from the baud rate on connect and in ChangeSetting.
        /// </summary>
        private long interFrameDelayInMicroSeconds = MIN_INTERFRAME_DELAY; // 2 miliseconds

        /// <summary>
        /// Computes three and a half character times in microseconds. A character counts 10 bits,
        /// 11 with two stop bits, plus one with parity. At 9600 baud, one stop bit and no parity:
        /// 10/9600*3.5*1000 = 3.646 ms, plus 0.5 gives 4.146, and times 1000 floored gives 4145. At
        /// 115200 baud the result is 803, so the 2000 minimum applies.
        /// </summary>
        private void CalculateInterFrameDelay(SerialCfg cfg)
        {
            // Calculate from baud rate
            double frameTimeInMiliseconds =
                Math.Floor(
                    (
                        1.0 / (int)cfg.BaudRate
                        * ((cfg.StopBits == StopBits.Two ? 11 : 10) + (cfg.Parity == Parity.None ? 0 : 1))
                       * 3.5 * 1000 + 0.5
                    ) * 1000
                );
            interFrameDelayInMicroSeconds = (long)Math.Max(MIN_INTERFRAME_DELAY, frameTimeInMiliseconds);
        }

        #region ICommChannel

        public CommConfiguration Config { get; set; }

        public int TransmissionSpeed => (int)SerialConfig.BaudRate;

        /// <summary>
        /// Both timeout getters report 0 when no port exists or the port throws; the exception is
        /// only traced.
        /// </summary>
        public int SendTimeout
        {
            get
            {
                try
                {
                    return SerialPort?.WriteTimeout ?? 0;
                }
                catch (Exception e)
                {
                    CommTrace.Trace(this, "SendTimeout.Get  Exception : {0}", e.Message);
                }
                return 0;
            }
        }

        public int ReceiveTimeout
        {
            get
            {
                try
                {
                    return SerialPort?.ReadTimeout ?? 0;
                }
                catch (Exception e)
                {
                    CommTrace.Trace(this, "ReceiveTimeout.Get Exception : {0}", e.Message);
                }
                return 0;
            }
        }

        public int SendBufferSize { get; set; }
        public int ReceiveBufferSize { get; set; }

        /// <summary>
        /// True only while a port object exists and reports itself open.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    return SerialPort != null && SerialPort.IsOpen;
                }
                catch (Exception e)
                {
                    CommTrace.Trace(this, "Connected.Get Exception : {0}", e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Bytes waiting in the port's input buffer, or 0 when not connected or on error.
        /// </summary>
        public int Available
        {
            get
            {
                try
                {
                    return Connected ? SerialPort.BytesToRead : 0;
                }
                catch (Exception e)
                {
                    CommTrace.Trace(this, "Available.Get Exception : {0}", e.Message);
                }
                return 0;
            }
        }

        public int SendRetries => SEND_RETRIES;
        /// <summary>
        /// Also the floor that SetReceiveTimeout enforces.
        /// </summary>
        public int MinReceiveTimeout => MIN_TIMEOUT;

        public int DevMaxFrameBufferSize { get; set; }
        public int ConnectionRetryCount { get; }

        public Err Connect()
        {
            return ConnectEx();
        }

        /// <summary>
        /// Always returns Err.Ok and always raises Disconnected, even when no port was open. Close
        /// errors are traced and the port is dropped anyway.
        /// </summary>
        public Err Disconnect()
        {
            if (SerialPort != null)
            {
                try
                {
                    if (SerialPort.IsOpen)
                    {
                        SerialPort.Close();
                    }
                }
                catch (Exception e)
                {
                    CommTrace.Trace(this, "Disconnect Exception : {0}", e.Message);
                }

                SerialPort = null;
            }

            // With the pacing stopwatch stopped, the first Send after a reconnect does not wait.
            Microtimer.Stop();

            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Disconnected);

            if (LogCOM != null)
            {
                if (!Directory.Exists(Constants.PathLogSerial))
                {
                    DirectoryUtils.CreateSafe(Constants.PathLogSerial);
                }
                // One log file per day, named from zero-padded year, month and day. Each
                // disconnect appends the buffered traffic and the current call stack.
                string path = Path.Combine(Constants.PathLogSerial, "RS485-" + $"{DateTime.Now:yyyyMMdd}") + ".log";
                LogCOM.Append(Environment.NewLine);
                StackTrace stackTrace = new StackTrace();
                LogCOM.Append($"{GetTimeStamp()}DISCONNECT {stackTrace.ToString()}{Environment.NewLine}");
                File.AppendAllText(path, LogCOM.ToString());
                LogCOM = null;
            }
            return Err.Ok;
        }

        /// <summary>
        /// Flushes the port's base stream; with no port, the resulting exception is caught and only
        /// traced.
        /// </summary>
        public void Reset()
        {
            try
            {
                SerialPort.BaseStream.Flush();
            }
            catch (Exception e)
            {
                CommTrace.Trace(this, "Reset Exception : {0}", e.Message);
            }
        }

        public Err Send(byte[] buffer, Func<int, int, Err> onProgress)
        {
            return Send(buffer, 0, buffer.Length, onProgress);
        }

        /// <summary>
        /// Writes count bytes from offset in one call. If the stopwatch is running, it first sleeps
        /// for whatever is left of the inter-frame delay. Example: with a delay of 4145 µs and 1000
        /// µs since the last received block, it sleeps 3145 µs. onProgress is called once with
        /// (count, count) after the write, and its result is returned.
        /// </summary>
        public Err Send(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            if (SerialPort == null)
            {
                return Err.Ser485_NotConnected;
            }
            try
            {
                long elapsed = Microtimer.ElapsedMicroseconds;
                if (Microtimer.IsRunning && elapsed < interFrameDelayInMicroSeconds)
                {
                    MicroSleep.Sleep(interFrameDelayInMicroSeconds - elapsed);
                }
                SerialPort.Write(buffer, offset, count);
                if (LogCOM != null)
                {
                    LogCOM.Append(Environment.NewLine);
                    // Sent bytes are logged as space-separated hex after a ">>" marker.
                    LogCOM.Append($"{GetTimeStamp()}>>{BitConverter.ToString(buffer, offset, count).Replace('-', ' ')}{Environment.NewLine}");
                }
            }
            catch (TimeoutException)
            {
                // The timeout error carries the configured write timeout.
                return CommErr.SetErr(Err.Ser485_SendTimeout, SerialPort.WriteTimeout);
            }
            catch (Exception e)
            {
                return CommErr.SetErr(Err.Ser485_Send, count, e.Message);
            }
            return onProgress == null ? Err.Ok : onProgress(count, count);
        }

        public Err Receive(byte[] buffer, int count, Func<int, int, Err> onProgress)
        {
            return Receive(buffer, 0, count, onProgress);
        }

        /// <summary>
        /// Loops because one Read may return fewer bytes than asked; offset grows and count shrinks
        /// until all bytes arrive. Each successful chunk restarts the pacing stopwatch, and any
        /// failure stops it so the next Send does not wait.
        /// </summary>
        public Err Receive(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            if (SerialPort == null)
            {
                return Err.Ser485_NotConnected;
            }
            int total = count;
            try
            {
                while (count > 0)
                {
                    int read = SerialPort.Read(buffer, offset, count);
                    // The chunk is logged before the zero-length check.
                    if (LogCOM != null)
                    {
                        LogCOM.Append($"{GetTimeStamp()}<<{BitConverter.ToString(buffer, offset, read).Replace('-', ' ')}{Environment.NewLine}");
                    }
                    if (read <= 0)
                    {
                        Microtimer.Stop();
                        // The error carries the number of bytes still missing.
                        return CommErr.SetErr(Err.Ser485_ReceivedNoBytes, count);
                    }
                    Microtimer.Restart();
                    count -= read;
                    offset += read;
                }
            }
            catch (TimeoutException)
            {
                Microtimer.Stop();
                // The timeout is reported in seconds: 500 ms becomes 0.5.
                return CommErr.SetErr(Err.Ser485_ReceiveTimeout, SerialPort.ReadTimeout / 1000.0);
            }
            catch (Exception e)
            {
                Microtimer.Stop();
                return CommErr.SetErr(Err.Ser485_Receive, count, e.Message);
            }
            // onProgress is called only once, with the full requested count, after every byte has
            // arrived.
            return onProgress == null ? Err.Ok : onProgress(total, total);
        }

        /// <summary>
        /// Sets the minimum receive timeout, sends the 4-byte request and reads the 12-byte reply
        /// into a CommConfiguration. It then reads that configuration's extra data block into its
        /// own TargetExtraData array. Only when every step returns zero are Config and both buffer
        /// sizes updated, and those sizes take effect on the next ConnectEx. The extraData out
        /// parameter is then set to that extra data (else an empty array).
        /// </summary>
        public Err GetConfiguration(out byte[] extraData)
        {
            extraData = new byte[] { };
            Err rc = Err.Ok;

            // The receive timeout is left at this value after the exchange, until something
            // changes it.
            SetReceiveTimeout(MinReceiveTimeout);

            // Send COMM_3
            byte[] buffer = new byte[] { 0xFF, 0xFF, 0, 0 };
            rc = Send(buffer, 0, buffer.Length, null);
            if (rc == 0)
            {
                // Receive COMM_5
                buffer = new byte[CommConfiguration.CommConfigurationSize];
                rc = Receive(buffer, 0, CommConfiguration.CommConfigurationSize, null);

                if (rc == 0)
                {
                    if (buffer.Length != CommConfiguration.CommConfigurationSize)
                    {
                        return CommErr.SetErr(Err.Ser485_Receive, buffer.Length, "");
                    }
                    // Keep target configuration
                    CommConfiguration cfg = new CommConfiguration(buffer);

                    rc = Receive(cfg.TargetExtraData, cfg.TargetExtraData.Length, null);
                    if (rc == 0)
                    {
                        // set configuration
                        Config = cfg;
                        ReceiveBufferSize = cfg.TargetFrameSize;
                        SendBufferSize = cfg.TargetFrameSize;
                        extraData = cfg.TargetExtraData;
                    }
                }
            }
            return rc;
        }

        /// <summary>
        /// Values below MIN_TIMEOUT are raised to 500 ms; nothing happens when no port exists.
        /// </summary>
        public void SetReceiveTimeout(int timeoutMs)
        {
            if (SerialPort != null)
            {
                try
                {
                    SerialPort.ReadTimeout = Math.Max(MIN_TIMEOUT, timeoutMs);

                    if (LogCOM != null)
                    {
                        LogCOM.Append($"{GetTimeStamp()} SetReceiveTimeout: {SerialPort.ReadTimeout}{Environment.NewLine}");
                    }
                }
                catch (Exception e)
                {
                    CommTrace.Trace(this, "SetReceiveTimeout Exception : {0}", e.Message);
                }
            }
        }

        #endregion

        #region Dispose pattern

        /// <summary>
        /// Closes and drops the port directly; unlike Disconnect, it raises no status event and
        /// writes no log.
        /// </summary>
        protected override void OnDispose()
        {
            if (SerialPort != null)
            {
                SerialPort.Close();
                SerialPort = null;
            }
            base.OnDispose();
        }

        #endregion

        #region Defaults

        // Mandatory
        private const long MIN_INTERFRAME_DELAY = 2000L;   // two miliseconds
        /// <summary>
        /// Lower bound in milliseconds for the read timeout, and the default for both timeouts in
        /// ConnectEx.
        /// </summary>
        private const int MIN_TIMEOUT = 500;         // 500ms
        private const int SEND_TIMEOUT = MIN_TIMEOUT;
        private const int RECV_TIMEOUT = MIN_TIMEOUT;
        private const int SEND_RETRIES = 0;

        #endregion

    }
}
