/*
 * Carries raw bytes over a TCP connection. TcpCfg holds the target host and port, defaulting to
 * localhost:4122. CommChannelTcp owns a TcpClient that Connect and Reset replace with a fresh one,
 * and it maps write and read exceptions onto Err codes. After GetConfiguration it sizes its
 * buffers from the peer's reply. When a marker file exists, it records traffic in memory and
 * appends it to a daily log on Disconnect. CommChannePassthrough wraps another channel, forwarding
 * every call and adding no header or footer of its own.
 */
using ObvaVex.Components;
using ObvaVex.Components.Entities;
using ObvaVex.Utils;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;

namespace ObvaVex.Communication
{
    public class TcpCfg
    {
        private const string DEFAULT_HOSTNAME = "localhost";
        private const int DEFAULT_HOSTPORT = 4122;

        public string HostName { get; set; }
        public int HostPort { get; set; }

        public TcpCfg()
        {
            HostName = DEFAULT_HOSTNAME;
            HostPort = DEFAULT_HOSTPORT;
        }
    }

    public class CommChannelTcp : DisposableEntity, ICommChannel
    {
        /// <summary>
        /// Only reported through TransmissionSpeed; nothing here limits the rate.
        /// </summary>
        const int SPEED_BPS = 5 /*MBps*/  * 1024 * 1024; // 5242880;
        const int MIN_TIMEOUT = 2500;
        const int SEND_TIMEOUT = 2500;
        const int RECV_TIMEOUT = 2500;
        const int CONNECT_TIMEOUT = 2500;
        /// <summary>
        /// Exposed as SendRetries; Send itself never retries.
        /// </summary>
        const int SEND_RETRIES = 0;

        /// <summary>
        /// Null until AllowLogSerial first runs, so the file check happens once per instance.
        /// </summary>
        bool? allowLogSerial;

        TcpClient Tcp { get; set; } = new TcpClient();

        /// <summary>
        /// Null when Tcp is null. Otherwise GetStream runs on each access and throws if the client
        /// is not connected, which Send and Receive turn into error codes.
        /// </summary>
        private Stream Stream => Tcp?.GetStream();

        public TcpCfg TcpConfig { get; set; } = new TcpCfg();

        public bool AllowLogSerial
        {
            get
            {
                // Logging is on when the file at Constants.AllowLogSerial exists at the first
                // check; later changes to that file are not seen.
                if (!allowLogSerial.HasValue) allowLogSerial = File.Exists(Constants.AllowLogSerial);
                return allowLogSerial.Value;
            }
        }

        private bool ConnectTimeouted(TcpClient tcp, string host, int port, int timeout)
        {
            // Wait returns after timeout ms even if the attempt is still pending, so success is
            // judged by Connected. A connect that fails sooner makes Wait throw an
            // AggregateException, which Connect handles.
            tcp.ConnectAsync(host, port).Wait(timeout);
            return ((tcp.Client != null) && tcp.Connected);
        }

        private int StreamRead(byte[] buffer, int offset, int count)
        {
            return Stream.Read(buffer, offset, count);
        }

        private void StreamWrite(byte[] buffer, int offset, int count)
        {
            Stream.Write(buffer, offset, count);
        }

        System.Text.StringBuilder LogCOM;
        private long timeStamp = 0;

        private string GetTimeStamp()
        {
            // Gives milliseconds since the previous call (ticks / 10000), zero-padded to four
            // digits, so 15 ms gives "(0015) ". Each call also restarts the interval.
            var res = "(" + ((DateTime.Now.Ticks - timeStamp) / 10000).ToString("D4") + ") ";
            timeStamp = DateTime.Now.Ticks;
            return res;
        }

        public CommConfiguration Config { get; set; }

        public int TransmissionSpeed => SPEED_BPS;

        public int SendTimeout => Tcp != null && Tcp.Client != null ? Tcp.SendTimeout : 0;

        public int ReceiveTimeout => Tcp != null && Tcp.Client != null ? Tcp.ReceiveTimeout : 0;

        public int SendBufferSize { get; set; }

        public int ReceiveBufferSize { get; set; }

        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

        public bool Connected => Tcp != null && Tcp.Client != null && Tcp.Connected;

        public int Available
        {
            get
            {
                if (Tcp == null) return 0;

                var res = 0;
                try
                {
                    // Exceptions, for example from a closed socket, are swallowed and read as 0
                    // bytes available.
                    res = Tcp.Available;
                }
                catch { }
                return res;
            }
        }

        public int SendRetries => SEND_RETRIES;

