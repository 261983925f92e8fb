/*
 * Lets the user check a saved configuration against a device and pick a .pack file that holds the
 * binaries the device still needs before applying it. The constructor shows the configuration's
 * application, firmware and bootloader versions. Choosing a file runs UpdateStatus, which works
 * out which binaries must be downloaded, opens the pack as a SmartPacket and checks each needed
 * binary against the configuration. Apply reads the need flags and the Packet that UpdateStatus
 * leaves behind, so a file has to be chosen before Apply does more than clear the packet. Apply
 * then drops boot and firmware entries that are not needed and closes with an Ok result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.ViewModels
{
    public class ApplyCloneConfigurationViewModel : BaseDialogViewModel
    {
        #region Fields

        /// <summary>
        /// Set only by UpdateStatus and read by Apply. All three stay false until a pack file has
        /// been chosen, so an Apply before that treats nothing as needed.
        /// </summary>
        private bool appNeeded, fwNeeded, bootNeeded;
        /// <summary>
        /// UpdateStatus uses this target and core to build the OS and Boot signatures that pick the
        /// matching firmware and bootloader entries inside the packet.
        /// </summary>
        private TargetInfo targetInfo;
        private byte? core;

        #endregion

        #region Properties

        /// <summary>
        /// Setting this refills ConfigApp, ConfigFw and ConfigBoot from its Info, so a null
        /// configuration throws here, including when the constructor assigns it.
        /// </summary>
        public Configuration Configuration
        {
            get { return configuration; }
            set
            {
                SetProperty(ref configuration, value);
                UpdateConfigInfo();
            }
        }
        private Configuration configuration;

        public DevVer DeviceVersion { get; set; }
        public ApplicationInfo DeviceAppInfo { get; set; }

        public string PackPath
        {
            get { return packPath; }
            set { SetProperty(ref packPath, value); }
        }
        private string packPath;

        public string ConfigApp
        {
            get { return configApp; }
            set { SetProperty(ref configApp, value); }
        }
        private string configApp;

        public string ConfigFw
        {
            get { return configFw; }
            set { SetProperty(ref configFw, value); }
        }
        private string configFw;

        public string ConfigBoot
        {
            get { return configBoot; }
            set { SetProperty(ref configBoot, value); }
        }
        private string configBoot;

        public bool StatusApp
        {
            get { return statusApp; }
            set { SetProperty(ref statusApp, value); }
        }
        private bool statusApp;

        public bool StatusFw
        {
            get { return statusFw; }
            set { SetProperty(ref statusFw, value); }
        }
        private bool statusFw;

        public bool StatusBoot
        {
            get { return statusBoot; }
            set { SetProperty(ref statusBoot, value); }
        }
        private bool statusBoot;

        public bool CanApply
        {
            get { return canApply; }
            set { SetProperty(ref canApply, value); }
        }
        private bool canApply;

        public bool DetailsVisible
        {
            get { return detailsVisible; }
            private set { SetProperty(ref detailsVisible, value); }
        }
        private bool detailsVisible;

        /// <summary>
        /// Loaded from PackPath by UpdateStatus and trimmed by Apply. After Apply it is null when
        /// no binary was needed; otherwise it keeps no Boot or Firmware entry that was not needed.
        /// </summary>
        public SmartPacket Packet { get; private set; }

        public ICommand CmdChoosePath
        {
            get
            {
                return cmdChoosePath
                    ?? (cmdChoosePath = new DelegateCommand(ChoosePath));
            }
        }
        private ICommand cmdChoosePath;

        public ICommand CmdApply
        {
            get { return cmdApply ?? (cmdApply = new DelegateCommand(Apply)); }
        }
        private ICommand cmdApply;

        #endregion

        /// <summary>
        /// Configuration is assigned through its property so the displayed versions are filled at
        /// once. The three status flags and CanApply keep their default false until a pack file is
        /// chosen.
        /// </summary>
        public ApplyCloneConfigurationViewModel(Configuration configuration, DevVer deviceVersion, ApplicationInfo deviceAppInfo, TargetInfo target, byte? core)
        {
            Configuration = configuration;
            DeviceVersion = deviceVersion;
            DeviceAppInfo = deviceAppInfo;
            this.targetInfo = target;
            this.core = core;
        }

        #region Private Methods

        private void ChoosePath()
        {
            var formats = new Tuple<string, string>[]
            {
                new Tuple<string, string>(".pack", CommissioningStrings.DownloadSmartPacketSmartPacketFiles),
            };

            string[] paths = DialogService.BrowseFile(new DialogFileSettings(
                CommissioningStrings.ApplyCloneCfgSelectFile,
                null, ".pack", formats, null, false));

            // A cancelled dialog (null) or any result other than exactly one path leaves the
            // previous PackPath and statuses untouched.
            if (paths != null && paths.Length == 1)
            {
                this.PackPath = paths[0];
                UpdateStatus();
            }
        }

        private void UpdateConfigInfo()
        {
            this.ConfigApp = Configuration.Info.Name + " (" + Configuration.Info.Version + ")";
            this.ConfigFw = Configuration.Info.FirmwareVersion;
            this.ConfigBoot = Configuration.Info.BootloaderVersion;
        }

        /// <summary>
        /// Every status starts at true, so a binary that is not needed never blocks applying, and
        /// only binaries that NeedBinaryDownload reports as needed are checked. Example: only
        /// firmware is needed, the pack opens, but it has no Ok firmware entry for the target's OS
        /// signature. StatusApp and StatusBoot stay true, StatusFw becomes false and CanApply ends
        /// false. When nothing is needed, the pack is not opened and CanApply is true.
        /// </summary>
        private void UpdateStatus()
        {
            this.StatusApp = true;
            this.StatusFw = true;
            this.StatusBoot = true;

            appNeeded = ConfigurationManager.NeedBinaryDownload(ConfigurationManager.BinTypes.App, Configuration.Info, DeviceAppInfo, DeviceVersion);
            fwNeeded = ConfigurationManager.NeedBinaryDownload(ConfigurationManager.BinTypes.Fw, Configuration.Info, DeviceAppInfo, DeviceVersion);
            bootNeeded = ConfigurationManager.NeedBinaryDownload(ConfigurationManager.BinTypes.Boot, Configuration.Info, DeviceAppInfo, DeviceVersion);

            // When nothing is needed, Packet keeps whatever value it had before.
            if (appNeeded || fwNeeded || bootNeeded)
            {
                this.DetailsVisible = true;

                this.Packet = new SmartPacket(this.PackPath);
                // IsOk is compared with true explicitly; any other value goes to the else branch,
                // which fails exactly the needed binaries.
                if (this.Packet.IsOk == true)
                {
                    if (appNeeded)
                    {
                        var commInfo = this.Packet.TryGetCommissioningInfo();
                        // The application is judged by the commissioning info stored in the pack,
                        // not by a binary entry.
                        this.StatusApp = ConfigurationManager.MatchApp(Configuration.Info, commInfo.Info);
                    }
                    if (fwNeeded)
                    {
                        // The OS signature for the given core selects which firmware entry in the
                        // pack belongs to this target.
                        var sign = targetInfo.GetSignature(BinaryType.OS, this.core);

                        // Any status other than Ok fails the firmware check. On Ok the entry's
                        // version is formatted first, and MatchFwVer then compares it with the
                        // configuration.
                        SmartPacketBinaryStatus res = Packet.TryGetBinaryInfo(SmartPacketBinary.Firmware, sign.ToBinarySignatureInfo(), out BinaryFileInfo binaryFileInfo);
                        if (res == SmartPacketBinaryStatus.Ok)
                            this.StatusFw = ConfigurationManager.MatchFwVer(Configuration.Info, BinaryFileInfo.FormatVersion(binaryFileInfo.Version));
                        else
                            this.StatusFw = false;
                    }
                    if (bootNeeded)
                    {
                        var sign = targetInfo.GetSignature(BinaryType.Boot, this.core);

                        // Same lookup as for firmware, using the Boot signature and MatchBootVer.
                        SmartPacketBinaryStatus res = Packet.TryGetBinaryInfo(SmartPacketBinary.Boot, sign.ToBinarySignatureInfo(), out BinaryFileInfo binaryFileInfo);
                        if (res == SmartPacketBinaryStatus.Ok)
                            this.StatusBoot = ConfigurationManager.MatchBootVer(Configuration.Info, BinaryFileInfo.FormatVersion(binaryFileInfo.Version));
                        else
                            this.StatusBoot = false;
                    }
                }
                else
                {
                    // The pack could not be read, so each needed binary fails and each unneeded
                    // one passes. For example, if app and boot are needed, StatusApp is false,
                    // StatusFw is true and StatusBoot is false.
                    this.StatusApp = !appNeeded;
                    this.StatusFw = !fwNeeded;
                    this.StatusBoot = !bootNeeded;
                }
            }
            this.CanApply = (this.StatusApp && this.StatusFw && this.StatusBoot);
        }

        /// <summary>
        /// Uses the need flags from the last UpdateStatus. With nothing needed, Packet is cleared.
        /// Otherwise the Boot and Firmware entries that are not needed are removed from the loaded
        /// packet, and the application part is always kept.
        /// </summary>
        private void Apply()
        {
            if (appNeeded == false && bootNeeded == false && fwNeeded == false)
            {
                this.Packet = null;
            }
            else
            {                
                // Packet is non-null here, because a need flag can only be true after UpdateStatus
                // has assigned Packet in the same run.
                if (!bootNeeded)
                    this.Packet.Remove(SmartPacketBinary.Boot);
                
                if (!fwNeeded)
                    this.Packet.Remove(SmartPacketBinary.Firmware);
            }

            // Ok is recorded before the dialog is dismissed.
            this.Result = DialogResult.Ok;
            Disappear();
        }

        #endregion
    }
}
