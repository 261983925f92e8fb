/*
 * Collects bootloader and firmware binaries plus at most one application file, checks them against
 * the target descriptions from TargetsInfoManager, and packs them into one CC file. AddBinary and
 * RemoveBinary edit the two binary lists and the application pair (applicationInfo and
 * application), and Validate reads all of them. Validate builds a readable report, returns whether
 * the set is usable and refills CompatibleTargets. BuildBox calls Validate first and writes blocks
 * only when it passes, so each edit is checked again at build time.
 */
using Zalmerio.CCFile;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ObvaVex.Targeting.BusinessModels
{
    /// <summary>
    /// Encapsulates all the targets with the same product ID and allows to extend with multiple bootloaders or firmwares.
    /// </summary>
    public class SystemUpdate : ValidationEntity
    {
        #region Private Members

        /// <summary>
        /// Resolved from the IoC container when the instance is created; it supplies the known
        /// targets and their signatures.
        /// </summary>
        private readonly TargetsInfoManager targetsInfoManager = IoC.Instance.Resolve<TargetsInfoManager>();

        /// <summary>
        /// Firmware binaries in the order added; duplicates are accepted here and are only reported
        /// by Validate.
        /// </summary>
        private readonly List<BinaryFileInfo> osInfos = new List<BinaryFileInfo>();

        private readonly List<BinaryFileInfo> bootInfos = new List<BinaryFileInfo>();

        /// <summary>
        /// Cleared at the start of each Validate and refilled only when validation reaches the
        /// compatibility step, so after an early failure it stays empty.
        /// </summary>
        private readonly List<TargetInfo> compatibleTargets = new List<TargetInfo>();

        /// <summary>
        /// Application information
        /// </summary>
        private ApplicationInfo applicationInfo;

        /// <summary>
        /// The parsed application CC file. GetApplicationInfo and RemoveBinary keep it non-null
        /// exactly when applicationInfo is non-null, which Validate relies on when it reads
        /// application.FileName.
        /// </summary>
        private CCFileManager application;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a list with all the information of the firmware.
        /// </summary>
        public IEnumerable<BinaryFileInfo> OSInfos => osInfos;

        /// <summary>
        /// Gets a list with all the information of the bootloader.
        /// </summary>
        public IEnumerable<BinaryFileInfo> BootInfos => bootInfos;

        /// <summary>
        /// Gets the application file information
        /// </summary>
        public ApplicationInfo ApplicationInfo => applicationInfo;

        /// <summary>
        /// Gets the targets found compatible by the last validation.
        /// </summary>
        public IEnumerable<TargetInfo> CompatibleTargets => compatibleTargets;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public SystemUpdate()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds a boxfile, if the operation succeeds return null o'herwise returns the error message.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string BuildBox(string fileName)
        {
            // The manager is created before validation, but nothing is written unless Validate
            // passes and SaveFile is reached.
            CCFileManager ccFileManager = new CCFileManager() { FileName = fileName };

            // A failed validation returns its whole report as the error text. Since Validate also
            // fails when either the boot or the OS list is empty, an application alone cannot be
            // built.
            if (!Validate(out string message))
                return message;

            if (BootInfos.TryGetBinaries(out var binaries))
            {
                for (int i = 0; i < binaries.Count; i++)
                {
                    // Bootloaders go in as block code 0xb0, indexed by their position, so the
                    // first binary gets index 0, the second index 1, and so on.
                    CCBlock block = new CCBlock(0xb0, (short)i, binaries[i]);
                    ccFileManager.AddBlock(block);
                }
            }

            if (OSInfos.TryGetBinaries(out var osBinaries))
            {
                for (int i = 0; i < osBinaries.Count; i++)
                {
                    // Firmwares use block code 0x05 with the same position-based index as the
                    // bootloaders.
                    CCBlock block = new CCBlock(0x05, (short)i, osBinaries[i]);
                    ccFileManager.AddBlock(block);
                }
            }

            if (this.application != null)
            {
                // Application blocks are copied after the separate binaries, so the file order is
                // boot, OS, then application.
                foreach (CCBlock block in this.application.Blocks)
                {
                    switch(block.Code)
                    {
                        // An OS block taken from the application is kept only when AreValid
                        // reports false for the added firmwares. Otherwise the separately added
                        // firmware blocks take its place.
                        case 0x05:
                            if (!OSInfos.AreValid())
                                ccFileManager.AddBlock(block);
                            break;
                        // The same rule applies to boot blocks: the application's copy is kept
                        // only when AreValid is false for the added bootloaders.
                        case 0xb0:
                            if (!BootInfos.AreValid())
                                ccFileManager.AddBlock(block);
                            break;
                        default:
                            ccFileManager.AddBlock(block);
                            break;
                    }
                }
            }

            // This is reached only when Validate passed but no block was collected.
            if (ccFileManager.BlocksCount == 0)
                return TargetingStrings.SysUpdateFileNothingToDo;

            ccFileManager.Verify = VerifyMode.Crc;
            // CRC verification is set before saving, and whatever SaveFile returns becomes the
            // result of BuildBox.
            return ccFileManager.SaveFile();
        }

        /// <summary>
        /// Checks if the specified bootloader is compatible whith the specified target model.
        /// </summary>
        public bool BootIsCompatible(BinaryFileInfo binaryFileInfo, int familyID, int modelID)
        {
            // Wraps the single binary in an array so it follows the same rules as a list: it must
            // validate as a bootloader and its signature must be among the model's boot
            // signatures.
            return BinariesAreCompatible(new BinaryFileInfo[] { binaryFileInfo }, BinaryType.Boot, familyID, modelID);
        }

        /// <summary>
        /// Checks if the specified firmware is compatible with the specified model,
        /// </summary>
        public bool OsIsCompatible(BinaryFileInfo binaryFileInfo, int familyID, int modelID)
        {
            return BinariesAreCompatible(new BinaryFileInfo[] { binaryFileInfo }, BinaryType.OS, familyID, modelID);
        }

        /// <summary>
        /// Checks if the firmwares are compatible with the specified model,
        /// </summary>
        public bool OSsAreCompatible(int familyID, int modelID)
        {
            // Fails when no firmware was added, because BinariesAreCompatible rejects an empty
            // sequence.
            return BinariesAreCompatible(this.OSInfos, BinaryType.OS, familyID, modelID);
        }

        /// <summary>
        /// Checks if the bootloaders are compatible with the specified model,
        /// </summary>
        public bool BootsAreCompatible(int familyID, int modelID)
        {
            return BinariesAreCompatible(this.BootInfos, BinaryType.Boot, familyID, modelID);
        }

        /// <summary>
        /// Adds a binary to the update. In application case only one should exist i.e. the new one overrides the previous one if needed.
        /// </summary>
        /// <param name="osOrBoot"></param>
        /// <param name="filePath"></param>
        public bool AddBinary(BinaryType osOrBoot, string filePath)
        {
            // OS and Boot files are appended with no check. The App case replaces any earlier
            // application, and a file that fails to load also discards the earlier one, because
            // GetApplicationInfo clears application and the null result is stored.
            switch (osOrBoot)
            {
                case BinaryType.OS:
                    this.osInfos.Add(new BinaryFileInfo(filePath));
                    break;
                case BinaryType.Boot:
                    this.bootInfos.Add(new BinaryFileInfo(filePath));
                    break;
                case BinaryType.App:
                    this.applicationInfo = GetApplicationInfo(filePath);
                    if (this.applicationInfo == null)
                        return false;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a binary to the update.
        /// </summary>
        /// <param name="osOrBoot"></param>
        /// <param name="filePath"></param>
        public bool RemoveBinary(BinaryType osOrBoot, string filePath = null)
        {
            // For OS and Boot, only the first entry with an equal path is removed, and the method
            // returns true even when none matched. For App, the filePath argument is ignored and
            // both application fields are cleared together.
            switch (osOrBoot)
            {
                case BinaryType.OS:
                    var os = this.osInfos.FirstOrDefault(item => item.FilePath.Equals(filePath));
                    if (os != null)
                        this.osInfos.Remove(os);
                    break;
                case BinaryType.Boot:
                    var boot = this.bootInfos.FirstOrDefault(item => item.FilePath.Equals(filePath));
                    if (boot != null)
                        this.bootInfos.Remove(boot);
                    break;
                case BinaryType.App:
                    this.applicationInfo = null;
                    this.application = null;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Validates if all required binaries are present. The output is the full description of the update.
        /// </summary>
        public bool Validate(out string output)
        {
            // Check if every boot binaries are OK
            TextBuilder outputBuilder = new TextBuilder();
            bool bootErrors = false, osErrors = false;
            // Cleared first so CompatibleTargets reflects only this run.
            this.compatibleTargets.Clear();

            // With neither bootloaders nor firmwares the report holds a single line. An added
            // application does not change this outcome.
            if (bootInfos.Count == 0 && osInfos.Count == 0)
            {
                outputBuilder.AppendLine(TargetingStrings.SysUpdateFileNothingToDo);
                output = outputBuilder.ToString();
                return false;
            }

            // Validate BOOT files
            if (bootInfos.Count == 0)
                outputBuilder.AppendLine(TargetingStrings.SysUpdateFileBootNotCreated);

            // Each bootloader is validated in place, and its Error is read afterwards. A valid
            // entry prints version, short date, either Debug or a hexadecimal CRC, and size; for
            // example, CRC 6699 prints as Release CRC:0x1A2B.
            bootInfos.ForEach(item =>
            {
                outputBuilder.AppendLine("• " + Path.GetFileName(item.FilePath) + ":");
                outputBuilder.Indent();
                item.Validate(BinaryType.Boot);
                if (item.Error != BinaryFileInfoError.None)
                {
                    // User friendly validation
                    outputBuilder.AppendLine(TargetingStrings.ErrorBootloaderIsNotValid);
                    bootErrors = true;
                }
                else
                {
                    string[] nameValue = new string[] { BinaryFileInfo.FormatVersion(item.Version), item.Date.ToShortDateString(), (item.IsDebug ? "Debug" : string.Format("Release CRC:0x{0:X}", item.Crc)), string.Format(TargetingStrings.SysUpdateFileSize_0, item.Length) };
                    outputBuilder.AppendLine(TargetingStrings.SysUpdateFileBootloader + " v" + string.Join(" ", nameValue));
                }
                outputBuilder.Outdent();
            });

            outputBuilder.AppendLine();

            // The duplicate check runs only when every bootloader passed its own validation.
            if (!bootErrors)
            {
                // Another validation - Is there any boot multiples
                var bootGroups = bootInfos.GroupBy(item => item.SignatureInfo.Value).ToList();

                if (bootGroups.Count != bootInfos.Count)
                {
                    bootGroups.Where(item => item.Count() > 1).ForEach(group => 
                    {
                        outputBuilder.AppendLine(string.Join(", ", group.Select(item => Path.GetFileName(item.FilePath) + " v." + BinaryFileInfo.FormatVersion(item.Version))) + ": " + TargetingStrings.CannotAddMultipleVersionsOfTheSameFirmware);
                    });
                    bootErrors = true;
                    outputBuilder.AppendLine();
                }
            }

            // Validate OS files
            if (osInfos.Count == 0)
                outputBuilder.AppendLine(TargetingStrings.SysUpdateFileOSNotCreated);

            // Firmwares get the same per-file report and error flag as the bootloaders.
            osInfos.ForEach(item =>
            {
                outputBuilder.AppendLine("• " + Path.GetFileName(item.FilePath) + ":");
                outputBuilder.Indent();
                item.Validate(BinaryType.OS);
                if (item.Error != BinaryFileInfoError.None)
                {
                    // User friendly validation
                    outputBuilder.AppendLine(TargetingStrings.ErrorFirmwareIsNotValid);
                    osErrors = true;
                }
                else
                {
                    string[] nameValue = new string[] { BinaryFileInfo.FormatVersion(item.Version), item.Date.ToShortDateString(), (item.IsDebug ? "Debug" : string.Format("Release CRC:0x{0:X}", item.Crc)), string.Format(TargetingStrings.SysUpdateFileSize_0, item.Length) };
                    outputBuilder.AppendLine(TargetingStrings.SysUpdateFileOS + " v" + string.Join(" ", nameValue));
                }
                outputBuilder.Outdent();
            });

            outputBuilder.AppendLine();

            if (!osErrors)
            {
                // Another validation - Is there any OS multiples
                var osGroups = osInfos.GroupBy(item => item.SignatureInfo.Value).ToList();

                if (osGroups.Count != osInfos.Count)
                {
                    osGroups.Where(item => item.Count() > 1).ForEach(group =>
                    {
                        outputBuilder.AppendLine(string.Join(", ", group.Select(item => Path.GetFileName(item.FilePath) + " v." + BinaryFileInfo.FormatVersion(item.Version))) + ": " + TargetingStrings.CannotAddMultipleVersionsOfTheSameFirmware);
                    });
                    osErrors = true;
                    outputBuilder.AppendLine();
                }
            }

            // Validate applications
            if (this.ApplicationInfo != null)
            {
                outputBuilder.AppendLine("• " + TargetingStrings.SysUpdateFileApp + ":");
                outputBuilder.Indent();
                outputBuilder.AppendLine(
                    string.Format(
                        "{0} v{1} {2} {3}", 
                        this.ApplicationInfo.Name,
                        this.ApplicationInfo.Version,
                        string.Format("CRC:0x{0:X}", this.ApplicationInfo.Crc),
                        string.Format(TargetingStrings.SysUpdateFileSize_0, new FileInfo(application.FileName).Length)
                        )
                 );
                outputBuilder.Outdent();
            }
            else
                outputBuilder.AppendLine(TargetingStrings.SysUpdateFileAppNotCreated);

            // Per-file and duplicate errors stop the run before any target lookup, so the report
            // ends with the application section.
            if (bootErrors || osErrors)
            {
                output = outputBuilder.ToString();
                return false;
            }

            outputBuilder.AppendLine();

            // Find compatible targets
            if (!TryGetCompatibleTargets(this.BootInfos, out var bootCompatibleTargets) || !TryGetCompatibleTargets(this.OSInfos, out var osCompatibleTargets))
            {
                outputBuilder.AppendLine(TargetingStrings.NoCompatibleDevicesFoundForSelectedBinaries);
                output = outputBuilder.ToString();
                return false;
            }

            // Union removes duplicates by TargetInfo equality, so a target matched by both a boot
            // and an OS binary is checked once per pass.
            var targets = bootCompatibleTargets.Union(osCompatibleTargets);

            List<TargetInfo> missingOsTargets = new List<TargetInfo>();
            List<TargetInfo> missingBootTargets = new List<TargetInfo>();

            // Check OS with Bootloader (X-bootloader requires X-firmware)
            bootInfos.ForEach(info =>
            {
                // For each bootloader, every target listing its signature must also get the
                // firmware for the same core. For example, a target with boot B1 and OS O1 on core
                // 0 lands in missingOsTargets when B1 was added but O1 was not. First expects that
                // OS signature to exist and throws if the target lists none for that core.
                targets.Where(item => item.Identity.Signatures.Any(signature => signature.Sign == info.SignatureInfo.Value)).ForEach(target =>
                {
                    var bootSignature = target.Identity.Signatures.First(signature => signature.Sign == info.SignatureInfo.Value);
                    var osSignature = target.Identity.Signatures.First(signature => signature.Type == BinaryType.OS && signature.Core == bootSignature.Core);
                    if (!this.osInfos.Any(osInfo => osInfo.SignatureInfo.Value == osSignature.Sign))
                        missingOsTargets.Add(target);
                });
            });

            // Check Bootloader with OS (X-firmware requires X-bootloader)
            osInfos.ForEach(info =>
            {
                // This is the mirror check: every matched firmware needs the bootloader signature
                // of the same core among the added bootloaders.
                targets.Where(item => item.Identity.Signatures.Any(signature => signature.Sign == info.SignatureInfo.Value)).ForEach(target =>
                {
                    var osSignature = target.Identity.Signatures.First(signature => signature.Sign == info.SignatureInfo.Value);
                    var bootSignature = target.Identity.Signatures.First(signature => signature.Type == BinaryType.Boot && signature.Core == osSignature.Core);
                    if (!this.bootInfos.Any(bootInfo => bootInfo.SignatureInfo.Value == bootSignature.Sign))
                        missingBootTargets.Add(target);
                });
            });

            bool checkErrors = false;

            // Both missing lists are reported before failing, so one run names every device that
            // lacks a half of its pair.
            if (missingBootTargets.Count > 0)
            {
                outputBuilder.AppendLine(string.Format(TargetingStrings.MissingBootForDevices, string.Join(", ", missingBootTargets.Select(item => item.ProductName))));
                checkErrors = true;
            }

            if (missingOsTargets.Count > 0)
            {
                outputBuilder.AppendLine(string.Format(TargetingStrings.MissingFirmwareForDevices, string.Join(", ", missingOsTargets.Select(item => item.ProductName))));
                checkErrors = true;
            }

            if (checkErrors)
            {
                output = outputBuilder.ToString();
                return false;
            }

            // This local list collects targets that pass the application checks, and is copied
            // into the field only after the loop.
            List<TargetInfo> compatibleTargets = new List<TargetInfo>();
            outputBuilder.AppendLine(TargetingStrings.CompatibleDevices);
            outputBuilder.Indent();
            // Check App requirements
            if (this.ApplicationInfo != null)
            {
                FileInfo fileInfo = new FileInfo(application.FileName);
                // Read once outside the loop. When the block is absent, only the file-size check
                // below applies.
                CCBlock applicationSizesBlock = application.GetBlock(0x3bd, 1); // get machine required FLASH and RAM memory
                targets.ForEach(targetInfo =>
                {
                    var applicationSizesInfo = new ApplicationSizesInfo(targetInfo);

                    List<string> reasons = new List<string>();
                    // The first reason applies when the application's size requirements exceed
                    // what the target offers, according to ApplicationSizesInfo.GreaterThan.
                    if (applicationSizesBlock != null && new ApplicationSizesInfo(applicationSizesBlock.Data).GreaterThan(applicationSizesInfo, out _))
                        reasons.Add(TargetingStrings.TargetNotSuitable);

                    // The second reason applies when the whole application file is larger than the
                    // target's Rom value. A target with any reason is still listed, with its
                    // reasons, but is not counted as compatible.
                    if (fileInfo.Exists && fileInfo.Length > applicationSizesInfo.Rom)
                        reasons.Add(TargetingStrings.FileSizeExceedsDeviceMemory);

                    if (reasons.Count == 0)
                    {
                        compatibleTargets.Add(targetInfo);
                        outputBuilder.AppendLine("• " + targetInfo.ProductName);
                    }
                    else
                    {
                        outputBuilder.AppendLine("• " + targetInfo.ProductName + ": " + string.Join(", ", reasons));
                    }
                });
                
            }
            else
            {
                // nothing to validate
                compatibleTargets.AddRange(targets);
                compatibleTargets.ForEach(item => outputBuilder.AppendLine("• " + item.ProductName));
            }
            outputBuilder.Outdent();

            this.compatibleTargets.AddRange(compatibleTargets);

            output = outputBuilder.ToString();

            // The report is already complete here, so callers get the full text even when the
            // result is false.
            if (this.compatibleTargets.Count == 0)
                return false;

            // Each firmware must match at least one compatible target. For example, if the
            // application filtered out the only device that uses one added firmware, validation
            // fails.
            foreach(var binaryInfo in osInfos)
            {
                if (!compatibleTargets.Any(item => item.Identity.Signatures.Any(signature => signature.Sign == binaryInfo.SignatureInfo.Value)))
                    return false;
            }

            return true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A target matches when any of its signatures agrees with some binary in both Type and
        /// Value. An empty input or no match returns false.
        /// </summary>
        private bool TryGetCompatibleTargets(IEnumerable<BinaryFileInfo> binaryFileInfos, out TargetInfo[] targetsInfo)
        {
            if (binaryFileInfos.Count() == 0)
            {
                targetsInfo = Array.Empty<TargetInfo>();
                return false;
            }

            var targets = targetsInfoManager.GetTargetsInfo();
            List<TargetInfo> result = new List<TargetInfo>();

            foreach (var target in targets)
            {
                if (target.Identity.Signatures.Any(targetSignature => binaryFileInfos.Any(binary => binary.SignatureInfo.Type == targetSignature.Type && binary.SignatureInfo.Value == targetSignature.Sign)))
                    result.Add(target);
            }

            targetsInfo = result.ToArray();
            return targetsInfo.Length != 0;
        }

        /// <summary>
        /// Returns false at the first binary that fails validation or whose signature value is not
        /// among the family and model signatures for that binary type. GetSignatures is called
        /// again for each binary.
        /// </summary>
        private bool BinariesAreCompatible(IEnumerable<BinaryFileInfo> binaryFileInfos, BinaryType binaryType, int familyID, int modelID)
        {
            if (binaryFileInfos.Count() == 0)
                return false;

            // Is every binary OK ?
            foreach (var binaryFileInfo in binaryFileInfos)
            {
                if (binaryFileInfo.Validate(binaryType) != BinaryFileInfoError.None)
                    return false;

                var signatures = targetsInfoManager.GetSignatures(familyID, modelID, binaryType);
                if (signatures == null || !signatures.Any(item => item.Sign.Equals(binaryFileInfo.SignatureInfo.Value)))
                    return false;
            }
            return true;
        }

        private ApplicationInfo GetApplicationInfo(string filePath)
        {
            // Assigned before reading so ReadFile fills the field. A read error clears it again
            // and yields null.
            this.application = new CCFileManager();
            try
            {
                this.application.ReadFile(filePath);
            }
            catch
            {
                this.application = null;
                return null;
            }
            // Application details come from block code 955, index 1. The block is decompressed and
            // loaded as commissioning data.
            var result = application.GetBlock(955, 1);
            if (result != null)
            {
                byte[] uncompressedData = CompressionHeader.Decompress(result.Data);
                // Both the decompressed result and non-empty block data are required. Otherwise
                // the method falls through and drops the loaded file, keeping the two application
                // fields paired.
                if (uncompressedData != null && result.Data.Length > 0)
                {
                    var commissioning = CommissioningInfo.Load(uncompressedData);
                    return commissioning.Info;
                }
            }

            application = null;
            return null;
        }
        #endregion


    }
}
