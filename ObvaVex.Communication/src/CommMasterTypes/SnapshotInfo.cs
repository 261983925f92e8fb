using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The snapshots on a device (RT option SnapShotNumber, 4 bytes): their number u32.</summary>
    public class SnapshotInfo
    {
        public SnapshotInfo(byte[] data)
        {
            SnapshotNumber = BitConverter.ToUInt32(data, 0);
        }

        public uint SnapshotNumber { get; }
    }
}
