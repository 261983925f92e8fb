using System;
using ObvaVex.Communication;
using ObvaVex.Modbus.IO;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Lets a Modbus master talk over an <see cref="ICommChannel"/> (TCP, RS-485, Bluetooth LE): reads wait for the count of
    /// bytes asked; a channel error becomes a <see cref="ModbusAdapterException"/> (a <see cref="TimeoutException"/> when it is a timeout).
    /// </summary>
    public class ModbusChannelAdapter : IStreamResource
    {
        public ModbusChannelAdapter(ICommChannel channel)
        {
            Channel = channel ?? throw new ArgumentNullException(nameof(channel));
        }

        /// <summary>The channel the bytes go through.</summary>
        public ICommChannel Channel { get; }

        public int ReadTimeout
        {
            get => Channel.ReceiveTimeout;
            set => Channel.SetReceiveTimeout(value);
        }

        public int WriteTimeout => Channel.SendTimeout;

        public void DiscardInBuffer()
        {
            int available = Channel.Connected ? Channel.Available : 0;
            if (available > 0)
                Channel.Receive(new byte[available], 0, available, null);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            Check(Channel.Receive(buffer, offset, count, null), "receive");
            return count;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Check(Channel.Send(buffer, offset, count, null), "send");
        }

        private static void Check(Err error, string operation)
        {
            if (error == Err.Ok)
                return;
            if (error.ToString().Contains("Timeout"))
                throw new TimeoutException($"Modbus channel {operation} timed out: {error}");
            throw new ModbusAdapterException(error, operation);
        }

        /// <summary>The channel belongs to its owner, who disconnects it: nothing to release here.</summary>
        public void Dispose()
        {
        }
    }
}