        public int MinReceiveTimeout => MIN_TIMEOUT;

        public int DevMaxFrameBufferSize { get; set; }

        /// <summary>
        /// Never assigned, so always 0 in this class.
        /// </summary>
        public int ConnectionRetryCount { get; }

        public Err Connect()
        {
            try
            {
                // A closed TcpClient cannot be reused, so every connect starts from a new client
                // with the default timeouts.
                Tcp?.Close();
                Tcp = new TcpClient();
                Tcp.ReceiveTimeout = RECV_TIMEOUT;
                Tcp.SendTimeout = SEND_TIMEOUT;

                var host = TcpConfig;

                var timeStart = DateTime.Now;

                if (!ConnectTimeouted(Tcp, host.HostName, host.HostPort, CONNECT_TIMEOUT))
                {
                    // A connect that simply runs out of time returns Tcp_Connect, not
                    // Tcp_ConnectTimeout.
                    return CommErr.SetErr(Err.Tcp_Connect, "-");
                }

                if (AllowLogSerial)
                {
                    // Each successful connect starts a new log buffer, so any text not yet flushed
                    // from an earlier connect is dropped.
                    LogCOM = new System.Text.StringBuilder();

                    LogCOM.AppendLine(Environment.NewLine);
                    LogCOM.AppendLine("CONNECT!");
                    LogCOM.AppendLine(DateTime.Now.Year.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Day.ToString() + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString());
                    LogCOM.AppendLine(TcpConfig.HostName.ToString());
                    LogCOM.AppendLine(TcpConfig.HostPort.ToString());
                    LogCOM.AppendLine(Environment.NewLine);
                    // Primes the timestamp so the first logged line shows the time since connect.
                    GetTimeStamp();
                }
            }
            catch (TimeoutException e)
            {
                return CommErr.SetErr(Err.Tcp_ConnectTimeout, CONNECT_TIMEOUT, e.Message);
            }
            catch (SocketException e)
            {
                return CommErr.SetErr(Err.Tcp_Connect, e.Message);
            }
            catch (AggregateException e) when (e.InnerException is SocketException)
            {
                return CommErr.SetErr(Err.Tcp_Connect, e.InnerException.Message);
            }

            // Raised only after a successful connect.
            if (ConnectionStatusChanged != null) ConnectionStatusChanged(this, ConnectionStatus.Connected);

            return Err.Ok;
        }

        public Err Disconnect()
        {
            try
            {
                // Stream access throws when not connected, so failures here are ignored.
                if (Stream != null) Stream.Close();
            }
            catch { }

            if (Tcp != null)
            {
                Tcp.Close();
                // With Tcp null, Send and Receive return Tcp_NotConnected until Connect runs
                // again.
                Tcp = null;
            }

            if (ConnectionStatusChanged != null) ConnectionStatusChanged(this, ConnectionStatus.Disconnected);

            if (LogCOM != null)
            {
                if (!Directory.Exists(Constants.PathLogSerial))
                {
                    DirectoryUtils.CreateSafe(Constants.PathLogSerial);
                }

                LogCOM.AppendLine(GetTimeStamp() + " DISCONNECT!");
                // The buffered log is appended to TCPIP-yyyyMMdd.log in Constants.PathLogSerial
                // and then discarded, so each logged connect and disconnect adds one block.
                File.AppendAllText(Path.Combine(Constants.PathLogSerial, "TCPIP-" + $"{DateTime.Now:yyyyMMdd}") + ".log", LogCOM.ToString());
                LogCOM = null;
            }

            return Err.Ok;
        }

        public void Reset()
        {
            try
            {
                int? receiveTimeout = null;
                try
                {
                    // Keeps the old receive timeout, which SetReceiveTimeout may have raised, for
                    // the new client; RECV_TIMEOUT is used when there was none.
                    receiveTimeout = Tcp?.ReceiveTimeout;
                    Tcp?.Close();
                }
                catch (Exception) { }

                Tcp = new TcpClient();
                Tcp.ReceiveTimeout = receiveTimeout ?? RECV_TIMEOUT;
                Tcp.SendTimeout = SEND_TIMEOUT;
                // The reconnect result is ignored and every exception is swallowed. Unlike
                // Connect, no status event is raised and no log is started.
                ConnectTimeouted(Tcp, TcpConfig.HostName, TcpConfig.HostPort, CONNECT_TIMEOUT);
            }
            catch (Exception) { }
        }

        public Err Send(byte[] buffer, Func<int, int, Err> onProgress)
        {
            return Send(buffer, 0, buffer.Length, onProgress);
        }

