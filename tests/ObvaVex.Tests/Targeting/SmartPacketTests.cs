/*
 * Builds a CC file container in memory and checks what SmartPacket reads from it. Two small
 * blocks, with ids 5 and 953, lead the packet to report Firmware and Application. Block 955 holds
 * the commissioning info XML, compressed as a device keeps it. A second round replaces that block
 * with a damaged copy, and the packet must then give a commissioning info with no Info rather than
 * throw.
 */
using System;
using System.Text;
using K4os.Compression.LZ4;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Xunit;
using Zalmerio.CCFile;

namespace ObvaVex.Tests.Targeting
{
    public class SmartPacketTests
    {
        private static readonly Guid Project = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");

        [Fact]
        public void ReadsTheBinariesItHoldsAndItsCompressedCommissioningInfo()
        {
            // One application and one INT parameter with bounds and a default, enough for Validate
            // to return nothing.
            byte[] xml = Encoding.UTF8.GetBytes(
                "<CI V=\"1.0\"><I N=\"Oven\" G=\"" + Project + "\" C=\"77\" V=\"2.1\" />" +
                "<PS><P N=\"SetPoint\" K=\"INT\" MN=\"-10\" MX=\"90\" DV=\"20\" /></PS></CI>");

            var container = new CCFileManager();
            container.AddBlock(new CCBlock(5, 0, new byte[] { 1, 2, 3 }));
            container.AddBlock(new CCBlock(953, 0, new byte[] { 4 }));
            container.AddBlock(new CCBlock(955, 1, Compress(xml)));
            container.Save(out byte[] bytes);

            var packet = new SmartPacket(bytes);
            Assert.True(packet.IsOk);
            Assert.Equal(SmartPacketBinary.Firmware | SmartPacketBinary.Application, packet.Content);

            CommissioningInfo info = packet.TryGetCommissioningInfo();
            Assert.Equal("Oven", info.Info.Name);
            Assert.Equal(Project, info.Info.Guid);
            Assert.Equal(DataKind.INT, info.GetParameter("SetPoint").DataKind);
            Assert.True(string.IsNullOrEmpty(info.Validate()));

            // A damaged block is ignored: the packet yields an empty commissioning info.
            byte[] damaged = Compress(xml);
            // Flipping the last byte leaves the header intact but changes the compressed data, so
            // their CRC no longer matches.
            damaged[damaged.Length - 1] ^= 0xFF;
            // The old block is removed first so the container holds only the damaged copy.
            container.RemoveBlock(container.GetBlock(955, 1));
            container.AddBlock(new CCBlock(955, 1, damaged));
            container.Save(out bytes);
            Assert.Null(new SmartPacket(bytes).TryGetCommissioningInfo().Info);
        }

        /// <summary>The block a device keeps: the 40-byte compression header, then the LZ4 block.</summary>
        private static byte[] Compress(byte[] data)
        {
            // MaximumOutputSize gives a buffer big enough for any input; Encode returns the real
            // length and the buffer is cut to it.
            var encoded = new byte[LZ4Codec.MaximumOutputSize(data.Length)];
            int length = LZ4Codec.Encode(data, 0, data.Length, encoded, 0, encoded.Length);
            byte[] compressed = encoded.Slice(0, length);
            var crc = new Crc32();
            crc.Update(compressed);

            // Layout: "CMPH" at 0, the project GUID at 4 to 19, bytes 20 and 21 set to 1, the
            // original length at 24, the compressed length at 28 and the CRC32 of the compressed
            // bytes at 32, in the machine's byte order, then the LZ4 data from
            // CompressionHeader.MinSize on.
            var block = new byte[CompressionHeader.MinSize + length];
            Encoding.ASCII.GetBytes("CMPH").CopyTo(block, 0);
            Project.ToByteArray().CopyTo(block, 4);
            block[20] = 1;
            block[21] = 1;
            BitConverter.GetBytes((uint)data.Length).CopyTo(block, 24);
            BitConverter.GetBytes((uint)length).CopyTo(block, 28);
            BitConverter.GetBytes(crc.Value).CopyTo(block, 32);
            compressed.CopyTo(block, CompressionHeader.MinSize);
            return block;
        }
    }
}
