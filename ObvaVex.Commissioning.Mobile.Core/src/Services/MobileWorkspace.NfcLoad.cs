/*
 * EnsureWorkspace turns the NFC tag header held in nfcHeader into a loaded, NFC-monitored
 * workspace, so that field must already be filled when it is called. It first copies the header's
 * OEM and device sections into TargetOemInfo, DeviceInfo, HWCode and MachineType, and checks the
 * OEM id against the whitelist. It then points Paths and PersonalPaths at the product, downloads
 * the workspace package, and reads the manifest and the commissioning info from disk. Next it
 * builds the profiles, loads the workspace and binds an NFCWatch on NfcManager to each parameter
 * found in the variables-geometry layout. Most failures log, show a dialog (with an extra
 * log-upload button in verbose debug mode), start Close(true) and return false; NFCDurationStep
 * fields record the elapsed milliseconds at three points.
 */
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.InternalErrors;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;

using ObvaVex.Communication;

using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Components.Resources;
using ObvaVex.Commissioning.Mobile.NFC;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Mobile workspace.
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Ensures the workspace.
        /// </summary>
        /// <returns><c>true</c> if the workspace was loaded.</returns>
        public async Task<bool> EnsureWorkspace(LoadingOperation operation)
        {
            // Everything runs inside this try, so any exception, such as one from a null nfcHeader
            // or a null header section, ends in the catch below, which also closes the workspace
            // and returns false.
            try
            {
                // 初始化应用设备信息
                IsConnectionAlive = false;
                // When the header's OvOEMId is valid, the OV_ fields take the Ov values, otherwise
                // they fall back to the plain OEM id and machine code, so OV_OemID and
                // OV_MachineCode are filled either way.
                TargetOemInfo = new Communication.CommMasterTypes.OemInfo
                {
                    MachineCode = nfcHeader.OEMInfoHeader.MachineCode,
                    OV_MachineCode = nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvMachineCode : nfcHeader.OEMInfoHeader.MachineCode,
                    OemField1 = nfcHeader.OEMInfoHeader.OEMField1,
                    OemField2 = nfcHeader.OEMInfoHeader.OEMField2,
                    OemField3 = nfcHeader.OEMInfoHeader.OEMField3,
                    OemId = nfcHeader.OEMInfoHeader.OEMId,
                    OV_OemID = nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvOEMId : nfcHeader.OEMInfoHeader.OEMId,
                    ProductionDate = CommUtils.FromDeviceTime(nfcHeader.OEMInfoHeader.OEMProductionDate),
                };
                // The serial number is rendered as 16 uppercase hex digits with zero padding, e.g.
                // a serial of 255 becomes "00000000000000FF".
                DeviceInfo = new DeviceInfoData
                {
                    FirmwareVersion = Communication.CommMasterTypes.DevVer.Format(nfcHeader.DeviceInfoNfcHeader.FirmwareVersion),
                    BootloaderVersion = Communication.CommMasterTypes.DevVer.Format(nfcHeader.DeviceInfoNfcHeader.BootloaderVersion),
                    SerialNumber = $"{nfcHeader.DeviceInfoNfcHeader.SerialNumber:X16}",
                };
                // Hardware code and machine type are copied from the header without conversion.
                HWCode = nfcHeader.DeviceInfoNfcHeader.HardwareCode;
                MachineType = nfcHeader.DeviceInfoNfcHeader.MachineType;

                /// 获取OemId
                var oem_id = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_OemID : TargetOemInfo.OemId;
                // An empty whitelist accepts every OEM; otherwise the string form of oem_id must
                // be listed. In verbose debug mode the dialog gets OK/Cancel, where the first
                // button does nothing and the second uploads the diagnostic log through
                // ConfigDebugAccount.
                if (CommissioningConstants.Whitelist_OEMID.Count > 0 && !CommissioningConstants.Whitelist_OEMID.Contains(oem_id.ToString()))
                {
                    /// 如果是调试模式，则增加日志认证按钮
                    if (this.PlatformService.IsVerboseDebugEnabled)
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.MissingOrInvalidOemIDError, null, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Critical, DialogButton.OkCancel));
                    else
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.MissingOrInvalidOemIDError, DialogMessageType.Critical, DialogButton.OK));
                    // Close(true) is started without being awaited, so false is returned before
                    // the close has finished; the other failure branches follow the same pattern.
                    Close(true).ConfigureAwait(false);
                    return false;
                }
                /// 获取MachineCode
                var machine_code = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;

                // 本地应用工程文件路径配置
                ProjectVersion = nfcHeader.StoneNfcHeader.ProjectVersion;
                // Both path sets are keyed by OEM id, project guid, project version and machine
                // code; they must be set before the download, which receives Paths, and before the
                // manifest and layout folders are read from it.
                Paths.SetProductPath(
                    oem_id,
                    nfcHeader.StoneNfcHeader.ProjectGuid,
                    ProjectVersion,
                    machine_code
                );
                PersonalPaths.SetProductPath(
                    oem_id,
                    nfcHeader.StoneNfcHeader.ProjectGuid,
                    ProjectVersion,
                    machine_code
                );

                // The elapsed time since operation.StartTime is stored as a string of
                // milliseconds; StartTime is nullable, and if it were null, Value would throw and
                // land in the catch.
                this.NFCDurationStep1 = $"{(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}";

                // download the workspace package from the cloud
                var workspacePackage = await WorkspacePackageProvider.EnsureWorkspacePackage(
                    PlatformService, 
                    Paths, 
                    operation, 
                    IsEnabledAutoPacketUpdate(RegistryService, ConnectivityProfilesService),
                    GetDeviceIdiom(), 
                    GetCategoryTargetToDownload(), 
                    GetCategoriesToDownload(), 
                    GetLanguagesToDownload(), 
                    GetEnvironment(), 
                    GetTenant(),
                    await GetToken()
                );
                // EnsureWorkspacePackage returns an error text, with null or empty meaning
                // success. On error the message is shown but the method does not return, so
                // loading goes on with whatever files are already on disk, and the project topic
                // is set only on success.
                if(!string.IsNullOrEmpty(workspacePackage))
				{
                    // The debug upload button is offered only when the error text contains the
                    // DownloadFailed string.
                    DebugLogsUtils.WriteLine($"{ComponentsStrings.Error}:{workspacePackage}");

                    /// 如果是调试模式，则增加日志认证按钮
                    if (this.PlatformService.IsVerboseDebugEnabled && workspacePackage.Contains(ApplicaStrings.DownloadFailed))
                        DialogService.ShowMessage(new DialogMessageSettings(workspacePackage, ComponentsStrings.Error, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Error, DialogButton.OkCancel)); // workspacePackage是错误原因
                    else
                        DialogService.ShowMessage(new DialogMessageSettings(workspacePackage, ComponentsStrings.Error, DialogMessageType.Error, DialogButton.OK)); // workspacePackage是错误原因
                }
                else
                    SetProjectTopic(this.nfcHeader.StoneNfcHeader.ProjectGuid.ToString());

                // load project manifest for mobile app
                ProductManifest = ProductManifest.Load(Paths.ManifestFilePath);
                // The manifest is shown only as debug information; a null manifest does not stop
                // the load.
                if (this.PlatformService.IsVerboseDebugEnabled && ProductManifest != null)
                    this.ShowDebugInfo(ProductManifest);

                // Check if files are already loaded
                if (Directory.Exists(Paths.MemoryLayoutFolder))
                {
                    // Only the first .stc file returned is loaded; if the folder or the file is
                    // missing, CurrentCommissioningInfo keeps the value it already held.
                    var file = Directory.GetFiles(Paths.MemoryLayoutFolder, "*.stc").FirstOrDefault();
                    if (file != null)
                        CurrentCommissioningInfo = CommissioningInfo.Load(file);
                }

                // Without commissioning info there is nothing to build the workspace from, so the
                // load stops here.
                if (CurrentCommissioningInfo == null)
                {
                    // The ?? "" fallback passes an empty line to the log if the resource string is
                    // null.
                    DebugLogsUtils.WriteLine(ApplicaStrings.UnableToLoadWorkspace ?? "");

                    /// 如果是调试模式，则增加日志认证按钮
                    if (this.PlatformService.IsVerboseDebugEnabled)
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, null, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Critical, DialogButton.OkCancel));
                    else
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Critical, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return false;
                }

                // Get the workspace data
                var workspaceData = this.TryGetWorkspaceData(CurrentCommissioningInfo);

                // A null result from TryGetWorkspaceData is reported as a download failure, and
                // this branch has no debug upload button.
                if (workspaceData == null)
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.DownloadFailed ?? "");
                    this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DownloadFailed, DialogMessageType.Critical, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return false;
                }
                // ApplicationInfo is set only after both the commissioning info and the workspace
                // data were obtained.
                ApplicationInfo = CurrentCommissioningInfo.Info;

                // The profiles are copied into a list so that a retrieved profile and the reserved
                // profile can be appended before writing the array back.
                var profiles = new List<ProfileData>(workspaceData.Profiles);

                // Add Profile
                if (profiles.Count <= 0)
                {
                    // A retrieved profile is used only when the workspace has no profiles of its
                    // own; if RetrieveProfile returns null, nothing is added and the empty check
                    // further down catches it.
                    var profile = RetrieveProfile();
                    if (profile != null)
                    {
                        // ProfileMatch returns an error text, with null or empty meaning the
                        // profile fits the commissioning info; a mismatch aborts the load.
                        var error = ProfileMatch(profile, CurrentCommissioningInfo.Info);
                        if (!string.IsNullOrEmpty(error))
                        {
                            DebugLogsUtils.WriteLine(error ?? "");

                            /// 如果是调试模式，则增加日志认证按钮
                            if (this.PlatformService.IsVerboseDebugEnabled)
                                DialogService.ShowMessage(new DialogMessageSettings(error, CommissioningStrings.Error, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Error, DialogButton.OkCancel));
                            else
                                DialogService.ShowMessage(new DialogMessageSettings(error, DialogMessageType.Critical, DialogButton.OK));
                            Close(true).ConfigureAwait(false);
                            return false;
                        }
                        profiles.Add(profile);
                    }
                }

                // Add reserved PriberoProfile
                if (IsPriberoUser)
                {
                    // The reserved profile holds a new ParameterData built from every workspace
                    // parameter.
                    var profile = new ProfileData("ReservedPriberoProfile");
                    profile.Parameters = workspaceData.Parameters.Select(p =>
                    {
                        return new ParameterData(p);
                    }).ToArray();
                    // The parameters that carry the write-mandatory attribute and are not
                    // read-only are selected here. Where is deferred, so this filter runs again
                    // for each Contains call in the loop.
                    var writeMandatoryParameters = workspaceData.Parameters.Where(item => item.Attributes != null && item.Attributes.Contains(ParameterAttributes.DorreviaAutomation_Write_Mandatory) && !item.ReadOnly);
                    foreach (var par in profile.Parameters)
                    {
                        if (writeMandatoryParameters.Contains(par))
                        {
                            // The matching parameters get Kcmp_Reserved appended to their existing
                            // attributes.
                            par.Attributes = par.Attributes.Concat(new[] { ParameterAttributes.Kcmp_Reserved }).ToArray();
                        }
                    }
                    profiles.Add(profile);
                }

                // The load needs at least one profile, whether it came from the workspace, from
                // RetrieveProfile or from the reserved profile.
                if (profiles.Count <= 0)
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.MissingProfiles ?? "");

                    /// 如果是调试模式，则增加日志认证按钮
                    if (this.PlatformService.IsVerboseDebugEnabled)
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, null, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Critical, DialogButton.OkCancel));
                    else
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, DialogMessageType.Critical, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return false;
                }
                // The extended list replaces the workspace data's profiles before LoadWorkspace
                // reads them.
                workspaceData.Profiles = profiles.ToArray();

                // Elapsed milliseconds after the profiles are built; the third step is not
                // recorded in this method.
                this.NFCDurationStep2 = $"{(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}";

                // Open Workspace
                operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 2);
                // The title formatted just above marks this as step 2 of 2 of the load.
                operation.Message = CommissioningStrings.OpeningWorkspace;
                // In verbose debug mode the result text of LoadWorkspace is shown as diagnosis;
                // otherwise the user sees only the generic "unable to load" message.
                var res = LoadWorkspace(workspaceData);
                if (res.NotOk())
                {
                    DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + res.ToString());

                    /// 如果是调试模式，则增加日志认证按钮
                    if (this.PlatformService.IsVerboseDebugEnabled)
                        DialogService.ShowMessage(new DialogMessageSettings(res.ToString(), CommissioningStrings.DiagnosisInfo, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Error, DialogButton.OkCancel));
                    else
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Critical, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return false;
                }

                // The variables-geometry layout supplies the CRC checked against the tag below,
                // the size given to NfcManager, and the location of each parameter on the tag.
                var layout = Workspace.Layouts.FirstOrDefault(l => l.Type == CommissioningLayoutType.VariablesGeometry);
                var crc = layout.Crc;

                // Set the Watch = NFCWatch
                foreach (var par in Workspace.Parameters)
                {
                    // Parameters with no entry in this layout get no NFC watch and are not
                    // monitored.
                    var parameterLayoutInfo = layout.GetParameter(par.Name);
                    if (parameterLayoutInfo != null)
                    {
                        // Each watch is bound to NfcManager with the parameter's converted data
                        // and its layout entry, and starts monitored.
                        par.Watch = new Mobile.NFC.NFCWatch(NfcManager, par.Data.ConvertParameter(), parameterLayoutInfo)
                        {
                            IsMonitored = true
                        };
                    }
                }
                // The FirstMonitoringCompleted handler removes itself, sets
                // FirstMonitoringCompleted and calls OnLoadCompleted, so the load counts as
                // complete only after every section has been read once.
                NfcManager.FirstMonitoringCompleted += NFCManager_FirstMonitoringCompleted;
                NfcManager.SetNfcDataModel(layout.Size, nfcHeader.DeviceInfoNfcHeader.SerialNumber);
                // Removing the handler before adding it leaves one subscription even when the
                // workspace is loaded again on the same manager.
                NfcManager.WriteStatusChanged -= NfcManager_WriteStatusChanged;
                NfcManager.WriteStatusChanged += NfcManager_WriteStatusChanged;

                // The project guid of the loaded workspace must equal the one in the tag header;
                // this check runs after the watches and handlers are already set up.
                if (!Workspace.Info.Guid.Equals(nfcHeader.StoneNfcHeader.ProjectGuid))
                {
                    DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + ApplicaStrings.ProjectIDMatchError);

                    /// 如果是调试模式，则增加日志认证按钮
                    if (this.PlatformService.IsVerboseDebugEnabled)
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ProjectIDMatchError, null, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Critical, DialogButton.OkCancel));
                    else
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ProjectIDMatchError, DialogMessageType.Critical, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return false;
                }
                // The layout CRC must equal the header's VariablesGeometry value, so the tag's
                // variable layout matches the downloaded workspace.
                if (crc != nfcHeader.StoneNfcHeader.VariablesGeometry)
                {
                    DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + ApplicaStrings.GeometryMatchError);

                    /// 如果是调试模式，则增加日志认证按钮
                    if (this.PlatformService.IsVerboseDebugEnabled)
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GeometryMatchError, null, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Critical, DialogButton.OkCancel));
                    else
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GeometryMatchError, DialogMessageType.Critical, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return false;
                }

                // Final timing stamp, taken only when every check has passed.
                this.NFCDurationStep4 = $"{(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}";

                return true;
            }
            catch (Exception ex)
            {
                // The log gets the exception message and stack trace; in verbose debug mode the
                // dialog also shows them as its detail text.
                DebugLogsUtils.WriteLine(ApplicaStrings.UnableToLoadWorkspace + ":" + ex.Message + Environment.NewLine + ex.StackTrace);

                /// 如果是调试模式，则增加日志认证按钮
                if (this.PlatformService.IsVerboseDebugEnabled)
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, ex.Message + Environment.NewLine + ex.StackTrace, new Action[] { null, () => ConfigDebugAccount() }, DialogMessageType.Error, DialogButton.OkCancel));
                else
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Critical, DialogButton.OK));
                Close(true).ConfigureAwait(false);
                return false;
            }
        }
    }
}