        /// <summary>
        /// The whole range goes out in one write. Progress is reported once, as (count, count),
        /// after the write succeeds, and the callback's Err becomes the result.
        /// </summary>
        public Err Send(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            if (Tcp == null) return Err.Tcp_NotConnected;

            try
            {
                StreamWrite(buffer, offset, count);

                if (LogCOM != null)
                {
                    LogCOM.Append(Environment.NewLine);
                    LogCOM.Append(GetTimeStamp() + ">>" + BitConverter.ToString(buffer.Slice(offset, count)).Replace('-', ' ') + Environment.NewLine);
                }
            }
            catch (TimeoutException)
            {
                return CommErr.SetErr(Err.Tcp_SendTimeout, Tcp.SendTimeout);
            }
            catch (IOException e) when ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                return CommErr.SetErr(Err.Tcp_SendTimeout, Tcp.SendTimeout);
            }
            catch (IOException)
            {
                // Se a conexão TCP for fechada forçadamente no MASTER, é dropada a primeira mensagem do SLAVE, então
                //  fica tentando receber mensagem de novo
                return Err.Tcp_DropByHost;
            }
            catch (Exception e)
            {
                return CommErr.SetErr(Err.Tcp_Send, count, e.Message);
            }

            return onProgress?.Invoke(count, count) ?? Err.Ok;
        }

        public Err Receive(byte[] buffer, int count, Func<int, int, Err> onProgress)
        {
            return Receive(buffer, 0, count, onProgress);
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked: for count 12, reads of 5 then 7
        /// finish with offset advanced by 12. A zero-byte read means the peer closed and yields
        /// Tcp_SentNoBytes with the bytes still missing. Progress fires once with the total at the
        /// end.
        /// </summary>
        public Err Receive(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            if (Tcp == null) return Err.Tcp_NotConnected;

            var total = count;

            try
            {
                while (count > 0)
                {
                    var bytes = StreamRead(buffer, offset, count);

                    // Logged before the zero check, so a closed connection leaves an empty receive
                    // line in the log.
                    if (LogCOM != null) LogCOM.Append(GetTimeStamp() + "<<" + BitConverter.ToString(buffer, offset, bytes).Replace('-', ' ') + Environment.NewLine);

                    if (bytes <= 0) return CommErr.SetErr(Err.Tcp_SentNoBytes, count);

                    count -= bytes;
                    offset += bytes;
                }
            }
            catch (TimeoutException)
            {
                return CommErr.SetErr(Err.Tcp_ReceiveTimeout, Tcp.ReceiveTimeout);
            }
            catch (IOException e) when ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                return CommErr.SetErr(Err.Tcp_ReceiveTimeout, Tcp.ReceiveTimeout);
            }
            catch (Exception e)
            {
                return CommErr.SetErr(Err.Tcp_Receive, count, e.Message);
            }

            return onProgress?.Invoke(total, total) ?? Err.Ok;
        }

        /// <summary>
        /// Try to get the Server Config.
        /// </summary>
        public Err GetConfiguration(out byte[] extraData)
        {
            extraData = new byte[0];
            Err err = Err.Ok;

            // The configuration exchange uses the minimum receive timeout, 2500 ms, and leaves it
            // in place afterwards.
            SetReceiveTimeout(MinReceiveTimeout);

            // The request is these four fixed bytes. The reply is a fixed 12-byte block parsed by
            // CommConfiguration, followed by as many extra bytes as that block declares.
            byte[] getConfig = new byte[] { 255, 255, 0, 0 };
            err = Send(getConfig, 0, getConfig.Length, null);
            if (err == Err.Ok)
            {
                var configSize = CommConfiguration.CommConfigurationSize;
                byte[] buffer = new byte[configSize];
                err = Receive(buffer, 0, configSize, null);
                if (err == Err.Ok)
                {
                    if (buffer.Length != configSize) return CommErr.SetErr(Err.Tcp_Receive, buffer.Length, "");

                    var cfg = new CommConfiguration(buffer);
                    // TargetExtraData was allocated at the declared length, so this reads exactly
                    // the extra bytes; with length 0, Receive returns Ok at once without reading.
                    err = Receive(cfg.TargetExtraData, cfg.TargetExtraData.Length, null);
                    if (err != Err.Ok) return err;
                    extraData = cfg.TargetExtraData;

                    // Config and both buffer sizes are set only after the whole exchange succeeds;
                    // the buffers take the peer's frame size.
                    Config = cfg;

                    ReceiveBufferSize = cfg.TargetFrameSize;
                    SendBufferSize = cfg.TargetFrameSize;
                }
            }
            return err;
        }

