using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The application on a device (reply of GetProjectInfo, 56 bytes, little-endian): project id (GUID, 16),
    /// build time (8), download time (8), position (8: the binary CRC u32, then the sources CRC u32, as OnLineChanges
    /// sends them), cold retain (8), warm retain (8). An empty project id means no application.
    /// </summary>
    public class ProjectInfo
    {
        public ProjectInfo()
        {
        }

        public ProjectInfo(byte[] data)
        {
            ProjectId = new Guid(data.Slice(0, 16));
            BinaryCrc = BitConverter.ToUInt32(data, 32);
        }

        public Guid ProjectId { get; }

        /// <summary>The CRC of the application binary.</summary>
        public uint BinaryCrc { get; }
    }
}
