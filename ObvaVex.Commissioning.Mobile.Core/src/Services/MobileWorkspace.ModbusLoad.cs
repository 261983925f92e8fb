/*
 * Loads the commissioning workspace for a device from its Modbus report-slave-ID response. It
 * reads identity from the response's optional sections and sets product paths from them. It then
 * gets commissioning info from the device or from layout files, ensures the workspace package, and
 * merges languages and profiles before opening the workspace and starting parameter monitoring.
 * Between stages it rechecks the loading operation's cancel flag and the channel's connection, and
 * on any failure it calls Close(true) and returns. When auto-connecting, device and package calls
 * get a private cancelable operation chained to the caller's Cancelled event, so the caller's
 * progress title and message stay as they are. Elapsed times per stage are gathered and sent with
 * a performance trace at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.InternalErrors;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using File2CFHelper.HighLevel;
using File2CFHelper.HighLevel.CT;
using Pribero.Compiler.DataModel;
using Pribero.Compiler.Helpers;
using ObvaVex.CloudServices.Extensions;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Runs the whole connect sequence. The only result is side effects on this workspace:
        /// paths, CurrentCommissioningInfo, CurrentWorkspaceData, the active profile and Modbus
        /// watches. useDelay is passed to LegacyManager.Load and also sets the watch priorities.
        /// useDefaultProfile skips profile retrieval and forces the all-parameters profile. cts
        /// supplies an optional token to SetProfile. The two autoconnecting strings are used only
        /// to label the hidden log-retrieval operation. Exceptions from the body are caught, logged
        /// and shown instead of being thrown to the caller.
        /// </summary>
        public async Task Initialize(ModbusReportSlaveResponse slaveIDResponse, LoadingOperation operation = null, bool useDelay = false, bool useDefaultProfile = false,
            CancellationTokenSource cts = null, string autoconnectingOperationMessage = "", string autoconnectingOperationTitle = "")
        {
            // Resolved outside the try so that the catch block can stop the trace. It may be null,
            // so every use below is null-conditional.
            IFirebasePerformanceService performanceService = ObvaVex.IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                // The trace started here is completed by SendTrace on the success path, or ended
                // by StopTrace in the catch block.
                performanceService?.StartTrace("Perf_ConnectSteps");

                // Checked before any device traffic, so a cancel made while connecting needs no
                // Modbus exchange. Close is started without being awaited, and the method returns
                // at once.
                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }
                // A device in boot mode has no application to describe, so the firmware update
                // flow takes over and no workspace is loaded.
                if (this.LegacyManager.IsInBootMode)
                {
                    this.UpdateFirmware();
                    return;
                }

                // WriteExecuted stays subscribed during loading and is removed only near the end,
                // just before monitoring starts.
                IsKeepAliveActive = true;
                this.LegacyManager.ModbusMaster.Transport.WriteExecuted += this.Transport_WriteExecuted;
                // Reset so that the serial number and device info of a previously connected device
                // cannot carry over if no section below supplies new values.
                CurrentSerialNumber = 0;
                DeviceInfo = new DeviceInfoData() { FirmwareVersion = string.Empty, BootloaderVersion = string.Empty };
                // Default version built from the response header, for example HWCode 3,
                // MachineType 12 and FWRelease 7 give "3.12.7". An Applica section replaces it
                // with ProjectRelease, and device commissioning info may replace it again with its
                // own version.
                ProjectVersion = $"{slaveIDResponse.Data.HWCode}.{slaveIDResponse.Data.MachineType}.{slaveIDResponse.Data.FWRelease}";

                // The device must report either a legacy PJ firmware section or a v3 Applica
                // section. Without one, the product path cannot be set and the workspace cannot be
                // located. Verbose mode shows the raw reason with a quit action, and normal mode
                // shows a generic error.
                if (!slaveIDResponse.Data.OptionalSections.Any(option => option.SectionType == OptionalSectionType.v2_Legacy_PJ_Firmware || option.SectionType == OptionalSectionType.v3_Applica))
                {
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        string msg = "Unable to find a valid section type with cmd17";

                        DebugLogsUtils.WriteLine($"{CommissioningStrings.DiagnosisInfo}:{msg}");
                        // In the action array the first slot is null and the second slot closes
                        // the logs, deletes the status log file and quits the application. Every
                        // verbose-mode dialog below uses the same pattern.
                        DialogService.ShowMessage(new DialogMessageSettings(
                          $"{msg}", null,
                          new Action[] { null, new Action(() =>
                          {
                              DebugLogsUtils.CloseLogs(false);

                              // Delete agent.log file
                              this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                              Application.Current.Quit();
                          }) }));
                    }
                    else
                    {
                        DebugLogsUtils.WriteLine(ApplicaStrings.UnableToLoadWorkspace);
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }
                // The cast depends on a section tagged v2_Legacy_PJ_Firmware being a
                // LegacyPJFirmwareOptionalSection. Any other object throws InvalidCastException,
                // which the outer catch reports. Legacy devices carry no override OEM data, so the
                // override fields are set to empty.
                OptionalSection officialDataOptionalSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v2_Legacy_PJ_Firmware);
                if (officialDataOptionalSection != null)
                {
                    LegacyPJFirmwareOptionalSection officialSection = (LegacyPJFirmwareOptionalSection)officialDataOptionalSection;
                    CurrentSerialNumber = officialSection.UUIDPribero;
                    TargetOemInfo = new OemInfo
                    {
                        MachineCode = officialSection.MachineCode,
                        OemId = officialSection.OemID,
                        OV_MachineCode = string.Empty,
                        OV_OemID = Guid.Empty
                    };
                    // Both the shared and the personal path sets are pointed at the same product,
                    // so later file lookups in either one resolve to the same project version.
                    this.Paths.SetProductPath(TargetOemInfo.OemId, officialSection.ProjectID, ProjectVersion, TargetOemInfo.MachineCode);
                    this.PersonalPaths.SetProductPath(TargetOemInfo.OemId, officialSection.ProjectID, ProjectVersion, TargetOemInfo.MachineCode);
                }

                // A v3 Standard section supplies only the serial. It is read after the legacy
                // section, so its serial wins when both sections are present.
                officialDataOptionalSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v3_Standard);
                if (officialDataOptionalSection != null)
                {
                    StandardOptionalSection standardSection = (StandardOptionalSection)officialDataOptionalSection;
                    // Set SerialNumber
                    CurrentSerialNumber = standardSection.UUIDPribero;
                }

                // Read last so that its version and OEM data override anything set from the legacy
                // section.
                officialDataOptionalSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v3_Applica);
                if (officialDataOptionalSection != null)
                {
                    ApplicaOptionalSection applicaSection = (ApplicaOptionalSection)officialDataOptionalSection;
                    ProjectVersion = applicaSection.ProjectRelease;
                    TargetOemInfo = new OemInfo
                    {
                        MachineCode = applicaSection.MachineCode,
                        OV_MachineCode = applicaSection.OvMachineCode,
                        OemId = applicaSection.OemID,
                        OV_OemID = applicaSection.OvOemID,
                    };
                    // The override pair is chosen only by whether OV_OemID is valid, and the
                    // machine code follows the same choice. A valid override id therefore always
                    // comes with OV_MachineCode, even if that string is empty.
                    Guid overrideOemId = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_OemID : TargetOemInfo.OemId;
                    string overrideMachineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
                    this.Paths.SetProductPath(overrideOemId, applicaSection.ProjectID, ProjectVersion, overrideMachineCode);
                    this.PersonalPaths.SetProductPath(overrideOemId, applicaSection.ProjectID, ProjectVersion, overrideMachineCode);
                }

                // Formats the serial as 16 zero-padded uppercase hex digits. For an integer serial
                // of 255 this gives "00000000000000FF".
                DeviceInfo.SerialNumber = $"{CurrentSerialNumber:X16}";

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // A null Channel makes the left side null, and ?? true then treats it as
                // disconnected. So a null channel and Connected false both abort, and only
                // Connected true continues.
                if (!this.Channel?.Connected ?? true)
                {
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.ConnectionLost,
                              null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Error));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // The whitelist is enforced only when it has entries. At this point
                // officialDataOptionalSection holds the result of the Applica lookup, so the
                // as-cast gives either that section or null.
                if (CommissioningConstants.Whitelist_OEMID.Count > 0)
                {
                    ApplicaOptionalSection applicaOptionalSection = officialDataOptionalSection as ApplicaOptionalSection;
                    // The OEM id is chosen in this order: the Applica override id when it is
                    // valid, then the Applica OemID, then the legacy section's OemID, and
                    // otherwise null. The comparison is done on ToString text, so whitelist
                    // entries must match that text exactly. A null id fails unless the list
                    // contains null.
                    string oemId = applicaOptionalSection != null 
                                ? !applicaOptionalSection.OvOemID.IsValid()
                                    ? applicaOptionalSection.OemID.ToString() 
                                    : applicaOptionalSection.OvOemID.ToString() 
                                : slaveIDResponse.Data.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v2_Legacy_PJ_Firmware) is LegacyPJFirmwareOptionalSection legacy 
                                    ? legacy.OemID.ToString() 
                                    : null;

                    if (!CommissioningConstants.Whitelist_OEMID.Contains(oemId))
                    {
                        if (this.PlatformService.IsVerboseDebugEnabled)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(
                                  CommissioningStrings.MissingOrInvalidOemIDError,
                                  null,
                                  new Action[] { null, new Action(() =>
                                  {
                                      DebugLogsUtils.CloseLogs(false);

                                      // Delete agent.log file
                                      this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                      Application.Current.Quit();
                                  }) },
                                  DialogMessageType.Error));
                        }
                        else
                        {
                            this.DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.MissingOrInvalidOemIDError, DialogMessageType.Error));
                        }
                        this.Close(true).ConfigureAwait(false);
                        return;
                    }
                }

                // The device read uses its own cancelable operation so it does not change the
                // caller's progress display. The handler forwards a cancel on the caller's
                // operation to it and is removed afterwards, so later cancels do not reach a
                // finished operation.
                if (this.IsAutoConnecting)
                {
                    LoadingOperation tmpOperation = new LoadingOperation() { Cancelable = true };
                    EventHandler onCancelled = (e,args) => { tmpOperation.Cancel(); };
                    operation.Cancelled += onCancelled;
                  
                    // Commissioning info is read from the device through the out parameter and may
                    // be null. A null result sends loading to the layout-file fallback further
                    // down.
                    this.LegacyManager.GetCommissioningInfo(out CommissioningInfo commissioningInfo, slaveIDResponse.SlaveAddress, tmpOperation);
                    this.CurrentCommissioningInfo = commissioningInfo;
                    operation.Cancelled -= onCancelled;
                }
                else
                {
                    this.LegacyManager.GetCommissioningInfo(out CommissioningInfo commissioningInfo, slaveIDResponse.SlaveAddress, operation);
                    this.CurrentCommissioningInfo = commissioningInfo;
                }

                // When the device supplied commissioning info, its version replaces
                // ProjectVersion. Both path sets are reset reusing their current OEM, product and
                // machine code, so only the version segment of the product path changes.
                if (CurrentCommissioningInfo != null)
                {
                    ProjectVersion = CurrentCommissioningInfo.Info.Version;
                    this.Paths.SetProductPath(this.Paths.OemId, this.Paths.ProductId, ProjectVersion, this.Paths.MachineCode);
                    this.PersonalPaths.SetProductPath(this.PersonalPaths.OemId, this.PersonalPaths.ProductId, ProjectVersion, this.PersonalPaths.MachineCode);                    
                }

                // Rechecked because reading commissioning info from the device can take long
                // enough for the user to cancel or the link to drop.
                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                if (!this.Channel?.Connected ?? true)
                {
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.ConnectionLost,
                              null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Error));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // Despite the name, this holds the milliseconds elapsed since operation.StartTime,
                // for example "1500" after 1.5 seconds. It becomes the step1 value of the trace.
                // From here on operation and its StartTime are dereferenced directly.
                string lastPercentProgress = $"{(long)(DateTime.Now-operation.StartTime).Value.TotalMilliseconds}";

                if (!IsAutoConnecting)
                {
                    // Marks stage 2 of 4 in the visible progress. Auto-connecting keeps the
                    // caller's own text instead.
                    operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 4);
                    operation.Message = CommissioningStrings.CheckingCloudContent;
                }

                // EnsureWorkspacePackage makes sure the workspace package is present under Paths,
                // using the registry and connectivity settings, device idiom, categories,
                // languages, environment, tenant and an access token. GetToken is awaited while
                // the arguments are evaluated, so before the call starts. A non-empty string
                // result is a message to report.
                string validationResult = null;
                if (IsAutoConnecting)
                {
                    LoadingOperation tmpOperation = new LoadingOperation() { Cancelable = true };
                    EventHandler onCancelled = (e, args) => { tmpOperation.Cancel(); };
                    operation.Cancelled += onCancelled;
                    validationResult = await WorkspacePackageProvider.EnsureWorkspacePackage(this.PlatformService, this.Paths, tmpOperation, IsEnabledAutoPacketUpdate(this.RegistryService, this.ConnectivityProfilesService), GetDeviceIdiom(), GetCategoryTargetToDownload(), GetCategoriesToDownload(), GetLanguagesToDownload(), GetEnvironment(), GetTenant(), await GetToken());
                    operation.Cancelled -= onCancelled;
                }
                else
                {
                    validationResult = await WorkspacePackageProvider.EnsureWorkspacePackage(this.PlatformService, this.Paths, operation, IsEnabledAutoPacketUpdate(this.RegistryService, this.ConnectivityProfilesService), GetDeviceIdiom(), GetCategoryTargetToDownload(), GetCategoriesToDownload(), GetLanguagesToDownload(), GetEnvironment(), GetTenant(), await GetToken());
                }

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // A package problem is reported but does not stop loading, which carries on with
                // whatever package files are on disk. Only a download failure in verbose mode
                // offers the quit action, and every other message is shown as information.
                if (!string.IsNullOrEmpty(validationResult))
                {
                    DebugLogsUtils.WriteLine($"{ComponentsStrings.Error}:{validationResult}");
                    if (this.PlatformService.IsVerboseDebugEnabled
                        && validationResult.Contains(ApplicaStrings.DownloadFailed))
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              validationResult,
                              ComponentsStrings.Error,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Information,
                              DialogButton.OK));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(validationResult, ComponentsStrings.Error, DialogMessageType.Information));
                    }
                }

                // Read after the package step so that it reflects any files that step just placed
                // in the manifest path.
                this.ProductManifest = ProductManifest.Load(this.Paths.ManifestFilePath);

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                if (this.PlatformService.IsVerboseDebugEnabled && this.ProductManifest != null)
                {
                    this.ShowDebugInfo(this.ProductManifest);
                }

                #region "Layout files"

                // Fallback for devices that did not return commissioning info. Candidate files are
                // tried in order: .stc, then an ISAI .xml, which needs an Applica section, then a
                // .2cf, which needs both Applica and pCO sections. Each later match overwrites the
                // earlier one, so .2cf ranks highest. For example, a folder holding .stc and .xml
                // files with an Applica section present ends with the XML result.
                if (this.CurrentCommissioningInfo == null)
                {
                    if (Directory.Exists(this.Paths.MemoryLayoutFolder))
                    {
                        string stcFile = Directory.GetFiles(this.Paths.MemoryLayoutFolder, "*.stc").FirstOrDefault();

                        if (stcFile != null)
                        {
                            this.CurrentCommissioningInfo = CommissioningInfo.Load(stcFile);
                        }

                        ApplicaOptionalSection applicaSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v3_Applica) as ApplicaOptionalSection;

                        // The .xml and .2cf extensions are compared in lower case, so upper-case
                        // extensions also match. Only the top folder is searched, and when several
                        // files match, the first one GetFiles returns is used.
                        string isaiPath = Directory.GetFiles(this.Paths.MemoryLayoutFolder, "*", SearchOption.TopDirectoryOnly).FirstOrDefault(f => f.ToLower().EndsWith(".xml"));
                        if (isaiPath != null && applicaSection != null)
                        {
                            this.CurrentCommissioningInfo = LoadCommissioningInfoFromIsaiXml(isaiPath, applicaSection);
                        }

                        string _2cfPath = Directory.GetFiles(this.Paths.MemoryLayoutFolder, "*", SearchOption.TopDirectoryOnly).FirstOrDefault(f => f.ToLower().EndsWith(".2cf"));
                        PcoOptionalSection pcoSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v3_pCO) as PcoOptionalSection;

                        if (_2cfPath != null && applicaSection != null && pcoSection != null)
                        {
                            this.CurrentCommissioningInfo = LoadCommissioningInfoFrom2CF(_2cfPath, applicaSection, pcoSection);
                        }
                    }

                    if (operation != null && operation.IsCanceled)
                    {
                        this.Close(true).ConfigureAwait(false);
                        return;
                    }

                    // None of the sources produced commissioning info, so the workspace cannot be
                    // built.
                    if (this.CurrentCommissioningInfo == null)
                    {
                        DebugLogsUtils.WriteLine(ApplicaStrings.UnableToLoadWorkspace);
                        if (this.PlatformService.IsVerboseDebugEnabled)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(
                                  ApplicaStrings.UnableToLoadWorkspace,
                                  null,
                                  new Action[] { null, new Action(() =>
                                  {
                                      DebugLogsUtils.CloseLogs(false);

                                      // Delete agent.log file
                                      this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                      Application.Current.Quit();
                                  }) },
                                  DialogMessageType.Error));
                        }
                        else
                        {
                            this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error));
                        }
                        this.Close(true).ConfigureAwait(false);
                        return;
                    }

                    // The project topic is set here from the commissioning info Guid, only on this
                    // fallback path.
                    SetProjectTopic(CurrentCommissioningInfo.Info.Guid.ToString());
                }
                #endregion

                // Runs for commissioning info from any source, so every custom layout is made
                // sortable before the workspace data is built from it.
                CurrentCommissioningInfo.Layouts.Where(l => l.Type == CommissioningLayoutType.Custom).ForEach((l) => l.MakeSortable());

                // A parameter with a blank or whitespace name means the metadata was not read
                // completely. Later lookups match parameters by name, so loading stops here.
                if (CurrentCommissioningInfo.Parameters.Any(p => string.IsNullOrWhiteSpace(p.Name)))
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.GetParametersMetadataError);
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.GetParametersMetadataError, null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) }));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GetParametersMetadataError, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // A null result from TryGetWorkspaceData aborts loading with the generic error.
                this.CurrentWorkspaceData = TryGetWorkspaceData(this.CurrentCommissioningInfo);
                if (this.CurrentWorkspaceData == null)
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.UnableToLoadWorkspace);
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.UnableToLoadWorkspace,
                              null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Error));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                this.ApplicationInfo = CurrentCommissioningInfo.Info;

                #region "Languages"
                // Languages are collected from up to three sources and de-duplicated by Name. The
                // device is queried only when the workspace has no languages. Languages from a
                // .2ct file are merged whenever that file exists. ISAI XML is used only if the
                // list is still empty. For example, no workspace languages, device languages en
                // and it, and .2ct languages it and de give en, it and de.
                List<LanguageData> languages = new List<LanguageData>(CurrentWorkspaceData.Languages);
                if (languages.Count == 0)
                {
                    LanguageData[] embeddedLanguages = null;
                    if (this.IsAutoConnecting)
                    {
                        LoadingOperation tmpOperation = new LoadingOperation() { Cancelable = true };
                        EventHandler onCancelled = (e, args) => { tmpOperation.Cancel(); };
                        operation.Cancelled += onCancelled;
                        this.LegacyManager.GetLanguageData(out embeddedLanguages, slaveIDResponse.SlaveAddress, tmpOperation);
                        operation.Cancelled -= onCancelled;
                    }
                    else
                    {
                        this.LegacyManager.GetLanguageData(out embeddedLanguages, slaveIDResponse.SlaveAddress, operation);
                    }
                    // A null result from the device is treated as an empty set.
                    foreach (LanguageData embeddedLanguage in embeddedLanguages ?? new LanguageData[0])
                    {
                        if (!languages.Any(item => item.Name == embeddedLanguage.Name))
                        {
                            languages.Add(embeddedLanguage);
                        }
                    }
                }
                if (Directory.Exists(this.Paths.LocalizationsFolder))
                {
                    string file2ctPath = Directory.GetFiles(this.Paths.LocalizationsFolder, "*.2ct").FirstOrDefault();
                    if (file2ctPath != null)
                    {
                        File2CT file = new File2CT();
                        file.Load(file2ctPath);

                        // Each .2ct language takes its name from ISOName. Each key becomes a name
                        // and text pair using the description of the key's first translation.
                        IEnumerable<LanguageData> file2ctLanguages = file.LanguagesDefinition.Languages.Select(ld => new LanguageData
                        {
                            Name = ld.Value.ISOName,
                            Values = ld.Value.Keys.Select(l => new LanguageValue(l.Value.Name, l.Value.Translations.First().Value.Description)).ToArray(),
                        });
                        // The query is lazy and is enumerated here, so the Any check also sees
                        // languages added earlier in this same loop, and duplicates inside the
                        // .2ct file are skipped too.
                        foreach (LanguageData file2ctLanguage in file2ctLanguages)
                        {
                            if (!languages.Any(item => item.Name == file2ctLanguage.Name))
                            {
                                languages.Add(file2ctLanguage);
                            }
                        }
                    }
                }
                if (languages.Count == 0
                    && Directory.Exists(this.Paths.MemoryLayoutFolder))
                {
                    string xml = Directory.GetFiles(this.Paths.MemoryLayoutFolder, "*", SearchOption.TopDirectoryOnly).FirstOrDefault(f => f.ToLower().EndsWith(".xml"));
                    if (xml != null)
                    {
                        // The ISAI XML becomes one language named "default" made of name and
                        // description pairs. Any missing level in the null-conditional chain
                        // leaves an empty values array instead of throwing.
                        ISAI_section_list iSAI = ISAIHelper.Load(xml);
                        languages.Add(new LanguageData()
                        {
                            Name = "default",
                            Values = iSAI?.isai_ext?.e?.Select(e => new LanguageValue(e.n, e.d)).ToArray() ?? new LanguageValue[0]
                        });

                    }
                }

                // Written back so that LoadWorkspace sees the merged list.
                CurrentWorkspaceData.Languages = languages.ToArray();
                #endregion

                #region "Profiles"
                // When the workspace has no profiles and no default profile was requested, a
                // stored profile is retrieved. It must pass ProfileMatch against the application
                // info, and a mismatch aborts loading with the returned message.
                List<ProfileData> profiles = new List<ProfileData>(CurrentWorkspaceData.Profiles);
                if (profiles.Count == 0 && !useDefaultProfile)
                {
                    ProfileData profile = this.RetrieveProfile();
                    if (profile != null)
                    {
                        validationResult = this.ProfileMatch(profile, CurrentCommissioningInfo.Info);
                        if (!string.IsNullOrEmpty(validationResult))
                        {
                            DebugLogsUtils.WriteLine(validationResult);
                            if (this.PlatformService.IsVerboseDebugEnabled)
                            {
                                DialogService.ShowMessage(new DialogMessageSettings(
                                      validationResult,
                                      CommissioningStrings.Error,
                                      new Action[] { null, new Action(() =>
                                      {
                                          DebugLogsUtils.CloseLogs(false);

                                          // Delete agent.log file
                                          this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                          Application.Current.Quit();
                                      }) }));
                            }
                            else
                            {
                                DialogService.ShowMessage(new DialogMessageSettings(validationResult, DialogMessageType.Error));
                            }
                            this.Close(true).ConfigureAwait(false);
                            return;
                        }
                        profiles.Add(profile);
                    }
                }

                // The && binds tighter than ||. The all-parameters profile is therefore added for
                // the reserved user, for a PCO device with no other profile, or when
                // useDefaultProfile is set. Its name is the reserved name for that user and empty
                // otherwise.
                if (this.IsPriberoUser || profiles.Count == 0 && this.ConnectedDeviceType == DeviceType.PCO || useDefaultProfile)
                {
                    ProfileData all = new ProfileData(IsPriberoUser ? "ReservedPriberoProfile": string.Empty)
                    {
                        Parameters = 
                        CurrentWorkspaceData
                        .Parameters
                        .Select(p => new ParameterData(p))
                        .ToArray()
                    };

                    // Writable parameters marked Monitor, taken from the original workspace
                    // parameters. The query is lazy and is re-evaluated on each Contains call in
                    // the loop below.
                    IEnumerable<ParameterData> monitoringParameters = CurrentWorkspaceData.Parameters.Where(item => item.Attributes != null && item.Attributes.Contains(ParameterAttributes.Monitor) && !item.ReadOnly);
                    // MonitorWrite is appended to each copied parameter that Contains reports as
                    // matching one of those monitoring parameters. Other parameters keep their
                    // attributes.
                    foreach (ParameterData parameter in all.Parameters)
                    {
                        if (monitoringParameters.Contains(parameter))
                        {
                            parameter.Attributes = parameter.Attributes.Concat(new ParameterAttributes[] { ParameterAttributes.MonitorWrite }).ToArray();
                        }
                    }

                    profiles.Add(all);
                }
                // Loading cannot continue without at least one profile.
                if (profiles.Count <= 0)
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.MissingProfiles);
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.MissingProfiles,
                              null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Error));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }
                CurrentWorkspaceData.Profiles = profiles.ToArray();
                #endregion

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                if (!this.Channel?.Connected ?? true)
                {
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.ConnectionLost,
                              null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Error));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // Milliseconds since the operation started, taken after profiles are resolved. It
                // becomes the step2 value of the trace.
                string currentPercentProgress = $"{(long)(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}";

                #region "SYTERIA anomalies"
                // Reads the registry flag and uses false when the value is missing. Device logs
                // are fetched only when the flag is on and the commissioning info contains a
                // SYTERIAAnomalies layout.
                this.RegistryService.TryGetValue<bool>("LogMgmtDownloadOnConnection", out bool logMgmtDownloadOnConnection, false);
                // Stays "0" when log retrieval is skipped, so the step3 trace value then reads
                // zero instead of an elapsed time.
                string anomaliesPercentProgress = "0";

                if (logMgmtDownloadOnConnection && (this.CurrentCommissioningInfo?.Layouts?.Any(l => l.Type == CommissioningLayoutType.SYTERIAAnomalies) ?? false))
                {
                    if (this.IsAutoConnecting)
                    {
                        // Hidden, so log retrieval during auto-connect shows nothing itself. It is
                        // labelled with the caller's supplied message and title.
                        LoadingOperation tmpOperation = new LoadingOperation(autoconnectingOperationMessage, autoconnectingOperationTitle) { Cancelable = true, Hidden = true };
                        EventHandler onCancelled = (e, args) => { tmpOperation.Cancel(); };
                        operation.Cancelled += onCancelled;

                        await this.RetrieveLogsFromDevice(tmpOperation, false);
                        operation.Cancelled -= onCancelled;
                    }
                    else
                    {
                        // Marks stage 3 of 4 and passes the caller's operation directly, so its
                        // progress is visible.
                        operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 3, 4);
                        operation.Message = CommissioningStrings.RetrievingDeviceLogs;

                        await this.RetrieveLogsFromDevice(operation, false);
                    }

                    anomaliesPercentProgress = $"{(long)(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}";
                }
                #endregion

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                if (!this.Channel?.Connected ?? true)
                {
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.ConnectionLost,
                              null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Error));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // Marks stage 4 of 4 for a manual connect.
                if (!this.IsAutoConnecting)
                {
                    operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 4, 4);
                    operation.Message = CommissioningStrings.OpeningWorkspace;
                }

                // LoadWorkspace builds the workspace from the data collected so far. Verbose mode
                // shows the detailed error text, and normal mode shows only the generic error.
                Errs loadWorkspaceResult = this.LoadWorkspace(this.CurrentWorkspaceData);
                if (loadWorkspaceResult.NotOk())
                {
                    DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + loadWorkspaceResult.ToString());
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              loadWorkspaceResult.ToString(),
                              CommissioningStrings.DiagnosisInfo,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) }));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                if (operation != null && operation.IsCanceled)
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // Loads the Modbus command set for this slave before the watches below are created
                // over LegacyManager.ModbusManager.
                this.LegacyManager.Load(this.CurrentWorkspaceData.ModbusCommandsInfo, slaveIDResponse.SlaveAddress, useDelay);

                #region "Monitor values"
                // Get the correct layout
                CommissioningLayoutInfo layout = null;
                // With an Applica section, the layout used for watches is the first custom
                // parameters-code layout flagged with any of the three language variants.
                // Otherwise, or if none matches, the first custom layout of any kind is used.
                ApplicaOptionalSection layoutApplicaSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v3_Applica) as ApplicaOptionalSection;
                if (layoutApplicaSection != null)
                {
                    layout = CurrentWorkspaceData.Layouts.FirstOrDefault(l => l.Type == CommissioningLayoutType.Custom
                                    && l.CustomLayoutType == CustomLayoutType.Parameters_Code
                                    && (l.ParametersCode.HasFlag(Parameters_Code.Language) || l.ParametersCode.HasFlag(Parameters_Code.LanguageAndProfile) || l.ParametersCode.HasFlag(Parameters_Code.LanguageProfileSampleRate)));
                }
                if (layout == null)
                {
                    layout = CurrentWorkspaceData.Layouts.FirstOrDefault(l => l.Type == CommissioningLayoutType.Custom);
                }

                // A watch is created only for a parameter that has both an entry in the chosen
                // layout and workspace data with the same name. For those, priority follows
                // useDelay: when it is false the enum default is used, and when it is true REAL
                // parameters get Default and every other kind gets Low.
                foreach (Parameter parameter in this.Workspace.Parameters)
                {
                    ParameterLayoutInfo parameterLayoutInfo = layout?.GetParameter(parameter.Name);
                    ParameterInfo parameterInfo = this.CurrentWorkspaceData?.Parameters?.Where(p => p.Name == parameter.Name)?.FirstOrDefault()?.ConvertParameter();
                    if (parameterLayoutInfo != null && parameterInfo != null)
                    {
                        parameter.Watch = new ModbusWatch(this.LegacyManager.ModbusManager, parameterInfo, parameterLayoutInfo, useDelay ? parameter.DataKind == DataKind.REAL ? ModbusParameterPriority.Default : ModbusParameterPriority.Low : default) { IsMonitored = true };
                    }
                }

                // Handlers are attached before StartMonitoring so that the first monitoring pass
                // and write-status changes are observed.
                this.LegacyManager.ModbusManager.FirstMonitoringCompleted += LegacyManager_FirstMonitoringCompleted;

                // Removing the handler before adding it keeps one WriteStatusChanged subscription
                // even if Initialize runs again on this instance.
                this.LegacyManager.ModbusManager.WriteStatusChanged -= LegacyManager_WriteChanged;
                this.LegacyManager.ModbusManager.WriteStatusChanged += LegacyManager_WriteChanged;

                // Check whether profiles are set
                string[] profileNames = this.Workspace.Profiles?.Select(p => p.Name).ToArray();
                // Checks the profiles of the workspace built by LoadWorkspace, not the list
                // assembled above, so a profile dropped while loading still aborts here.
                if (profileNames == null || profileNames.Length == 0)
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.MissingProfiles);
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                              ApplicaStrings.MissingProfiles,
                              null,
                              new Action[] { null, new Action(() =>
                              {
                                  DebugLogsUtils.CloseLogs(false);

                                  // Delete agent.log file
                                  this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                                  Application.Current.Quit();
                              }) },
                              DialogMessageType.Error));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, DialogMessageType.Error));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }
                #endregion

                // SetProfile returns an error string. A failure closes the workspace without a
                // dialog from this method.
                validationResult = this.SetProfile(cts?.Token);
                if (!string.IsNullOrEmpty(validationResult))
                {
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                #region "open .2cw file"
                // A wizard problem is stored in ErrorWizard and does not stop loading.
                var (errorWizard, wizard) = WizardHelper.LoadAndValidate(this.Paths.WizardPath);

                this.ErrorWizard = errorWizard;
                this.Wizard = wizard;
                #endregion

                // Records connection details as analytics values before logging the connect event.
                // Null strings are replaced with empty ones.
                IFirebaseAnalyticsService _firebaseAnalyticsService = ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                _firebaseAnalyticsService?.PutString("pribero_Connect_connection_type", $"{ConnectionType}");
                _firebaseAnalyticsService?.PutString("pribero_Connect_autoconnection", $"{IsAutoConnecting}");
                _firebaseAnalyticsService?.PutString("pribero_Connect_channel_password", IsChannelPasswordProtected.ToString());
                _firebaseAnalyticsService?.PutString("pribero_Connect_hw_core", $"{ConnectedDeviceType}");
                _firebaseAnalyticsService?.PutLong("pribero_Connect_hw_code", HWCode);
                _firebaseAnalyticsService?.PutLong("pribero_Connect_hw_type", MachineType);
                _firebaseAnalyticsService?.PutString("pribero_Connect_hw_os", DeviceInfo.FirmwareVersion ?? "");
                _firebaseAnalyticsService?.PutString("pribero_Connect_oem_id", this.Paths.OemId ?? "");
                _firebaseAnalyticsService?.PutString("pribero_Connect_machine_code", this.Paths.MachineCode ?? "");
                _firebaseAnalyticsService?.PutString("pribero_Connect_project_guid", $"{CurrentCommissioningInfo.Info.Guid}");
                _firebaseAnalyticsService?.PutString("pribero_Connect_project_ver", CurrentCommissioningInfo.Info.Version ?? "");

                string environment = this.GetEnvironment();
                // A blank environment is reported as "PUBLIC".
                environment = string.IsNullOrWhiteSpace(environment) ? "PUBLIC" : environment;
                _firebaseAnalyticsService?.PutString("pribero_Connect_cm_env", environment ?? "");
                _firebaseAnalyticsService?.PutString("pribero_Connect_profile", this.ActiveProfile.Name ?? "");

                _firebaseAnalyticsService?.LogEvent("Action_Connect");

                // Trace names and values are matched by position. The first value joins HWCode,
                // MachineType, project Guid and version with "|". The step values are cumulative
                // milliseconds since the start, not per-stage durations. For example "1500",
                // "4200", "0" when logs were skipped, and "6100".
                performanceService?.SendTrace(new string[] { 
                    "pribero_ConnectSteps_deviceInfo",
                    "pribero_ConnectSteps_step1",
                    "pribero_ConnectSteps_step2",
                    "pribero_ConnectSteps_step3",
                    "pribero_ConnectSteps_step4",
                },
                new string[] { 
                    $"{HWCode}|{MachineType}|{CurrentCommissioningInfo.Info.Guid}|{CurrentCommissioningInfo.Info.Version}",
                    lastPercentProgress,
                    currentPercentProgress,
                    anomaliesPercentProgress,
                    $"{(long)(DateTime.Now-operation.StartTime).Value.TotalMilliseconds}",
                }, null);

                // Completion is signalled before monitoring starts.
                this.OnLoadCompleted();

                // Write tracking used during loading is removed here. The last-write time is
                // stamped before StartMonitoring, so monitoring starts from the time loading
                // finished.
                this.LegacyManager.ModbusMaster.Transport.WriteExecuted -= this.Transport_WriteExecuted;
                this.LastModbusWriteExecutedTime = DateTime.Now;
                this.LegacyManager.ModbusManager.StartMonitoring();

                // A separate analytics event is logged when the home page resolves to the wizard.
                if (MasterPageViewModel.GetHomeViewModelType.Invoke().Equals(typeof(WizardViewModel)))
                {
                    ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_Wizard");
                }
            }            
            catch (Exception ex)
            {
                // Any exception from the steps above ends here. The trace is stopped, and the
                // message and stack trace are logged before the dialog is shown and the workspace
                // is closed.
                performanceService?.StopTrace();
                DebugLogsUtils.WriteLine(ApplicaStrings.UnableToLoadWorkspace + ":" + ex.Message + Environment.NewLine + ex.StackTrace);
                if (this.PlatformService.IsVerboseDebugEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(
                          ex.Message + Environment.NewLine + ex.StackTrace,
                          ApplicaStrings.UnableToLoadWorkspace,
                          new Action[] { null, new Action(() =>
                          {
                              DebugLogsUtils.CloseLogs(false);

                              // Delete agent.log file
                              this.PlatformService.IFileSystem.DeleteFile(DebugLogsUtils.LogStatusDebugFilePath);

                              Application.Current.Quit();
                          }) }));
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error));
                }
                this.Close(true).ConfigureAwait(false);
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so this handler is
                // never left attached to the channel once Initialize ends.
                if (this.Channel != null)
                {
                    this.Channel.ConnectionStatusChanged -= Channel_ConnectionStatusChanged;
                }
            }
        }
    }
}
