// Stands in for the controller device: the full download of a binary (the smart packet's firmware) over the command layer.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using K4os.Compression.LZ4;
using Zalmerio.CCFile;

namespace Controller
{
    /// <summary>
    /// The commands of a full download: IDE events (accepted), IDE semaphores (all free: [count u16][count x u16 0]),
    /// clear application, download begin ([encryption u8][flags u8][total size u32][segment]), transfer ([segment]) and
    /// end; a segment is [size u32, bit 31 set when LZ4 compressed][data]; begin, transfer, end and clear answer an error
    /// code (i32, 0). At the end the device installs the firmware block (code 5) of the container received: the version
    /// in its header ("v1.2.034" at byte 16) is the one the device then reports.
    /// </summary>
    public partial class ControllerDevice
    {
        const byte ClearApp = 0x01, FullDownloadBegin = 0x28, FullDownloadTransfer = 0x29, FullDownloadEnd = 0x2A, GetIDESemaphore = 0x32,
                   SetIDEEvent = 0x33, ResetIDEEvent = 0x34;
        const uint CompressedSegment = 0x80000000;
        const int FirmwareBlock = 5;

        List<byte> download;
        int downloadSize;

        Status Download(byte command, byte[] data, out byte[] result)
        {
            result = new byte[4];
            switch (command)
            {
                case SetIDEEvent:
                case ResetIDEEvent:
                    result = new byte[0];
                    return Status.Ok;
                case GetIDESemaphore:
                    int count = Get16(data, 0);
                    result = new byte[2 + 2 * count];
                    Put16(result, 0, (ushort)count);
                    return Status.Ok;
                case ClearApp:
                    return Status.Ok;
                case FullDownloadBegin:
                    downloadSize = (int)Get32(data, 2);
                    download = new List<byte>();
                    Receive(data, 6);
                    return Status.Ok;
                case FullDownloadTransfer when download != null:
                    Receive(data, 0);
                    return Status.Ok;
                case FullDownloadEnd when download != null && download.Count == downloadSize:
                    Install(download.ToArray());
                    download = null;
                    return Status.Ok;
                case FullDownloadTransfer:
                case FullDownloadEnd:
                    return Status.ExecError;
                default:
                    return Upload(command, data, out result);
            }
        }

        void Receive(byte[] data, int offset)
        {
            uint segment = Get32(data, offset);
            byte[] bytes = data.Skip(offset + 4).Take((int)(segment & ~CompressedSegment)).ToArray();
            if ((segment & CompressedSegment) != 0)
            {
                var plain = new byte[ushort.MaxValue + 1];
                bytes = plain.Take(LZ4Codec.Decode(bytes, 0, bytes.Length, plain, 0, plain.Length)).ToArray();
            }
            download.AddRange(bytes);
        }

        void Install(byte[] container)
        {
            var manager = new CCFileManager();
            try
            {
                manager.ReadBytes(container);
            }
            catch (System.IO.InvalidDataException)
            {
                return;                                    // not a container: no firmware in it
            }
            byte[] firmware = manager.GetBlocks(FirmwareBlock).FirstOrDefault()?.Data;
            if (firmware != null && firmware.Length >= 24
                && uint.TryParse(Encoding.ASCII.GetString(firmware, 16, 8).TrimStart('v').Replace(".", ""), out uint version))
                FirmwareVersion = version;
        }
    }
}
