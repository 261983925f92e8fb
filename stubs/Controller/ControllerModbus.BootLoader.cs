// Stands in for the controller device: its boot loader over plain Modbus, which takes a new firmware image.
using System;
using System.Linq;

namespace Controller
{
    /// <summary>
    /// The boot loader (the app's BootLoaderManager is the other side). Command register 0xFF00 (6 or 16): 0xB007 from the
    /// application restarts in the boot loader; in the boot loader 0xB001 with the image size (u32, two registers) clears
    /// the image, 0xB002 installs it and restarts in the application when all of it came, with the device's hardware
    /// code and machine type in its header (hardware code, machine type, firmware release, big-endian u16 each): the
    /// application then reports that release. Register 0xFF03 (3) reads the CRC-16/MODBUS of the image; write file record
    /// (21) to files 0xB000 and on (10000 records each) fills it. In the boot loader, report slave id gives the hardware
    /// code 0x01E9 and the run indicator 0. A command that does not fit gets exception 4.
    /// </summary>
    public partial class ControllerModbus
    {
        public const byte WriteFileRecord = 21;
        public const ushort BootModeHardwareCode = 0x01E9;
        const ushort CommandRegister = 0xFF00, ImageCrcRegister = 0xFF03, EnterBootLoader = 0xB007, BeginImage = 0xB001, RunApplication = 0xB002,
                     ImageFile = 0xB000;
        const int RecordsPerFile = 10000;
        const byte DeviceFailure = 4;

        readonly object bootLoaderSync = new object();
        byte[] image;
        int imageSize, received;
        ushort? firmwareRelease;

        /// <summary>True while the boot loader runs instead of the application</summary>
        public bool InBootLoader { get; private set; }

        /// <summary>The firmware release reported: the compatibility version's major * 100 + minor, until an image is installed</summary>
        public ushort FirmwareRelease => firmwareRelease ?? (ushort)(device.Settings.Compatibility.Major * 100 + device.Settings.Compatibility.Minor);

        /// <summary>The answer when <paramref name="pdu"/> is for the boot loader, else null</summary>
        byte[] BootLoader(byte[] pdu)
        {
            byte function = pdu[0];
            lock (bootLoaderSync)
            {
                if ((function == WriteSingle || function == WriteMultiple) && Get16(pdu, 1) == CommandRegister)
                {
                    int[] values = function == WriteSingle ? new[] { Get16(pdu, 3) } : Enumerable.Range(0, Get16(pdu, 3)).Select(i => Get16(pdu, 6 + 2 * i)).ToArray();
                    return Command(values) ? pdu.Take(5).ToArray() : Exception(function, DeviceFailure);
                }
                if (function == ReadHolding && Get16(pdu, 1) == ImageCrcRegister && Get16(pdu, 3) == 1)
                {
                    if (image == null) return Exception(function, DeviceFailure);
                    ushort crc = ControllerLink.Crc16Modbus(image, imageSize);
                    return new byte[] { function, 2, (byte)(crc >> 8), (byte)crc };
                }
                if (function == WriteFileRecord)
                    return WriteImage(pdu);
                return null;
            }
        }

        bool Command(int[] values)
        {
            switch (values[0])
            {
                case EnterBootLoader when !InBootLoader:
                    InBootLoader = true;
                    image = null;
                    return true;
                case BeginImage when InBootLoader && values.Length == 3:
                    imageSize = values[1] << 16 | values[2];
                    image = new byte[imageSize + imageSize % 2];
                    received = 0;
                    return true;
                case RunApplication when InBootLoader && image != null && received >= imageSize && imageSize > 6
                    && Get16(image, 0) == HardwareCode && Get16(image, 2) == MachineType:
                    firmwareRelease = (ushort)Get16(image, 4);
                    InBootLoader = false;
                    image = null;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Sub-requests: reference type 6, file, record, length in registers, the data; the answer echoes the request</summary>
        byte[] WriteImage(byte[] pdu)
        {
            int byteCount = pdu[1];
            if (!InBootLoader || image == null) return Exception(WriteFileRecord, DeviceFailure);
            if (pdu.Length < 2 + byteCount) return Exception(WriteFileRecord, IllegalValue);
            for (int i = 2; i < 2 + byteCount; )
            {
                int file = Get16(pdu, i + 1), record = Get16(pdu, i + 3), length = Get16(pdu, i + 5);
                int offset = ((file - ImageFile) * RecordsPerFile + record) * 2;
                if (pdu[i] != 6 || length < 1 || i + 7 + length * 2 > 2 + byteCount) return Exception(WriteFileRecord, IllegalValue);
                if (file < ImageFile || record >= RecordsPerFile || offset + length * 2 > image.Length) return Exception(WriteFileRecord, IllegalAddress);
                Buffer.BlockCopy(pdu, i + 7, image, offset, length * 2);
                received += length * 2;
                i += 7 + length * 2;
            }
            return pdu.Take(2 + byteCount).ToArray();
        }
    }
}
