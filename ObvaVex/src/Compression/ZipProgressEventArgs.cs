using System;

namespace ObvaVex.Compression
{
    /// <summary>Progress of a zip operation, counted in entries.</summary>
    public class ZipProgressEventArgs : EventArgs
    {
        /// <summary>Creates the progress report.</summary>
        public ZipProgressEventArgs(long uploadedEntries, long totalEntries)
        {
            UploadedEntries = uploadedEntries;
            TotalEntries = totalEntries;
        }

        /// <summary>The entries handled so far.</summary>
        public long UploadedEntries { get; }

        /// <summary>All entries of the operation.</summary>
        public long TotalEntries { get; }
    }
}
