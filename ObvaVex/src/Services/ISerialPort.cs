using System.IO;

namespace ObvaVex.Services
{
    /// <summary>A serial port of the platform, made by an <see cref="ISerialService"/>.</summary>
    public interface ISerialPort
    {
        /// <summary>Whether the port is open.</summary>
        bool IsOpen { get; }

        /// <summary>The number of received bytes waiting to be read.</summary>
        int BytesToRead { get; }

        /// <summary>The stream under the port.</summary>
        Stream BaseStream { get; }

        /// <summary>The read timeout in milliseconds.</summary>
        int ReadTimeout { get; set; }

        /// <summary>The write timeout in milliseconds.</summary>
        int WriteTimeout { get; set; }

        /// <summary>The size of the input buffer in bytes.</summary>
        int ReadBufferSize { get; set; }

        /// <summary>The size of the output buffer in bytes.</summary>
        int WriteBufferSize { get; set; }

        /// <summary>Opens the port.</summary>
        void Open();

        /// <summary>Closes the port.</summary>
        void Close();

        /// <summary>Applies new line settings to the port; returns whether the port took them.</summary>
        bool ChangeSetting(int baudRate, Parity parity, int dataBits, StopBits stopBits);

        /// <summary>Writes <paramref name="count"/> bytes of <paramref name="buffer"/> from <paramref name="offset"/>.</summary>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>Reads up to <paramref name="count"/> bytes into <paramref name="buffer"/> at <paramref name="offset"/>; returns how many were read. Throws <see cref="System.TimeoutException"/> when none arrive in time.</summary>
        int Read(byte[] buffer, int offset, int count);
    }
}
