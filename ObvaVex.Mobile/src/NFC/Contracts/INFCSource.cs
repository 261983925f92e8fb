using System;
using System.Threading.Tasks;

namespace ObvaVex.Mobile.NFC.Contracts
{
    /// <summary>
    /// Provides operations for NFCSource.
    /// </summary>
    public interface INFCSource : IDisposable
    {
        /// <summary>
        /// Occurs when [session terminated].
        /// </summary>
        event EventHandler<EventArgs> SessionTerminated;

        /// <summary>
        /// Gets a value whether NFC is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the tag identifier.
        /// </summary>
        /// <value>
        /// The tag identifier.
        /// </value>
        string TagId { get; }

        /// <summary>
        /// Reads from the offset a number of bytes and return it.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="progress">The progress where information  of read bytes should be written.</param>
        /// <returns>Operation Result.</returns>
        Task<(bool success, byte[] data, string message)> Read(int offset, int count, Action<int> progress);

        /// <summary>
        /// Reads all available bytes in the memory.
        /// </summary>
        /// <param name="progress">The progress where information  of bytes should be written.</param>
        /// <returns>Operation Result.</returns>
        Task<(bool success, byte[] data, string message)> ReadAll(Action<int> progress);

        /// <summary>
        /// Overwrittes the available information with the specified data.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="data">The data.</param>
        /// <param name="progress">The progress.</param>
        /// <returns>Operation Result.</returns>
        Task<(bool success, string message)> Write(int offset, byte[] data, Action<int> progress);

        /// <summary>
        /// Gets the size of the tag memory.
        /// </summary>
        /// <returns>The size of the tag memory.</returns>
        int Size();
    }
}
