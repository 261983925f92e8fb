/*
 * Handles the workspace's reactions to lost links, NFC results and Modbus writes, checks device
 * firmware against a configuration, and stores configurations as files. Each connection-lost
 * handler closes the workspace with Close(true) after any error dialog, and that dialog carries a
 * troubleshooting action when verbose debugging is on. Modbus writes share
 * LastModbusWriteExecutedTime with a delayed keep-alive check, so in effect only the last write of
 * a burst triggers it. SaveLocalConfiguration writes configurations as .stclone or
 * .stconfiguration files under the personal configurations folder, SecuredData reads them back,
 * and GetAllConfigurations finds them again; the cloud and clone save paths both end in
 * SaveLocalConfiguration. Static helpers turn hex text into bytes and SV variables into parameter
 * layouts.
 */
using File2CFHelper.HighLevel.CF;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.CloudServices.Utils;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Modbus;
using ObvaVex.Modbus.Message;
using ObvaVex.Modbus.IO;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        public static string DEV_GUID { get; set; } = null;
        public static string DEV_MODEL { get; set; } = null;
        /// <summary>
        /// Static, so every MobileWorkspace instance shares it; by default it builds the connect
        /// page view model.
        /// </summary>
        public static Func<Commissioning.Mobile.ViewModels.BaseClasses.BaseMobileNavigableViewModel> LandingViewModelFactory { get; set; } = MasterPageViewModel.ConnectPageViewModelFactory;
        #region Events
        /// <summary>
        /// The payload pairs the offending Modbus message with an exception. When the payload is
        /// null, no dialog is shown, but the workspace still closes.
        /// </summary>
        private void LegacyMaster_OnConnectionLost(object sender, (IModbusMessage, Exception)? e)
        {
            if (e?.Item1 != null)
            {
                // Modbus exception replies set the high bit of the function code, so any value
                // from 0x80 up is logged as an error code, e.g. 0x83 is printed as "0x83".
                if ((int?)e?.Item1.FunctionCode >= 0x80)
                {
                    // Error Code
                    DebugLogsUtils.WriteLine($"{CommissioningStrings.Error}:{ApplicaStrings.ErrorModbusCode} 0x{e?.Item1.FunctionCode:X2}");
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings($"{ApplicaStrings.ErrorModbusCode} 0x{e?.Item1.FunctionCode:X2}", CommissioningStrings.Error, DialogMessageType.Error));
                    }
                }
            }
            // In verbose mode, the second action in the array opens the troubleshooting hints.
            // Otherwise a plain connection-lost message is shown.
            if (e.HasValue && PlatformService.IsVerboseDebugEnabled)
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, null, new Action[] { null, () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.ConnectionLostCause, TroubleshootingStrings.ConnectionLostSuggestion)) }, DialogMessageType.Error));
            }
            else if (e.HasValue)
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
            }
            // Runs on every path, including the null payload that shows nothing.
            Close(true);
        }

        private void HttpManager_ConnectionLost(object sender, string error)
        {
            DebugLogsUtils.WriteLine($"{CommissioningStrings.Error}:{error}");
            // Verbose mode shows two dialogs in turn: a generic one, then one that adds the raw
            // error text and the troubleshooting action.
            if (PlatformService.IsVerboseDebugEnabled)
            {
                DialogService.ShowMessage(new DialogMessageSettings("Unable to read all parameters.", CommissioningStrings.Error, DialogMessageType.Error));
                DialogService.ShowMessage(new DialogMessageSettings("Unable to read all parameters." + Environment.NewLine + error, CommissioningStrings.Error, new Action[] { null, () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.ConnectionLostCause, TroubleshootingStrings.ConnectionLostSuggestion)) }, DialogMessageType.Error));
            }
            else
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
            }
            Close(true);
        }

        /// <summary>
        /// Same dialog pattern as the other connection-lost handlers, but with no payload to
        /// inspect, so a dialog always appears before closing.
        /// </summary>
        private void Master_OnConnectionLost(object sender, EventArgs e)
        {
            if (PlatformService.IsVerboseDebugEnabled)
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, null, new Action[] { null, () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.ConnectionLostCause, TroubleshootingStrings.ConnectionLostSuggestion)) }, DialogMessageType.Error));

            }
            else
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
            }
            Close(true);
        }
        public void NfcService_NfcWriteCompleted(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the event handler returns at once.
            this.DialogService.ShowMessageAsync(new DialogMessageSettings(
                ApplicaStrings.WriteCompleted,
                null,
                DialogMessageType.Information), 2000);
        }
        public void NfcService_NfcReadDataCompleted(object sender, byte[] e)
        {
            // A null payload is ignored silently; any array, even an empty one, shows the message.
            if (e != null)
            {
                this.DialogService.ShowMessageAsync(new DialogMessageSettings(
                    ApplicaStrings.ReadCompleted,
                    null,
                    DialogMessageType.Information), 2000);
            }
        }
        public void Transport_WriteExecuted(object sender, ModbusWriteEventArgs e)
        {
            // Every write updates the timestamp, even when no check is scheduled, so later checks
            // measure from the newest write.
            this.LastModbusWriteExecutedTime = DateTime.Now;
            int delay = 3000;
            if (sender != null && sender is ModbusTransport && IsKeepAliveActive)
            {
                TaskUtils.DoActionDelayed(delay, () =>
                {
                    // Trace: writes at 0 ms and 1000 ms schedule checks at 3000 and 4000. The
                    // first sees only 2000 ms of quiet and skips. The second sees 3000 and sends
                    // one request.
                    if ((DateTime.Now - LastModbusWriteExecutedTime).TotalMilliseconds >= delay)
                    {
                        // Uses the slave address of the write that scheduled this check; nothing
                        // is sent when LegacyManager is null.
                        LegacyManager?.GetReportSlaveID(e.Message.SlaveAddress);
                    }
                }, nameof(Transport_WriteExecuted));
            }
        }

        private void BleChannel_RssiChanged(object sender, int? e)
        {
            // A null reading is stored as it comes.
            Rssi = e;
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Controlla che l'app o il set firmware bootloader siano corretti rispetto alla configurazione da applicare
        /// altrimenti alerta l'utente ed eventualmente chiede la sostituzione
        /// </summary>
        private async Task<bool> MatchApp(Configuration configuration)
        {
            // Src and Dst collect the before and after lines for the mismatch dialog; an entry in
            // either one means a mismatch.
            List<String> Src = new List<String>() { };
            List<String> Dst = new List<String>() { };
            if (LegacyTarget)
            {
                if (!ConfigurationManager.MatchApp(configuration.Info, this.ApplicationInfo))
                {
                    Src.Add(this.ApplicationInfo.Version);
                    Dst.Add(configuration.Info.Version);
                }
            }
            else
            {
                // On a non-legacy target without a live connection, nothing is compared, and the
                // method returns true.
                if (this.IsConnectionAlive)
                {
                    if (ConfigurationManager.NeedBinaryDownload(configuration.Info, this.ApplicationInfo, this.DeviceInfo))
                    {
                        // The entries are added in the same order to both lists, so each before
                        // line pairs with its after line: bootloader, then the device firmware
                        // version, then the application version.
                        Src.AddRange(new List<string> { $"{ApplicaStrings.Bootloader}: {this.DeviceInfo.BootloaderVersion}", $"{ApplicaStrings.FirmwareA}: {this.DeviceInfo.FirmwareVersion}", $"{ApplicaStrings.FirmwareB}: {this.ApplicationInfo.Version}" });
                        Dst.AddRange(new List<string> { $"{ApplicaStrings.Bootloader}: {configuration.Info.BootloaderVersion}", $"{ApplicaStrings.FirmwareA}: {configuration.Info.FirmwareVersion}", $"{ApplicaStrings.FirmwareB}: {configuration.Info.Version}" });
                    }
                }
            }
            // False is returned after the dialog closes, whatever it returns.
            if (Src.Count > 0)
            {
                await IoC.Instance.Resolve<IPopupService>().ConfirmChanges(ApplicaStrings.CloneMismatchingVersion, ApplicaStrings.Before, ApplicaStrings.After, Src, Dst);
                return false;
            }
            return true;
        }
        #endregion
        #region Configurations
        public Configuration LoadConfiguration(string configurationFilePath)
        {
            ConfigurationData configurationData = SecuredData<ConfigurationData>.Load(configurationFilePath);
            // Yields null when SecuredData cannot load the file; otherwise the data is bound to
            // the current Workspace.
            return (configurationData != null ? new Configuration(configurationData, Workspace) : null);
        }
        public IEnumerable<string> GetAllConfigurations()
        {
            List<string> configurations = new List<string>() { };
            List<string> paths = new List<string>() { };
            // Scans the shared configurations folder and every subdirectory of the product path,
            // each one recursively. Files placed directly in the product path itself are not
            // scanned.
            if (Directory.Exists(Paths.ConfigurationsFolder))
            {
                paths.Add(Paths.ConfigurationsFolder);
            }
            if (Directory.Exists(PersonalPaths.ProductPath))
            {
                paths.AddRange(Directory.GetDirectories(PersonalPaths.ProductPath));
            }
            foreach (string path in paths)
            {
                List<string> products = new List<string>() { };
                // This is a case-insensitive substring test, not an extension check, so
                // "Plant.STClone" matches. Each pattern walks the whole tree again.
                products.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories).Where(p => p.Contains(".stconfiguration", StringComparison.OrdinalIgnoreCase)));
                products.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories).Where(p => p.Contains(".stclone", StringComparison.OrdinalIgnoreCase)));
                configurations.AddRange(products);
            }
            return configurations;
        }

        public void RenameConfiguration(string configurationPath)
        {
            string newName = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.RenameConfiguration, CommissioningStrings.Rename, default(DialogInputType), ApplicaStrings.Name));
            // A blank or whitespace-only answer leaves the file untouched.
            if (!string.IsNullOrWhiteSpace(newName))
            {
                string newPath = configurationPath;
                try
                {
                    // The original extension is kept, e.g. "/c/Old.stclone" renamed to "New"
                    // becomes "/c/New.stclone".
                    string fileName = newName + Path.GetExtension(configurationPath);
                    newPath = configurationPath.Replace(Path.GetFileName(configurationPath), fileName);
                    File.Move(configurationPath, newPath);
                }
                catch (IOException)
                {
                    // File.Move raised an IOException, for example because the target exists. Yes
                    // calls File.Replace, which puts the source in the target's place without
                    // keeping a backup.
                    if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OverwriteConfiguration, DialogMessageType.Error, DialogButton.YesNo, buttonsTexts: new[] { ApplicaStrings.Yes, ApplicaStrings.Cancel })) == DialogResult.Yes)
                    {
                        File.Replace(configurationPath, newPath, null);
                    }
                    else
                    {
                        // The other file stays as it is; the name asked for again is saved by that rename.
                        newPath = null;
                        RenameConfiguration(configurationPath);
                    }
                }
                finally
                {
                    // Runs after a move, a replace or the declined branch. Only the first two
                    // leave newPath set, so the stored Name is rewritten to match the new file
                    // name.
                    if (newPath != null)
                    {
                        ConfigurationData data = SecuredData<ConfigurationData>.Load(newPath);
                        data.Name = newName;
                        data.Save(newPath, force: true);
                    }
                }
            }
        }

        public string SaveLocalConfiguration(Configuration configuration, string name = null)
        {
            // The NoConfiguration placeholder is never written, and both cases return null.
            if (configuration == null || configuration == WorkspaceManagerViewModel.NoConfiguration)
            {
                return null;
            }

            IFirebasePerformanceService service = IoC.Instance.Resolve<IFirebasePerformanceService>();
            if (service != null)
            {
                service.StartTrace("Perf_ConfCreate");
            }
            // The name argument overrides the configuration's own name, e.g. name "Pump" with type
            // Cloned gives "Pump.stclone".
            string fileName = (name ?? configuration.Name) + (configuration.Type == ConfigurationType.Cloned ? ".stclone" : ".stconfiguration");
            string configurationFilePath =
                PathUtils.Combine(
                    PersonalPaths.ConfigurationsFolder,
                    fileName);

            if (!Directory.Exists(PersonalPaths.ConfigurationsFolder))
            {
                Directory.CreateDirectory(PersonalPaths.ConfigurationsFolder);
            }

            // The export runs outside the try block, so its exceptions reach the caller instead of
            // turning into null.
            ConfigurationData data = Workspace.ExportConfiguration(configuration);
            try
            {
                data.Save(configurationFilePath, force: true);
                if (service != null)
                {
                    // On success, the trace is sent with the parameter count. StopTrace is called
                    // only on failure.
                    service.SendTrace(new string[] { "pribero_ConfCreate_paramsNumber" }, new string[] { configuration.Parameters.Count().ToString() });
                }
            }
            catch
            {
                if (service != null)
                {
                    service.StopTrace();
                }
                // Any failure to save, of any exception type, returns null.
                return null;
            }
            return configurationFilePath;
        }

        public void SaveCloudConfigurationRequest(string configurationName)
        {
            // Only the .stconfiguration name is checked. That matches the file
            // SaveCloudConfigurationSilent writes, because its Personal type gets that extension.
            string localFile = configurationName + ".stconfiguration";

            if (File.Exists(PathUtils.Combine(PersonalPaths.ConfigurationsFolder, localFile)))
            {
                if (DialogService.ShowMessage(new DialogMessageSettings(
                    $"{string.Format(ApplicaStrings.LocalConfigurationAlreadyExist, CommissioningStrings.Configuration.ToLower(), configurationName)}" + Environment.NewLine + $"{ApplicaStrings.ReplaceRequest}",
                    null,
                    DialogMessageType.Warning,
                    DialogButton.YesNo)) == DialogResult.No)
                {
                    // Answering No cancels before anything is saved.
                    return;
                }
            }
            LoadingOperation operationSaving = new LoadingOperation(
                ApplicaStrings.PleaseWait,
                ApplicaStrings.Saving,
                0,
                -1);
            LoadingService.ExecuteOperationAsync(operationSaving,
                () =>
                {
                    // Runs inside the loading operation; the result only chooses between the saved
                    // and failed messages.
                    var operationResult = SaveCloudConfigurationSilent(configurationName);
                    DialogService.ShowMessageAsync(new DialogMessageSettings(
                        operationResult ? ApplicaStrings.Saved : ApplicaStrings.SavingFailed,
                        null,
                        DialogMessageType.Information), 2000);
                });
        }

        public bool SaveCloudConfigurationSilent(string configurationName)
        {
            // Starts from an empty Personal configuration without Info, so only the values copied
            // next end up in the file.
            Configuration configuration = new Configuration(new ConfigurationData(configurationName)
            {
                Type = ConfigurationType.Personal,
                Parameters = Enumerable.Empty<ParameterData>().ToArray(),
                Info = null
            }, Workspace);

            CopyValuesToConfiguration(configuration, ActiveProfile.Parameters);

            // True exactly when SaveLocalConfiguration returned a path.
            return SaveLocalConfiguration(configuration) != null;
        }

        public void SaveCloneConfiguration(string path)
        {
            ParameterData[] cloneableParameters = SaveCloneableParameters();
            // An empty array passes this check, because Any is false on no items, and is then
            // caught by the length check below.
            if (cloneableParameters.Any(p => String.IsNullOrEmpty(p.Value)))
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.UnableToReadParametersRetry, ComponentsStrings.Error, DialogMessageType.Error));
                return;
            }
            if (cloneableParameters.Length == 0)
            {
                DebugLogsUtils.WriteLine($"{CommissioningStrings.Error + ":"}{CommissioningStrings.NoCloneableParametersFound}");
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.NoCloneableParametersFound, ComponentsStrings.Error, DialogMessageType.Error));
                return;
            }

            // The application info copies name, Guid, CRCs and version from the current workspace,
            // so the clone records which project it came from.
            AddConfiguration(path, cloneableParameters, new ApplicationInfo { Name = Workspace.Info.Name, Guid = Workspace.Info.Guid, Crc = Workspace.Info.Crc, CommissioningCrc = Workspace.Info.CommissioningCrc, Version = Workspace.Info.Version }, ConfigurationType.Cloned);
            UpdateClonedConfigurationBootAndFirmware(ActiveConfiguration);

            string localFile = SaveLocalConfiguration(ActiveConfiguration);
            // No saved message is shown when no configuration is active; SaveLocalConfiguration
            // returned null for it anyway.
            if (ActiveConfiguration == WorkspaceManagerViewModel.NoConfiguration) { return; }
            DialogService.ShowMessageAsync(new DialogMessageSettings(
                String.IsNullOrWhiteSpace(localFile) ? ApplicaStrings.SavingFailed : ApplicaStrings.Saved,
                null,
                DialogMessageType.Information), 2000);
        }
        public bool DeleteLocalConfiguration(string localConfigurationFilePath)
        {
            try
            {
                // File.Delete does not throw for a missing file, so a path that does not exist
                // still returns true.
                File.Delete(localConfigurationFilePath);
                return true;
            }
            catch
            {
                // Any exception, such as a locked file or a bad path, is reported as false.
                return false;
            }
        }
        #endregion
        private void ConfigurationManager_ApplyingValue(object sender, ConfigurationManager.ApplyingValueEventArgs e)
        {
            // The union value is set first, so UpdateWatchValue refreshes from the value just
            // applied.
            e.Parameter.ValueUnion = e.ValueUnion;
            e.Parameter.UpdateWatchValue();
        }
        internal static byte[] Hex2Byte(string hex)
        {
            // Takes each pair of characters at even indices, parses it as base 16, then reverses
            // the order. Example: "0A1B2C" gives {0x2C, 0x1B, 0x0A}. Odd-length input throws
            // ArgumentOutOfRangeException on the last pair, and non-hex characters throw
            // FormatException.
            return Enumerable.Range(0, hex.Length)
                 .Where(x => x % 2 == 0)
                 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                 .Reverse()
                 .ToArray();
        }
        /// <summary>
        /// Converte una variabile SVVariable in un oggetto di tipo ParameterLayoutInfo
        /// </summary>
        /// <param name="variable">Variabile SVVariable</param>
        /// <returns>oggetto ParameterLayoutInfo</returns>
        internal static ParameterLayoutInfo FromSVVariable(SVVariable variable, byte protocolNumber, byte bmsExtension)
        {
            ParameterLayoutInfo parameter = new ParameterLayoutInfo();
            parameter.Name = variable.Name;
            parameter.Offset = (uint)variable.Index;
            // BIT and BITINT map the same way; any type not listed makes the method return null.
            switch (variable.Type)
            {
                case SVVarType.BIT:
                case SVVarType.BITINT:
                    parameter.Kind = ParameterKind.BIT;
                    parameter.Bit = (uint)variable.BitPosition;
                    break;
                case SVVarType.FLOAT:
                    parameter.Kind = ParameterKind.FLOAT32;
                    // Only FLOAT sets Factor and Increment; VAR leaves them at their defaults.
                    parameter.Factor = 0.1f;
                    parameter.Increment = 0;
                    // Rounds Dimension up to whole blocks of 16, e.g. 20 gives 1 + 1 = 2, 32 gives
                    // 2, and 0 gives 0.
                    parameter.Dimension = variable.Dimension / 16 + ((variable.Dimension % 16) == 0 ? 0 : 1);
                    break;
                case SVVarType.VAR:
                    parameter.Kind = ParameterKind.FLOAT32;
                    parameter.Dimension = variable.Dimension / 16 + ((variable.Dimension % 16) == 0 ? 0 : 1);
                    // Moves the offset by protocol and bmsExtension. With Index 10: protocol 3
                    // with extension 1 gives 218, protocol 30 gives 5011, and protocol 33 with
                    // extension 0 gives 138. Any other protocol or extension leaves Offset equal
                    // to Index.
                    switch (protocolNumber)
                    {
                        case 3:
                        case 5:
                            switch (bmsExtension)
                            {
                                case 0:
                                    parameter.Offset += 128;
                                    break;
                                case 1:
                                    parameter.Offset += 208;
                                    break;
                            }
                            break;
                        case 30:
                        case 50:
                            // Offset standard
                            parameter.Offset += 5000 + 1;
                            break;
                        case 33:
                            switch (bmsExtension)
                            {
                                case 0:
                                    parameter.Offset += 128;
                                    break;
                                case 1:
                                    parameter.Offset += 5000 + 1;
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    return null;
            }
            return parameter;
        }
    }
}
