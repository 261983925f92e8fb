/*
 * Adapts caller-supplied I/O callbacks into an ICommChannel. InitDelegates must be called with a
 * Delegates instance before Connect, and every later operation goes through those callbacks.
 * Connect runs Init, then Open, and raises Connected only when both succeed. Send and Receive
 * check IsConnected before each transfer and hand a sliced or newly allocated buffer to Write or
 * Read. GetConfiguration performs the same probe handshake as the Bluetooth channel to learn the
 * target frame size.
 */
using System;
using System.Net.Sockets;
using ObvaVex.Components.Entities;
using ObvaVex.Utils;

namespace ObvaVex.Communication
{
    public class CommChannelGenericIO : DisposableEntity, ICommChannel
    {
        public CommConfiguration Config { get; set; }
        private Delegates CustomDelegates { get; set; }
        
        public int TransmissionSpeed
        {
            get
            {
                return TRANSMISSION_SPEED;
            }
        }

        public int SendTimeout { get; private set; }

        public int ReceiveTimeout { get; private set; }

        public int SendBufferSize { get; set; }

        public int ReceiveBufferSize { get; set; }

        public bool Connected
        {
            get
            {
                if (CustomDelegates == null)
                    return false;
                return CustomDelegates.IsConnected();
            }
        }

        public int Available
        {
            get
            {
                // With no delegates installed this returns 0, whereas a Delegates left at its
                // defaults returns -1.
                if (CustomDelegates == null)
                    return 0;
                return CustomDelegates.GetAvailableBytesToRead();
            }
        }

        public int SendRetries
        {
            get
            {
                return SEND_RETRIES;
            }
        }

        public int MinReceiveTimeout
        {
            get
            {
                return 3000;
            }
        }

        /// <summary>
        /// Get-only with no initializer, so this is 0.
        /// </summary>
        public int ConnectionRetryCount { get; }

        public int DevMaxFrameBufferSize { get; set; }


        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

        public void InitDelegates(Delegates delegates)
        {
            CustomDelegates = delegates;
        }

        /// <summary>
        /// The timeouts are stored before the delegate checks, so they take effect even when
        /// Connect fails. Init and Open run in that order, and a failure of either returns its own
        /// error without calling Close.
        /// </summary>
        public Err Connect(int readTimeout = READ_TIMEOUT, int writeTimeout = WRITE_TIMEOUT)
        {
            ReceiveTimeout = readTimeout;
            SendTimeout = writeTimeout;

            if (CustomDelegates == null)
                return Err.GeneriCIO_NoDelegates;

            if (!CustomDelegates.Init())
                return Err.GeneriCIO_InitFail;

            if (!CustomDelegates.Open())
                return Err.GeneriCIO_OpenFail;

            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Connected);

            return Err.Ok;
        }

        public Err Connect()
        {
            return Connect(READ_TIMEOUT, WRITE_TIMEOUT);
        }


        /// <summary>
        /// Calls Close and raises Disconnected whether or not a connection was open.
        /// </summary>
        public Err Disconnect()
        {
            if (CustomDelegates == null)
                return Err.GeneriCIO_NoDelegates;

            CustomDelegates.Close();
            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Disconnected);

            return Err.Ok;
        }

        public void Reset()
        {
            if (CustomDelegates != null)
                CustomDelegates.Reset();
        }

        public Err Send(byte[] buffer, Func<int, int, Err> onProgress)
        {
            return Send(buffer, 0, buffer.Length, onProgress);
        }

        /// <summary>
        /// The requested range is sliced out and written in one call with SendTimeout. Progress is
        /// reported once, as complete.
        /// </summary>
        public Err Send(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            if (CustomDelegates == null || !CustomDelegates.IsConnected())
                return Err.GeneriCIO_NotConnected;

            if (!CustomDelegates.Write(buffer.Slice(offset, count), SendTimeout))
                return Err.GeneriCIO_Send;

            return onProgress?.Invoke(count, count) ?? Err.Ok;
        }

        /// <summary>
        /// Asks Read for exactly count bytes and copies them to the start of buffer. A null or
        /// short result gives GeneriCIO_Receive, and onProgress is not called.
        /// </summary>
        public Err Receive(byte[] buffer, int count, Func<int, int, Err> onProgress)
        {
            if (CustomDelegates == null || !CustomDelegates.IsConnected())
                return Err.GeneriCIO_NotConnected;

            var buffer2 = CustomDelegates.Read(count, ReceiveTimeout);
            if (buffer2 != null)
                if (buffer2.Length == count)
                {
                    Buffer.BlockCopy(buffer2, 0, buffer, 0, count);
                    return Err.Ok;
                }
            return Err.GeneriCIO_Receive;
        }

        /// <summary>
        /// Reads into a temporary array and copies it to offset only on success, so buffer is
        /// untouched on failure.
        /// </summary>
        public Err Receive(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            var buffer2 = new byte[count];
            var err = Receive(buffer2, count, onProgress);
            if (err == Err.Ok)
            {
                Buffer.BlockCopy(buffer2, 0, buffer, offset, count);
            }
            return err;
        }
        
        /// <summary>
        /// Sends the 4-byte probe, reads the fixed-size configuration and then its extra data.
        /// Config and both buffer sizes change only if every step succeeds.
        /// </summary>
        public Err GetConfiguration(out byte[] extraData)
        {
            extraData = new byte[0];
            Err err = Err.Ok;

            SetReceiveTimeout(MinReceiveTimeout);

            // try channel access level 1
            var probeCommand = new byte[] { 0xFF, 0xFF, 0x00, 0x00 };
            if ((err = Send(probeCommand, 0, probeCommand.Length, null)) == Err.Ok)
            {
                var probeResponse = new byte[CommConfiguration.CommConfigurationSize];
                if ((err = Receive(probeResponse, 0, CommConfiguration.CommConfigurationSize, null)) == Err.Ok)
                {
                    if (probeResponse.Length != CommConfiguration.CommConfigurationSize)
                        return Err.GeneriCIO_Receive;
                    var configuration = new CommConfiguration(probeResponse);
                    if ((err = Receive(configuration.TargetExtraData, configuration.TargetExtraData.Length, null)) == Err.Ok)
                    {
                        Config = configuration;
                        ReceiveBufferSize = configuration.TargetFrameSize;
                        SendBufferSize = configuration.TargetFrameSize;
                        extraData = configuration.TargetExtraData;
                    }
                }
            }

            return err;
        }

        public void SetReceiveTimeout(int timeoutMs)
        {
        }

        /// <summary>
        /// Each default reports failure or no connection, so an instance with unassigned members
        /// makes Connect fail with GeneriCIO_InitFail.
        /// </summary>
        public class Delegates
        {
            public Func<bool> Init = () => false;
            public Func<bool> Open = () => false;
            public Func<int, int, byte[]> Read = (a,b) => null;
            public Func<byte[], int, bool> Write = (a, b) => false;
            public Action Close = () => { };
            public Func<bool> IsConnected = () => false;
            public Func<int> GetAvailableBytesToRead = () => -1;
            public Action Reset = () => { };
        }

        /// <summary>
        /// Milliseconds used by the parameterless Connect for the write and read timeouts.
        /// </summary>
        const int WRITE_TIMEOUT = 3000;
        const int READ_TIMEOUT = 3000;
        const int SEND_RETRIES = 1;
        const int TRANSMISSION_SPEED = 0;
    }
}
