/*
 * Checks that a directory of target definitions loads into the shared container's
 * TargetsInfoManager, and that BinaryFileInfo reads, matches and validates firmware images built
 * in memory. The constructor writes one target definition and two empty product files into a fresh
 * temporary directory. It then resets the container, registers and resolves the manager, and loads
 * the directory; Dispose resets the container and deletes the directory. The binary tests expect
 * signature descriptions taken from that loaded definition.
 */
using System;
using System.IO;
using System.Text;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Targeting
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which matters because the
    /// container is static state reset per test.
    /// </summary>
    [Collection("IoC")]
    public class TargetsAndBinariesTests : IDisposable
    {
        /// <summary>
        /// Family 3 and model 7 carry an OS signature FWSIGN01 and a Boot signature BTSIGN01;
        /// MinBOOTVersion is left out so its default can be checked.
        /// </summary>
        private const string TargetDefinition =
            "<Target><Identity><Name>Board</Name><Description>Test board</Description>" +
            "<Family Id=\"3\">Family</Family><Model Id=\"7\">Model</Model>" +
            "<Signatures><Signature Type=\"OS\" Sign=\"FWSIGN01\" /><Signature Type=\"Boot\" Sign=\"BTSIGN01\" /></Signatures>" +
            "</Identity><Runtime><MinOSVersion>1.0.200</MinOSVersion></Runtime></Target>";

        /// <summary>
        /// A random name under the temp path keeps concurrent or leftover runs from sharing files.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly TargetsInfoManager manager;

        public TargetsAndBinariesTests()
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "board.tdef"), TargetDefinition);
            // The product name is the part before the target name; Zeta is written first although
            // the test expects Alpha first.
            File.WriteAllText(Path.Combine(directory, "Zeta.board.pdef"), string.Empty);
            File.WriteAllText(Path.Combine(directory, "Alpha.board.pdef"), string.Empty);

            // Resetting before registering drops anything another test left in the container.
            Container.Reset();
            Container.Register<TargetsInfoManager>(true);
            manager = Container.Resolve<TargetsInfoManager>();
            manager.LoadTargetsInfo(directory);
        }

        public void Dispose()
        {
            Container.Reset();
            Directory.Delete(directory, true);
        }

        [Fact]
        public void LoadsTargetDefinitionsWithTheirProductAliases()
        {
            Assert.Equal(new[] { "Alpha", "Zeta" }, manager.GetTargetsInfo().ConvertAll(item => item.ProductName));
            TargetInfo info = manager.GetTargetInfo(3, 7);
            Assert.Equal("Test board", info.Identity.Description);
            Assert.Equal("1.0.200", info.Runtime.MinOSVersion);
            // The definition gives no MinBOOTVersion, so "1.0.0" is the value the manager
            // supplies.
            Assert.Equal("1.0.0", info.Runtime.MinBOOTVersion);
            Assert.Equal(HeaderKind.Short, info.Runtime.GetDataType(DataKind.STRING).Header);

            Assert.Equal(BinaryType.Boot, manager.GetSignature("BTSIGN01", out string description).Type);
            Assert.Equal("Test board", description);
            // Asking for the Boot signature as an OS binary must find nothing.
            Assert.Null(manager.GetSignature("BTSIGN01", BinaryType.OS));
            Assert.Null(manager.GetTargetInfo(3, 8));
        }

        [Fact]
        public void ReadsAFirmwareHeaderAndChecksItsCrcAndSize()
        {
            byte[] image = BuildBinary("FWSIGN01", "v1.2.034", 200);
            string path = Path.Combine(directory, "firmware.bin");
            File.WriteAllBytes(path, image);

            var info = new BinaryFileInfo(path);
            Assert.True(info.IsValid);
            Assert.Equal(BinaryType.OS, info.SignatureInfo.Type);
            Assert.Equal("Test board", info.SignatureInfo.Description);
            Assert.Equal("1.2.034", BinaryFileInfo.FormatVersion(info.Version));
            Assert.Equal(new DateTime(2020, 1, 1), info.Date);
            Assert.Equal(BinaryFileInfoError.Ok, info.Validate(BinaryType.OS));
            Assert.Equal(BinaryFileInfoError.Invalid, info.Validate(BinaryType.Boot));

            // Byte 150 lies in the CRC-covered data, so flipping it makes the stored CRC wrong.
            image[150] ^= 0xFF;
            File.WriteAllBytes(path, image);
            info = new BinaryFileInfo(path);
            Assert.False(info.IsValid);
            Assert.Equal(BinaryFileInfoError.CrcMismatch, info.Error);

            // The header claims 300 bytes but the file holds 200.
            File.WriteAllBytes(path, BuildBinary("FWSIGN01", "v1.2.034", 200, declaredLength: 300));
            Assert.False(new BinaryFileInfo(path).IsValid);

            // A firmware that starts with its commissioning data has the header at 1024.
            File.WriteAllBytes(path, BuildBinary("FWSIGN01", "v1.2.034", 2000, headerOffset: 1024));
            info = new BinaryFileInfo(path);
            Assert.True(info.IsValid);
            Assert.Equal(BinaryType.OS, info.SignatureInfo.Type);

            // A signature no target defines gives a header error, and Validate then reports
            // Invalid for any type.
            File.WriteAllBytes(path, BuildBinary("UNKNOWN1", "v1.2.034", 200));
            info = new BinaryFileInfo(path);
            Assert.Equal(BinaryFileInfoError.HeaderInvalid, info.Error);
            Assert.Equal(BinaryFileInfoError.Invalid, info.Validate(BinaryType.OS));
        }

        /// <summary>A binary with the 24-byte header: CRC16-CCITT of all but these two bytes, days since 1970, length, signature, version.</summary>
        internal static byte[] BuildBinary(string signature, string version, int length, int? declaredLength = null, int headerOffset = 0)
        {
            var image = new byte[length];
            // The fixed seed makes the filler bytes the same on every run; header fields overwrite
            // them afterwards.
            new Random(1).NextBytes(image);
            // 2020-01-01 is 18262 days after 1970-01-01, which fits the two bytes at offset +2.
            BitConverter.GetBytes((ushort)(new DateTime(2020, 1, 1) - new DateTime(1970, 1, 1)).TotalDays).CopyTo(image, headerOffset + 2);
            BitConverter.GetBytes(declaredLength ?? length).CopyTo(image, headerOffset + 4);
            // Both signatures are 8 ASCII bytes, filling +8..+15; the 8-byte version fills
            // +16..+23, ending the 24-byte header.
            Encoding.ASCII.GetBytes(signature).CopyTo(image, headerOffset + 8);
            Encoding.ASCII.GetBytes(version).CopyTo(image, headerOffset + 16);
            // Covered data is the image without the two CRC bytes: with offset 1024 and length
            // 2000 it takes bytes 0..1023 and then 1026..1999, 1998 bytes in all.
            byte[] covered = new byte[length - 2];
            Array.Copy(image, 0, covered, 0, headerOffset);
            Array.Copy(image, headerOffset + 2, covered, headerOffset, length - headerOffset - 2);
            // The CRC goes into the first two header bytes, which the covered data excludes.
            BitConverter.GetBytes(Crc16_CCITT.Crc16(covered.Length, covered)).CopyTo(image, headerOffset);
            return image;
        }
    }
}
