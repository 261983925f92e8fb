using System;

namespace ObvaVex.Modbus.IO
{
    /// <summary>The byte link a Modbus transport talks over (a TCP stream, a serial line, a BLE pipe ...).</summary>
    public interface IStreamResource : IDisposable
    {
        /// <summary>Milliseconds a read waits before it fails.</summary>
        int ReadTimeout { get; set; }

        /// <summary>Milliseconds a write waits before it fails.</summary>
        int WriteTimeout { get; }

        /// <summary>Drops the bytes received and not yet read.</summary>
        void DiscardInBuffer();

        /// <summary>Reads up to <paramref name="count"/> bytes; returns how many were read (at least one) or throws on a timeout or a broken link.</summary>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>Writes <paramref name="count"/> bytes or throws.</summary>
        void Write(byte[] buffer, int offset, int count);
    }
}
