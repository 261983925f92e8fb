using Zalmerio.CCFile;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObvaVex.Targeting
{
    public class SmartPacket
    {
        private readonly CCFileManager smartPacket;

        public SmartPacketBinary Content
        {
            get
            {
                SmartPacketBinary status = SmartPacketBinary.None;

                if (smartPacket.GetBlock(176) != null)
                {
                    status |= SmartPacketBinary.Boot;
                }

                if (smartPacket.GetBlock(5) != null)
                {
                    status |= SmartPacketBinary.Firmware;
                }

                if (smartPacket.GetBlock(953) != null)
                {
                    status |= SmartPacketBinary.Application;
                }

                return status;
            }
        }

        public bool ContainsBoot
        {
            get => smartPacket.GetBlock(176) != null;
        }

        public bool ContainsFirmware
        {
            get => smartPacket.GetBlock(5) != null;
        }

        public bool ContainsApplication
        {
            get => smartPacket.GetBlock(953) != null;
        }

        public bool IsOk
        {
            get => smartPacket != null;
        }

        public bool IsMultiCore
        {
            get; set;
        }

        public SmartPacket()
        {
            smartPacket = new CCFileManager();
        }

        /// <summary>
        /// Constructor SmartPacket
        /// </summary>
        /// <param name="binaryData">Binary smart packet array of bytes</param>
        public SmartPacket(byte[] binaryData)
        {
            try
            {
                smartPacket = new CCFileManager();
                smartPacket.ReadBytes(binaryData);
            }
            catch
            {
                smartPacket = null;
            }
        }

        /// <summary>
        /// Constructor SmartPacket
        /// </summary>
        /// <param name="filename">Filename to open and load</param>
        public SmartPacket(string filename) : this(File.ReadAllBytes(filename)) { }

        /// <summary>
        /// Try to all information about commissioning from smart packet file
        /// </summary>
        /// <returns>Commissioning informations</returns>
        public CommissioningInfo TryGetCommissioningInfo()
        {
            CommissioningInfo commissioningInfo = new CommissioningInfo();

            try
            {
                // Get commissioning block
                CCBlock commissioningBlock = smartPacket.GetBlock(955, 1);

                if (commissioningBlock != null)
                {
                    // Load decompressed commissioning data
                    byte[] compressedData = CompressionHeader.Decompress(commissioningBlock.Data);
                    if (compressedData != null && commissioningBlock.Data.Length > 0)
                    {
                        commissioningInfo = CommissioningInfo.Load(compressedData);
                    }
                }
            }
            catch
            {
                // Just ignore
            }

            return commissioningInfo;
        }

        /// <summary>
        /// Gets fw informations inside smart packet
        /// </summary>
        /// <param name="binType">Block type</param>
        /// <param name="binaryFileInfo">Binary informations</param>
        /// <returns>Indicate whether binary is missing/unknown/invalid</returns>
        public SmartPacketBinaryStatus TryGetBinaryInfo(SmartPacketBinary binType, BinarySignatureInfo signature, out BinaryFileInfo binaryFileInfo)
        {
            binaryFileInfo = null;

            CCBlock[] blocks = GetBlocks(binType);
            if (blocks.Length == 0)
            {
                return SmartPacketBinaryStatus.NotPresent;
            }

            Dictionary<BinaryFileInfo, CCBlock> binary = blocks.ToDictionary(key => new BinaryFileInfo(key.Data));
            if (!binary.Keys.Any(item => item.IsValid))
            {
                return SmartPacketBinaryStatus.Unknown;
            }

            binaryFileInfo = binary.Keys.FirstOrDefault(item => item.IsCompatible(signature));

            if (binaryFileInfo == null)
            {
                return SmartPacketBinaryStatus.Invalid;
            }

            // If it not set yet and is multi CPU
            if (IsMultiCore == false)
            {
                IsMultiCore = binary.Count() > 1;
            }

            foreach (var item in binary)
            {
                if (item.Key != binaryFileInfo)
                {
                    smartPacket.RemoveBlock(item.Value);
                }
            }

            return SmartPacketBinaryStatus.Present;
        }

        /// <summary>
        /// Get FW version
        /// </summary>
        /// <param name="binType">Firmware type</param>
        /// <param name="version">FW version</param>
        public SmartPacketBinaryStatus TryGetBinVersion(SmartPacketBinary binType, BinarySignatureInfo signature, out int version)
        {
            version = 0;

            if (TryGetBinaryInfo(binType, signature, out BinaryFileInfo binaryFileInfo) == SmartPacketBinaryStatus.Present)
            {
                version = binaryFileInfo.Version;
                return SmartPacketBinaryStatus.Present;
            }

            return SmartPacketBinaryStatus.NotPresent;
        }

        /// <summary>
        /// Updates fw
        /// </summary>
        /// <param name="binData">BIN file charged to memory as an array of bytes</param>
        public bool AddFwOrBoot(byte[] binData)
        {
            // Try to load binary informations
            BinaryFileInfo binaryInfo = new BinaryFileInfo(binData);
            if (!binaryInfo.IsValid)
            {
                return false;
            }

            // Smart Packet content
            SmartPacketBinary block;

            // Gets the block
            switch (binaryInfo.SignatureInfo.Type)
            {
                case BinaryType.Boot:
                    block = SmartPacketBinary.Boot;
                    break;
                case BinaryType.OS:
                    block = SmartPacketBinary.Firmware;
                    break;
                default:
                    /* Something went really wrong... */
                    return false;
            }

            if (TryGetBinVersion(block, binaryInfo.SignatureInfo, out int version) == SmartPacketBinaryStatus.Present)
            {
                // Version equals? Do not need to update Smart packet
                if (binaryInfo.Version == version)
                {
                    return true;
                }

                // Gets block to be removed
                var existingFirmware = GetBlocks(block).First();

                // Remove fw block
                smartPacket.RemoveBlock(existingFirmware);
            }

            // Updates smart packet
            smartPacket.AddBlock(NewBlock(block, binData));

            return true;
        }

        /// <summary>
        /// Removes fw and/or boot from smart packet, if it exists
        /// </summary>
        /// <param name="binary">Firmware types</param>
        public SmartPacket ExtractFwBoot(SmartPacketBinary binary)
        {
            SmartPacket updateSP = new SmartPacket();

            if (binary.HasFlag(SmartPacketBinary.Boot))
            {
                CCBlock[] binBlocks = GetBlocks(SmartPacketBinary.Boot);
                if (binBlocks.Length == 1)
                {
                    //Copy block to update smart packet
                    // Add the new firmware
                    if (updateSP.AddFwOrBoot(binBlocks[0].Data))
                    {
                        smartPacket.RemoveBlock(binBlocks[0]);
                    }
                }
            }

            if (binary.HasFlag(SmartPacketBinary.Firmware))
            {
                CCBlock[] binBlocks = GetBlocks(SmartPacketBinary.Firmware);
                if (binBlocks.Length == 1)
                {
                    //Copy block to update smart packet
                    // Add the new firmware
                    if (updateSP.AddFwOrBoot(binBlocks[0].Data))
                    {
                        smartPacket.RemoveBlock(binBlocks[0]);
                    }
                }
            }

            if (updateSP.Content == SmartPacketBinary.None)
            {
                return null;
            }

            return updateSP;
        }

        /// <summary>
        /// Removes fw and/or boot from smart packet, if it exists
        /// </summary>
        /// <param name="binType">Firmware types</param>
        public void Remove(SmartPacketBinary binType)
        {
            foreach (CCBlock block in GetBlocks(binType))
            {
                // Remove block
                smartPacket.RemoveBlock(block);
            }
        }

        /// <summary>
        /// Save smart packet to file
        /// </summary>
        /// <param name="filename">Filename to save</param>
        /// <returns>Filename duplicate exception</returns>
        public string Save(string filename)
        {
            smartPacket.FileName = filename;
            return smartPacket.SaveFile(OutputType.DuplicateException);
        }

        /// <summary>
        /// Save smart packet to array of bytes
        /// </summary>
        /// <param name="output">Binary output data (it can be null on fail)</param>
        /// <returns>Filename duplicate exception</returns>
        public string TryGetBytes(out byte[] output)
        {
            return smartPacket.Save(out output);
        }

        // Helpers methods
        private CCBlock NewBlock(SmartPacketBinary binType, byte[] data)
        {
            switch (binType)
            {
                case SmartPacketBinary.Firmware:
                    return new CCBlock(5, 0, data);
                case SmartPacketBinary.Boot:
                    return new CCBlock(176, 0, data);
                default:
                    return null;
            }
        }

        private CCBlock[] GetBlocks(SmartPacketBinary binType)
        {
            switch (binType)
            {
                case SmartPacketBinary.Firmware:
                    return smartPacket.GetBlocks(5);
                case SmartPacketBinary.Boot:
                    return smartPacket.GetBlocks(176);
                default:
                    return new CCBlock[0];
            }
        }
    }
}
