/*
 * Loads a binary image, from a file path or from bytes, and decodes its 24-byte header: CRC, day
 * count, total length, an 8-character signature and a version text. The signature is looked up
 * through the TargetsInfoManager resolved from IoC, which supplies its description and binary type
 * and also answers compatibility questions between signatures. Loading from a path also checks the
 * header length against the file size, and the header CRC against a CRC-16 over the rest of the
 * file, unless the CRC holds the debug marker. The outcome is recorded in IsValid and Error.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Targeting
{
    public class BinaryFileInfo
    {
        // Signatures found in Prereleases Bootloaders and OS
        public const string OS_GENERIC_PRE_RELEASE = "SmallOss";
        public const string OS_NO_ID = "SC.NOID_";
        public const string OS_UNIVERSE = "esrevinU";
        public const string BOOT_GENERIC_PRE_RELEASE = "SmallBot";
        public const string BOOT_UNIVERSAL = "BootldrU";

        public string FilePath { get; }

        public ushort Crc { get; private set; }
        /// <summary>
        /// A header CRC equal to this value marks a debug build: ReadBinary then skips its size
        /// check and data composition, and the path constructor skips CRC verification.
        /// </summary>
        const ushort DebugCRC = 0xDEAD;

        public bool IsDebug => Crc == DebugCRC;

        /// <summary>
        /// Set only by the byte constructor once a header decodes; TryGetBin returns it instead of
        /// rereading the file.
        /// </summary>
        private byte[] binary;

        public DateTime Date { get; private set; }

        public int Length { get; private set; }

        public int Version { get; private set; }

        public BinarySignatureInfo SignatureInfo { get; private set; }

        public bool IsValid { get; private set; }

        public BinaryFileInfoError Error { get; private set; }

        public BinaryFileInfo() : this(string.Empty)
        {
        }

        /// <summary>
        /// Needs at least 24 bytes. The header is tried at offset 0 and, if that fails and enough
        /// bytes follow, at offset 1024. Unlike the path constructor, it makes no length or CRC
        /// check and does not set Error.
        /// </summary>
        public BinaryFileInfo(byte[] binaryData)
        {

            // In some OS the doesn't exist because they have Commissioning Data.
            // This structure is positioned in the tail of the file so the first 12 bytes with data are empty.
            // Therefore the bootloader information is written to 1024. 
            // In this case, we need to shift the size of the first 12 bytes in order to get the correct data.
            bool success = false;
            success = DecodeHeader(binaryData);

            // Already generated OS with Commissioning info doesn't do header shifting and this code is for supporting already generated OS.
            if (!success && binaryData.Length >= 1024 + 24)
            {
                // If the first offset fails, we try shifting the offset.
                var binaryWithoutCommissioningData = new byte[binaryData.Length - 1024];
                // DecodeHeader always reads from index 0, so the bytes from 1024 onward are copied
                // into a fresh array instead of passing an offset.
                Buffer.BlockCopy(binaryData, 1024, binaryWithoutCommissioningData, 0, binaryData.Length - 1024);
                success = DecodeHeader(binaryWithoutCommissioningData);
            }

            if (success)
            {
                binary = binaryData;
                this.IsValid = true;
            }

        }

        public BinaryFileInfo(string filePath)
        {
            this.IsValid = false;
            this.FilePath = filePath;

            if (string.IsNullOrEmpty(filePath))
            {
                Error = BinaryFileInfoError.NotSelected;
                return;
            }

            if (!File.Exists(filePath))
            {
                Error = BinaryFileInfoError.FileDoesNotExist;
                return;
            }

            byte[] binaryValue = null;
            Error = BinaryFileInfoError.Ok;

            if (!ReadBinary(filePath, 0, out binaryValue))
            {
                // Clears the error from the failed first read, so only the attempt at offset 1024
                // decides the outcome.
                Error = BinaryFileInfoError.Ok;
                // In some OS the doesn't exist because they have Commissioning Data.
                // This structure is positioned in the tail of the file so the first 12 bytes with data are empty.
                // Therefore the bootloader information is written to 1024. 
                // In this case, we need to shift the size of the first 12 bytes in order to get the correct data.
                this.IsValid = ReadBinary(filePath, 1024, out binaryValue);
            }
            else
            {
                this.IsValid = true;
            }

            if (IsValid && !IsDebug)
            {
                // binaryValue is the file without its two CRC bytes, as composed by ReadBinary,
                // and its CRC-16 must match the header's. For debug builds binaryValue stays null,
                // which is why they skip this check.
                ushort crc = Crc16_CCITT.Crc16(binaryValue.Length, binaryValue);
                if (Crc != crc)
                {
                    IsValid = false;
                    Error = BinaryFileInfoError.CrcMismatch;
                }
            }
        }

        public bool IsCompatible(BinarySignatureInfo binInfo)
        {
            return SignatureInfo != null && BinaryFileInfo.IsCompatible(binInfo, SignatureInfo);
        }

        /// <summary>
        /// Matches the loaded signature against the given one directly, then against that
        /// signature's compatibility list; SignatureInfo must already be set, as it is after any
        /// successful header decode.
        /// </summary>
        public bool IsSignatureCompatible(Signature signature)
        {
            if (signature.Sign == SignatureInfo.Value)
            {
                return true;
            }

            if (signature.Compatibility == null)
            {
                return false;
            }

            var compatibility = signature.Compatibility.Signatures.Any(sign => sign.Sign == SignatureInfo.Value);
            if (compatibility)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rereads the whole file, CRC field included, when the object came from a path. On any
        /// failure it returns false with an empty array.
        /// </summary>
        public bool TryGetBin(out byte[] bin)
        {
            if (this.IsValid)
            {
                if (binary != null)
                {
                    bin = binary;
                    return true;
                }
                else if (File.Exists(FilePath))
                {
                    var fileInfo = new FileInfo(this.FilePath);
                    bin = new byte[fileInfo.Length];
                    using (var stream = fileInfo.OpenRead())
                    {
                        using (var br = new BinaryReader(stream))
                        {
                            br.Read(bin, 0, (int)fileInfo.Length);
                        }
                    }

                    return true;
                }
            }

            bin = new byte[0];
            return false;
        }

        /// <summary>
        /// Sets and returns Error for the requested binary type. The result is Ok when the decoded
        /// signature type matches, Invalid when it differs or no signature decoded, NotSelected for
        /// an empty path, and FileDoesNotExist for a missing file.
        /// </summary>
        public BinaryFileInfoError Validate(BinaryType osOrBoot)
        {
            if (binary != null)
            {
                if (SignatureInfo.Type == osOrBoot)
                {
                    this.Error = BinaryFileInfoError.Ok;
                }
                else
                {
                    this.Error = BinaryFileInfoError.Invalid;
                }
            }
            else if (FilePath == "")
            {
                this.Error = BinaryFileInfoError.NotSelected;
            }
            else if (File.Exists(FilePath))
            {
                if (SignatureInfo != null && SignatureInfo.Type == osOrBoot)
                {
                    this.Error = BinaryFileInfoError.Ok;
                }
                else
                {
                    this.Error = BinaryFileInfoError.Invalid;
                }
            }
            else
            {
                this.Error = BinaryFileInfoError.FileDoesNotExist;
            }

            return this.Error;
        }

        /// <summary>
        /// Header layout: bytes 0–1 hold the CRC, 2–3 a day count added to the fixed base date, 4–7
        /// the total length, 8–15 the ASCII signature and 16–23 the version text. Crc, Date and
        /// Length are set even when the signature is unknown; only a known signature sets
        /// SignatureInfo and returns true.
        /// </summary>
        private bool DecodeHeader(byte[] binaryInfo)
        {
            this.Crc = BitConverter.ToUInt16(binaryInfo, 0);
            ushort binDate = BitConverter.ToUInt16(binaryInfo, 2);
            this.Date = new DateTime(1970, 1, 1).AddDays(binDate);
            this.Length = BitConverter.ToInt32(binaryInfo, 4);

            byte[] binarySign = new byte[8];
            Array.Copy(binaryInfo, 8, binarySign, 0, 8);
            string sign = System.Text.Encoding.ASCII.GetString(binarySign, 0, 8);
            // Must check sign version (e.g.: v10.1.3.4)
            byte[] binarySignVersion = new byte[8];
            Array.Copy(binaryInfo, 16, binarySignVersion, 0, 8);
            // Strips a leading v and all dots so the digits form one integer; for example
            // "v2.1.005" gives 21005. Text that does not parse leaves Version unchanged.
            string sVer = System.Text.Encoding.ASCII.GetString(binarySignVersion, 0, 8).TrimStart('v').Replace(".", "");
            int ver;
            if (int.TryParse(sVer, out ver))
            {
                this.Version = ver;
            }

            if (DecodeSignature(sign, out var si))
            {
                this.SignatureInfo = si;
                return true;
            }

            return false;
        }

        private bool ReadBinary(string filePath, int offset, out byte[] data)
        {
            data = null;
            bool read;

            using (FileStream file = File.OpenRead(filePath))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var binaryinfo = new byte[24];
                file.Read(binaryinfo, 0, 24);

                read = DecodeHeader(binaryinfo);
                if (!read)
                {
                    this.Error = BinaryFileInfoError.HeaderInvalid;
                }

                if (read && !IsDebug)
                {
                    // The header length must equal the whole file size, so in the offset-1024
                    // layout it counts the leading bytes too.
                    read = file.Length == this.Length;
                    if (!read)
                    {
                        this.Error = BinaryFileInfoError.SizeMismatch;
                    }
                }

                if (read && !IsDebug)
                {
                    // First part
                    file.Seek(0, SeekOrigin.Begin);
                    // Keeps everything before the two-byte CRC field and everything after it.
                    // Example at offset 0: the first part is empty and the second is the file from
                    // byte 2 onward, so data is two bytes shorter than the file.
                    byte[] binary1 = new byte[offset];
                    file.Read(binary1, 0, offset);

                    // Second part
                    file.Seek(offset + 2, SeekOrigin.Begin);
                    int len = (int)(file.Length - file.Position);
                    byte[] binary2 = new byte[len];
                    file.Read(binary2, 0, len);

                    // Compose binary minus CRC field
                    data = new byte[binary1.Length + binary2.Length];
                    Buffer.BlockCopy(binary1, 0, data, 0, binary1.Length);
                    // The second part lands at offset, directly after the first part, which closes
                    // the gap left by the CRC field.
                    Buffer.BlockCopy(binary2, 0, data, offset, binary2.Length);
                }
            }

            return read;
        }

        public static bool DecodeSignature(string sign, out BinarySignatureInfo info)
        {
            // sign must have at least 8 characters. On failure, info still carries the signature,
            // with an unknown type and a resource description.
            string sign8 = sign.Substring(0, 8);
            string description;
            var signature = IoC.Instance.Resolve<TargetsInfoManager>().GetSignature(sign8, out description);
            if (signature != null)
            {
                info = new BinarySignatureInfo() { Value = sign8, Description = description, Type = signature.Type };

                return true;
            }
            else
            {
                info = new BinarySignatureInfo() { Value = sign8, Description = TargetingStrings.BinaryFileInfoUnknownDevice, Type = BinaryType.Unknown };
            }
            return false;
        }

        /// <summary>
        /// Splits a packed number as major × 10000 + minor × 1000 + build and pads build to three
        /// digits; for example 21005 gives "2.1.005".
        /// </summary>
        public static string FormatVersion(int ver)
        {
            int major = ver / 10000;
            int minor = (ver - (major * 10000)) / 1000;
            int build = ver - (major * 10000) - (minor * 1000);

            return string.Format("{0}.{1}.{2:000}", major, minor, build);
        }

        /// <summary>
        /// Signatures of different types never match, and equal values of the same type always do.
        /// Otherwise only A's compatibility list is searched for B's value and type, so swapping
        /// the arguments can change the result.
        /// </summary>
        public static bool IsCompatible(BinarySignatureInfo binInfoA, BinarySignatureInfo binInfoB)
        {
            if (binInfoA.Type != binInfoB.Type)
            {
                return false;
            }
            if (binInfoA.Value == binInfoB.Value)
            {
                return true;
            }
            var signature = IoC.Instance.Resolve<TargetsInfoManager>().GetSignature(binInfoA.Value, binInfoA.Type);
            if (signature == null || signature.Compatibility == null)
            {
                return false;
            }

            foreach (var sign in signature.Compatibility.Signatures)
            {
                if (sign.Sign == binInfoB.Value && sign.Type == binInfoB.Type)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
