using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    /// <summary>
    /// Header at the start of the NFC tag memory: <see cref="GeneralNFCHeader"/>, <see cref="DeviceInfoNFCHeader"/>,
    /// <see cref="OEMInfoNFCHeader"/> and <see cref="StoneNFCHeader"/> one after the other (<see cref="SizeV1"/> bytes);
    /// version 2 adds the <see cref="ApplicationNFCHeader"/> (<see cref="SizeV2"/> bytes). The data area of the
    /// parameters follows the header, then its CRC16 (2 bytes, little-endian).
    /// </summary>
    public class NFCHeader
    {
        /// <summary>Size in bytes of a version 1 header.</summary>
        public static int SizeV1 => GeneralNFCHeader.Size + DeviceInfoNFCHeader.Size + OEMInfoNFCHeader.Size + StoneNFCHeader.Size;

        /// <summary>Size in bytes of a version 2 header.</summary>
        public static int SizeV2 => SizeV1 + ApplicationNFCHeader.Size;

        /// <summary>Size in bytes of this header (from its version).</summary>
        public int Size => GeneralNfcHeader.Version == 1 ? SizeV1 : SizeV2;

        /// <summary>General part (version).</summary>
        public GeneralNFCHeader GeneralNfcHeader { get; set; } = new GeneralNFCHeader();

        /// <summary>Device part.</summary>
        public DeviceInfoNFCHeader DeviceInfoNfcHeader { get; set; } = new DeviceInfoNFCHeader();

        /// <summary>OEM part.</summary>
        public OEMInfoNFCHeader OEMInfoHeader { get; set; } = new OEMInfoNFCHeader();

        /// <summary>Project part.</summary>
        public StoneNFCHeader StoneNfcHeader { get; set; } = new StoneNFCHeader();

        /// <summary>Application part (null in a version 1 header).</summary>
        public ApplicationNFCHeader ApplicationNfcHeader { get; set; } = new ApplicationNFCHeader();

        /// <summary>
        /// Reads the header from the start of <paramref name="data"/>.
        /// </summary>
        /// <param name="data">Tag bytes from offset 0 (at least <see cref="Size"/> of them).</param>
        /// <param name="error">Why the data is not a valid header (null when it is).</param>
        /// <returns><c>true</c> if the header was read.</returns>
        public bool TryLoad(byte[] data, out string error)
        {
            var general = new GeneralNFCHeader();
            if (!general.TryLoad(data, out error))
                return false;
            int size = general.Version == 1 ? SizeV1 : SizeV2;
            if (data.Length < size)
            {
                error = ApplicaStrings.NotEnoughDataReceived;
                return false;
            }

            int offset = GeneralNFCHeader.Size;
            var deviceInfo = new DeviceInfoNFCHeader();
            deviceInfo.Load(data, offset);
            offset += DeviceInfoNFCHeader.Size;
            var oemInfo = new OEMInfoNFCHeader();
            oemInfo.Load(data, offset);
            offset += OEMInfoNFCHeader.Size;
            var stone = new StoneNFCHeader();
            stone.Load(data, offset);
            offset += StoneNFCHeader.Size;
            ApplicationNFCHeader application = null;
            if (general.Version > 1)
            {
                application = new ApplicationNFCHeader();
                application.Load(data, offset);
            }

            GeneralNfcHeader = general;
            DeviceInfoNfcHeader = deviceInfo;
            OEMInfoHeader = oemInfo;
            StoneNfcHeader = stone;
            ApplicationNfcHeader = application;
            return true;
        }

        /// <summary>The <see cref="Size"/> bytes of this header.</summary>
        public byte[] GetBytes()
        {
            var parts = new List<byte[]>
            {
                GeneralNfcHeader.GetBytes(),
                DeviceInfoNfcHeader.GetBytes(),
                OEMInfoHeader.GetBytes(),
                StoneNfcHeader.GetBytes()
            };
            if (GeneralNfcHeader.Version > 1)
                parts.Add((ApplicationNfcHeader ?? new ApplicationNFCHeader()).GetBytes());

            var data = new byte[Size];
            int offset = 0;
            foreach (var part in parts)
            {
                Buffer.BlockCopy(part, 0, data, offset, part.Length);
                offset += part.Length;
            }
            return data;
        }
    }
}
