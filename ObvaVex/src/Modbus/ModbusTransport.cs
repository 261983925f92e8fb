using System;
using System.IO;
using ObvaVex.Modbus.IO;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus
{
    /// <summary>
    /// Sends a request over an <see cref="IStreamResource"/> and reads its answer, one exchange at a time; the framing
    /// (RTU or TCP) is the subclass's.
    /// </summary>
    public abstract class ModbusTransport : IDisposable
    {
        private readonly object syncLock = new object();

        protected ModbusTransport(IStreamResource streamResource)
        {
            StreamResource = streamResource ?? throw new ArgumentNullException(nameof(streamResource));
        }

        /// <summary>Raised after a write request (5, 6, 15, 16) has been acknowledged.</summary>
        public event EventHandler<ModbusWriteEventArgs> WriteExecuted;

        /// <summary>The link.</summary>
        public IStreamResource StreamResource { get; }

        /// <summary>How many times a request is sent again after a timeout or a broken answer.</summary>
        public int Retries { get; set; } = 1;

        /// <summary>Milliseconds to wait for an answer.</summary>
        public int ReadTimeout
        {
            get => StreamResource.ReadTimeout;
            set => StreamResource.ReadTimeout = value;
        }

        /// <summary>Milliseconds a write may take.</summary>
        public int WriteTimeout => StreamResource.WriteTimeout;

        /// <summary>
        /// Sends <paramref name="request"/> and returns the answer read as <typeparamref name="T"/>. Throws
        /// <see cref="SlaveException"/> on an exception response, <see cref="IOException"/> or <see cref="TimeoutException"/>
        /// when no valid answer comes after the retries.
        /// </summary>
        public T UnicastMessage<T>(IModbusMessage request) where T : IModbusMessage, new()
        {
            lock (syncLock)
            {
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        Write(request);
                        byte[] frame = ReadResponse(request);

                        if ((frame[1] & ModbusFunctionCodes.ExceptionOffset) != 0)
                            throw new SlaveException(frame[0], frame[1], frame.Length > 2 ? frame[2] : (byte)0);

                        var response = new T();
                        response.Initialize(frame);
                        response.TransactionId = request.TransactionId;
                        if (request is ModbusMessage message)
                            message.ValidateResponse(response);

                        if (IsWrite(request.FunctionCode))
                            WriteExecuted?.Invoke(this, new ModbusWriteEventArgs(request));

                        return response;
                    }
                    catch (Exception e) when (attempt < Retries && (e is IOException || e is TimeoutException || e is FormatException))
                    {
                        try
                        {
                            StreamResource.DiscardInBuffer();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>Sends the framed request.</summary>
        protected abstract void Write(IModbusMessage message);

        /// <summary>Reads the answer to <paramref name="request"/>: slave address, function code and data, checked and unframed.</summary>
        protected abstract byte[] ReadResponse(IModbusMessage request);

        /// <summary>Reads exactly <paramref name="count"/> bytes.</summary>
        protected byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = StreamResource.Read(buffer, offset, count - offset);
                if (read <= 0)
                    throw new IOException("The Modbus link closed while reading");
                offset += read;
            }
            return buffer;
        }

        private static bool IsWrite(byte functionCode)
            => functionCode == ModbusFunctionCodes.WriteSingleCoil || functionCode == ModbusFunctionCodes.WriteSingleRegister
            || functionCode == ModbusFunctionCodes.WriteMultipleCoils || functionCode == ModbusFunctionCodes.WriteMultipleRegisters;

        public void Dispose()
        {
            StreamResource.Dispose();
        }
    }
}