        public void SetReceiveTimeout(int timeoutMs)
        {
            if (Tcp != null)
            {
                // Clamped to at least MIN_TIMEOUT, so 1000 becomes 2500 and 4000 stays 4000. Does
                // nothing when there is no client.
                Tcp.ReceiveTimeout = Math.Max(MIN_TIMEOUT, timeoutMs);
                if (LogCOM != null)
                {
                    LogCOM.Append(GetTimeStamp() + "SetReceiveTimeout: " + Tcp.ReceiveTimeout.ToString() + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Closes the client without flushing the traffic log, which only Disconnect writes.
        /// </summary>
        protected override void OnDispose()
        {
            if (Tcp != null)
            {
                Tcp.Close();
                Tcp = null;
            }

            base.OnDispose();
        }
    }

    /// <summary>
    /// Adds no framing: HeaderSize and FooterSize are 0 and GetReceivedMessageSize returns 0, so a
    /// caller sees the inner channel's bytes unchanged.
    /// </summary>
    class CommChannePassthrough : DisposableEntity, ICommChannel2ndLevel
    {
        ICommChannel channel;

        public CommChannePassthrough(ICommChannel innerChannel)
        {
            channel = innerChannel;
        }

        public CommConfiguration Config
        {
            get => channel.Config;
            set => channel.Config = value;
        }

        public int TransmissionSpeed => channel.TransmissionSpeed;

        public int SendTimeout => channel.SendTimeout;

        public int ReceiveTimeout => channel.ReceiveTimeout;

        public int SendBufferSize
        {
             get => channel.SendBufferSize;
             set => channel.SendBufferSize = value;
        }

        public int ReceiveBufferSize
        {
             get => channel.ReceiveBufferSize;
             set => channel.ReceiveBufferSize = value;
        }

        public bool Connected => channel.Connected;

        public int Available => channel.Available;

        public int SendRetries => channel.SendRetries;

        public int MinReceiveTimeout => channel.MinReceiveTimeout;

        /// <summary>
        /// Has its own storage and is not forwarded to the inner channel.
        /// </summary>
        public int DevMaxFrameBufferSize { get; set; }

        public int ConnectionRetryCount => channel.ConnectionRetryCount;

        /// <summary>
        /// Raised with this wrapper as sender, and only when the inner Connect or Disconnect
        /// returns Ok; the inner channel's own event is separate.
        /// </summary>
        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

        public Err Connect()
        {
            var err = channel.Connect();

            if ((err == Err.Ok) && (ConnectionStatusChanged != null)) ConnectionStatusChanged(this, ConnectionStatus.Connected);

            return err;
        }

        public Err Disconnect()
        {
            var err = channel.Disconnect();

            if ((err == Err.Ok) && (ConnectionStatusChanged != null)) ConnectionStatusChanged(this, ConnectionStatus.Disconnected);

            return err;
        }

        public void Reset()
        {
            channel.Reset();
        }

        public Err Send(byte[] buffer, Func<int, int, Err> onProgress)
        {
            return channel.Send(buffer, onProgress);
        }

        public Err Send(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            return channel.Send(buffer, offset, count, onProgress);
        }

        public Err Receive(byte[] buffer, int count, Func<int, int, Err> onProgress)
        {
            return channel.Receive(buffer, count, onProgress);
        }

        public Err Receive(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            return channel.Receive(buffer, offset, count, onProgress);
        }

        public Err GetConfiguration(out byte[] extraData)
        {
            return channel.GetConfiguration(out extraData);
        }

        public void SetReceiveTimeout(int timeoutMs)
        {
            channel.SetReceiveTimeout(timeoutMs);
        }

        #region ICommChannel2ndLevel
        public ICommChannel BaseChannel => channel;

        public int HeaderSize => 0;

        public int FooterSize => 0;

        public int GetReceivedMessageSize()
        {
            return 0;
        }

        public void SetExecutionDelay(int exeDelay)
        {
            // The execution delay becomes the inner channel's receive timeout, so for a
            // CommChannelTcp it is clamped to at least 2500 ms.
            channel.SetReceiveTimeout(exeDelay);
        }

        public void OverrideAddress(int overrideAddress)
        {
            throw new NotImplementedException();
        }
        #endregion

        protected override void OnDispose()
        {
            if (channel != null)
            {
                // The wrapper owns the inner channel and disposes it along with itself.
                channel.Dispose();
            }

            base.OnDispose();
        }
    }
}
