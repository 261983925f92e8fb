/*
 * Adds a Stream copy that reports the cumulative number of bytes copied after each chunk;
 * DownloadAsync uses it for download progress.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace ObvaVex.CloudServices.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reports running totals, not per-chunk counts: reads of 81920, 81920 and 1000 bytes
        /// report 81920, 163840 and 164840. Copying stops when a read returns 0, and the token goes
        /// to every read and write. A bufferSize of 0 passes validation but makes the first read
        /// ask for 0 bytes, so the loop ends with nothing copied.
        /// </summary>
        public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (!source.CanRead)
            {
                throw new ArgumentException("Has to be readable", "source");
            }
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (!destination.CanWrite)
            {
                throw new ArgumentException("Has to be writable", "destination");
            }
            if (bufferSize < 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }

            var buffer = new byte[bufferSize];
            long totalBytesRead = 0;
            int bytesRead;
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;
                progress?.Report(totalBytesRead);
            }
        }
    }
}
