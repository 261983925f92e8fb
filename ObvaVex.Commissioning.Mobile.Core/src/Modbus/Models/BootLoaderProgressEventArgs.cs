using System;

namespace ObvaVex.Commissioning.Mobile.Modbus.Models
{
    /// <summary>The firmware bytes the boot loader received so far, of all it must receive.</summary>
    public class BootLoaderProgressEventArgs : EventArgs
    {
        public BootLoaderProgressEventArgs(long uploadedBytes, long totalBytes)
        {
            UploadedBytes = uploadedBytes;
            TotalBytes = totalBytes;
        }

        public long UploadedBytes { get; }

        public long TotalBytes { get; }
    }
}
