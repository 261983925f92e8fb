/*
 * Loads a commissioning workspace over one of several transports and reads event logs from the
 * connected device. The Modbus entry point checks the slave ID reply, subscribes to channel status
 * changes and runs Initialize inside a cancelable loading operation. The HTTP-style entry points
 * each build a transport-specific HttpManager, fill in target identity (product paths, OEM info,
 * serial number) and then go through LoadWorkspaceHttp, which subscribes to ConnectionLost and
 * runs LoadAsync with a per-parameter watch factory. HttpManager is shared state, so every caller
 * must assign it before LoadWorkspaceHttp runs. The log methods can pause monitoring around device
 * access and resume it in a finally block, then branch to the CPCO web v2, legacy or target path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ObvaVex;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Pgdx;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// With a Bluetooth LE channel and no slave ID reply the workspace cannot be loaded, so the
        /// method logs, shows a dialog and closes. Otherwise it stores the channel and runs profile
        /// selection and Initialize as one cancelable loading operation.
        /// </summary>
        public void LoadWorkspaceModbus(ICommChannel channel, bool useDefaultProfile, bool useDelay, bool useCustomModbus, ModbusReportSlaveResponse slaveIDResponse)
        {
            // Only Bluetooth LE channels are rejected here; other channel types continue even when
            // slaveIDResponse is null, and that null is passed on to Initialize.
            if (slaveIDResponse == null && channel is CommChannelBluetoothLE)
            {
                DebugLogsUtils.WriteLine(Mobile.Resources.ApplicaStrings.UnableToLoadWorkspace);

                // Verbose debug mode shows an error dialog whose second button opens
                // troubleshooting details. Normal mode shows an information dialog with a single
                // Continue button.
                if (PlatformService.IsVerboseDebugEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(
                        Mobile.Resources.ApplicaStrings.UnableToLoadWorkspace, null,
                        new Action[] { null,
                            () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.UnableToLoadWorkspaceCause, TroubleshootingStrings.UnableToLoadWorkspaceDevSuggestion)) }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(Mobile.Resources.ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Information, DialogButton.Custom, null, CommissioningStrings.Continue));
                }

                // Close is started but not awaited, so the method returns before closing finishes.
                Close(true).ConfigureAwait(false);

                return;
            }

            // A null channel is still stored, but no status handler is attached to it.
            Channel = channel;

            // The same token source is passed to SetProfile and to Initialize inside the
            // operation.
            var cts = new CancellationTokenSource();

            if (Channel != null)
            {
                Channel.ConnectionStatusChanged += Channel_ConnectionStatusChanged;
            }

            var autoconnectingOperationMessage = string.Empty;
            var autoconnectingOperationTitle = string.Empty;
            LoadingOperation operation = null;

            // While auto-connecting, the message, title and Hidden flag of the last queued loading
            // operation are reused, so the visible progress stays the same. The message and title
            // are also passed on to Initialize.
            if (IsAutoConnecting)
            {
                var currentOperation = IoC.Instance.Resolve<ILoadingService>().Operations.LastOrDefault();
                autoconnectingOperationMessage = currentOperation.Message;
                autoconnectingOperationTitle = currentOperation.Title;
                operation = new LoadingOperation(autoconnectingOperationMessage, autoconnectingOperationTitle, 0, -1) { Hidden = currentOperation.Hidden };
            }
            else
            {
                // Manual loading starts at step 1 of 4, with the device info retrieval message.
                operation = new LoadingOperation(CommissioningStrings.RetrieveDevInfo, string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 4), 0, -1);
            }

            operation.Cancelable = true;

            LoadingService.ExecuteOperationAsync(operation,
            async () =>
            {
                // The default profile is applied only over Bluetooth LE. A non-empty result from
                // SetProfile is shown as a warning, and initialization still goes ahead.
                if (useDefaultProfile && channel is CommChannelBluetoothLE)
                {
                    var resultMessage = SetProfile(cts.Token);

                    if (!string.IsNullOrWhiteSpace(resultMessage))
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(resultMessage, type: DialogMessageType.Warning));
                    }
                }

                await Initialize(slaveIDResponse, operation, useDelay, useDefaultProfile, cts, autoconnectingOperationMessage, autoconnectingOperationTitle);
            });
        }

        /// <summary>
        /// Creates a WelsaliaManager from the cloud credentials and records the plant and device
        /// names. It then loads through LoadWorkspaceHttp with WelsaliaWatch instances, UI enabled
        /// and no name filter.
        /// </summary>
        public void LoadWorkspaceWelsalia(
            string oemID, string projectGUID, string version, string machineCode, ParameterInfo[] parametersInfo, LanguageData[] metricsLanguages,
            string token, string tenant, string plant, string device, LoadingOperation operation)
        {
            LogRemoteConnection(oemID, projectGUID, version, machineCode, plant, device);

            HttpManager = new WelsaliaManager(token, tenant, plant, device);

            RemoteDeviceName = device;

            RemotePlantName = plant;

            LoadWorkspaceHttp(
                oemID, projectGUID, version, machineCode, parametersInfo, metricsLanguages,
                (parameterInfo) => { return new WelsaliaWatch(HttpManager, parameterInfo); },
                null, true, ConnectionType.WELSALIA
            );
        }

        /// <summary>
        /// Reads the target identity from the optional sections of the slave ID report and creates
        /// a RedManager with the read and write limits. It then loads through LoadWorkspaceHttp
        /// with RedWatch instances.
        /// </summary>
        public void LoadWorkspaceRed(
            ModbusReportSlaveData slaveIDResponse, ParameterInfo[] parametersInfo, LanguageData[] metricsLanguages,
            string token, string plant, string plantName, string supervisor, string device, string deviceName, int maxRead, int maxWrite, LoadingOperation operation)
        {
            LogSlaveResponse(slaveIDResponse);

            HttpManager = new RedManager(token, plant, supervisor, device, maxRead, maxWrite);

            RemoteDeviceName = deviceName;

            RemotePlantName = plantName;

            string oemID = null;
            string projectId = null;
            string projectVersion = null;
            string machineCode = null;
            // Loading needs at least one legacy PJ firmware section or one Applica section. A v3
            // standard section alone only supplies a serial number and is not enough.
            if (!slaveIDResponse.OptionalSections.Any(option => option.SectionType == OptionalSectionType.v2_Legacy_PJ_Firmware || option.SectionType == OptionalSectionType.v3_Applica))
            {
                // report error
                if (PlatformService.IsVerboseDebugEnabled)
                {
                    var message = "Unable to find a valid section type with cmd17";

                    DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + message);
                    DialogService.ShowMessage(new DialogMessageSettings(
                        message, null,
                        new Action[] { null,
                            () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.UnableToLoadWorkspaceCause, TroubleshootingStrings.UnableToLoadWorkspaceDevSuggestion)) }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                }
                else
                {
                    DebugLogsUtils.WriteLine(Mobile.Resources.ApplicaStrings.UnableToLoadWorkspace);
                    DialogService.ShowMessage(new DialogMessageSettings(Mobile.Resources.ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Information, DialogButton.Custom, null, CommissioningStrings.Continue));
                }

                Close(true).ConfigureAwait(false);

                return;
            }

            // The legacy section supplies serial number, OEM id, machine code and project id. The
            // version is built from report fields, so HWCode 3, MachineType 12 and FWRelease 105
            // give "3.12.105".
            var oldOption = slaveIDResponse.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v2_Legacy_PJ_Firmware);
            if (oldOption != null)
            {
                var opt = (LegacyPJFirmwareOptionalSection)oldOption;

                CurrentSerialNumber = opt.UUIDPribero;
                oemID = opt.OemID.ToString();
                machineCode = opt.MachineCode;
                projectId = opt.ProjectID.ToString();
                projectVersion = $"{slaveIDResponse.HWCode}.{slaveIDResponse.MachineType}.{slaveIDResponse.FWRelease}";
            }

            // The standard section only replaces the serial number.
            var newOption = slaveIDResponse.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v3_Standard);
            if (newOption != null)
            {
                var opt = (StandardOptionalSection)newOption;

                CurrentSerialNumber = opt.UUIDPribero;
            }

            // The Applica section is read last, so when both it and a legacy section are present
            // its OEM, machine code, project and version values win.
            var optionApplica = slaveIDResponse.OptionalSections.FirstOrDefault(option => option.SectionType == OptionalSectionType.v3_Applica);
            if (optionApplica != null)
            {
                var opt = (ApplicaOptionalSection)optionApplica;

                TargetOemInfo = new OemInfo
                {
                    MachineCode = opt.MachineCode,
                    OV_MachineCode = opt.OvMachineCode,
                    OemId = opt.OemID,
                    OV_OemID = opt.OvOemID
                };

                // The OV values are used only when OV_OemID is valid. The machine code follows
                // that same OEM id test, not a check of its own.
                oemID = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_OemID.ToString() : TargetOemInfo.OemId.ToString();
                machineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
                projectId = opt.ProjectID.ToString();
                projectVersion = opt.ProjectRelease;
            }

            LoadWorkspaceHttp(
                oemID, projectId, projectVersion, machineCode, parametersInfo, metricsLanguages,
                (parameterInfo) => { return new RedWatch(HttpManager, parameterInfo); },
                null, true, ConnectionType.RED
            );
        }

        /// <summary>
        /// The start-monitoring hook activates the "AppGrp" group on the device. The stop hook
        /// deactivates it and logs out, and both hooks wait synchronously for each call.
        /// </summary>
        public void LoadWorkspacePgdx(string oemID, string projectGUID, string version, string machineCode, ParameterInfo[] parametersInfo, LanguageData[] metricsLanguages,
            string token, string ip)
        {
            HttpManager = new PgdxManager(token, ip);

            HttpManager.OnStartMonitoring = () =>
            {
                var _ = PgdxApi.ActivateGroup(ip, token, "AppGrp").Result;
            };

            HttpManager.OnStopMonitoring = () =>
            {
                var _ = PgdxApi.DeactivateGroup(ip, token, "AppGrp").Result;
                _ = PgdxApi.Logout(ip).Result;
            };

            LoadWorkspaceHttp(
                oemID, projectGUID, version, machineCode, parametersInfo, metricsLanguages,
                (parameterInfo) => { return new PgdxWatch(HttpManager, parameterInfo); },
                null, false, ConnectionType.CPCO_WEB
            );
        }

        /// <summary>
        /// Builds OEM info from the arguments and from service TXT records, sets the product paths
        /// and loads with CpcoWebWatch instances. It has no parameter info or languages, but passes
        /// parametersNames as the filter.
        /// </summary>
        public void LoadWorkspaceCpcoWeb(string oemID, string projectGUID, string version, string machineCode, string[] parametersNames,
            string ip, IList<string> serviceTxt)
        {
            // Returns Guid.Empty instead of throwing when the text is null or not a valid GUID, so
            // a missing or malformed id gives an empty GUID.
            Guid GetGuid(string s)
            {
                try
                {
                    return new Guid(s);
                }
                catch
                {
                    return Guid.Empty;
                }
            }

            HttpManager = new CpcoWebManager(ip);

            DeviceInfo = new DeviceInfoData
            {
                FirmwareVersion = string.Empty,
                BootloaderVersion = string.Empty
            };

            // oem/project/version
            ProjectVersion = version;
            // Both the shared and the personal path sets are keyed by the same four identity
            // values.
            Paths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);
            PersonalPaths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);

            // Each TXT entry has the form "key=value". The first entry starting with the prefix is
            // used, and the text after the first '=' is taken, so "OV_OemId=abc" yields "abc".
            // With no entry the machine code becomes empty and the OEM id becomes Guid.Empty.
            TargetOemInfo = new OemInfo
            {
                MachineCode = machineCode,
                OemId = GetGuid(oemID),
                OV_MachineCode = serviceTxt.FirstOrDefault(s => s.StartsWith("OV_MachineCode"))?.Split('=')[1] ?? string.Empty,
                OV_OemID = GetGuid(serviceTxt.FirstOrDefault(s => s.StartsWith("OV_OemId"))?.Split('=')[1] ?? string.Empty)
            };

            LoadWorkspaceHttp(
                oemID, projectGUID, version, machineCode, null, null,
                (parameterInfo) => { return new CpcoWebWatch(HttpManager, parameterInfo); },
                parametersNames, false, ConnectionType.CPCO_WEB
            );
        }

        /// <summary>
        /// Its private setter means only this class can change it.
        /// </summary>
        public CpcoWebApi_v2.AlarmActive[] CpcoV2AlarmInfo { get; private set; }

        /// <summary>
        /// Like LoadWorkspaceCpcoWeb, but the manager is built from credentials plus the realm,
        /// nonce and QOP of the payload, the serial number comes from the Uuid TXT record, and no
        /// name filter is passed.
        /// </summary>
        public void LoadWorkspaceCpcoWeb_v2(string oemID, string projectGUID, string version, string machineCode,
                    string ip, string username, string password, CpcoWebApi_v2.NoncePayload payload, IList<string> serviceTxt)
        {
            HttpManager = new CpcoWebManager_v2(ip, username, password, payload.realm, payload.nonce, payload.QOP);

            // The Uuid value is read as hexadecimal, so "Uuid=1A2B" gives 6699. That number
            // becomes CurrentSerialNumber and its decimal text becomes DeviceInfo.SerialNumber.
            var uuid = Convert.ToUInt64(serviceTxt.FirstOrDefault(s => s.StartsWith("Uuid"))?.Split('=')[1] ?? string.Empty, 16);
            CurrentSerialNumber = uuid;

            DeviceInfo = new DeviceInfoData
            {
                FirmwareVersion = string.Empty,
                BootloaderVersion = string.Empty,
                SerialNumber = uuid.ToString()
            };

            var hwCode = serviceTxt.FirstOrDefault(s => s.StartsWith("HWCode"))?.Split('=')[1] ?? string.Empty;
            var machineType = serviceTxt.FirstOrDefault(s => s.StartsWith("MachineType"))?.Split('=')[1] ?? string.Empty;
            var firmwwareRelease = serviceTxt.FirstOrDefault(s => s.StartsWith("FWRelease"))?.Split('=')[1] ?? string.Empty;

            Guid GetGuid(string s)
            {
                try
                {
                    return new Guid(s);
                }
                catch
                {
                    return Guid.Empty;
                }
            }

            // oem/project/version
            ProjectVersion = version;
            Paths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);
            PersonalPaths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);

            TargetOemInfo = new OemInfo
            {
                MachineCode = machineCode,
                OemId = GetGuid(oemID),
                OV_MachineCode = serviceTxt.FirstOrDefault(s => s.StartsWith("OV_MachineCode"))?.Split('=')[1] ?? string.Empty,
                OV_OemID = GetGuid(serviceTxt.FirstOrDefault(s => s.StartsWith("OV_OemId"))?.Split('=')[1] ?? string.Empty)
            };

            LoadWorkspaceHttp(
                oemID, projectGUID, version, machineCode, null, null,
                (parameterInfo) => { return new CpcoWebWatch(HttpManager, parameterInfo); },
                null, false, ConnectionType.CPCO_WEB
            );
        }

        /// <summary>
        /// Common tail of every HTTP-style load. It needs HttpManager already set, and runs
        /// LoadAsync with the given watch factory, filter and connection type as a cancelable
        /// operation.
        /// </summary>
        public void LoadWorkspaceHttp(
            string oemID, string projectGUID, string version, string machineCode, ParameterInfo[] parametersInfo, LanguageData[] metricsLanguages,
            Func<ParameterInfo, BaseHttpWatch> createWatch, string[] filterNames,
            bool uiNeeded, ConnectionType connectionType)
        {
            // Every call adds another handler to the current HttpManager.
            HttpManager.ConnectionLost += HttpManager_ConnectionLost;

            LoadingOperation operation = null;

            if (IsAutoConnecting)
            {
                // Unlike the Modbus path, this tolerates a missing loading service or operation.
                // It then falls back to the cloud-content message, a step 1 of 2 title and Hidden
                // set to true.
                var currentOperation = IoC.Instance.Resolve<ILoadingService>()?.Operations.LastOrDefault();
                operation = new LoadingOperation(currentOperation?.Message ?? CommissioningStrings.CheckingCloudContent, currentOperation?.Title ?? string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 2), 0, -1) { Hidden = currentOperation?.Hidden ?? true };
            }
            else
            {
                operation = new LoadingOperation(CommissioningStrings.CheckingCloudContent, string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 2), 0, -1);
            }

            operation.Cancelable = true;

            LoadingService.ExecuteOperationAsync(operation,
            async () =>
            {
                // The first argument is always null on this path.
                await LoadAsync(null, oemID, projectGUID, version, machineCode, connectionType, parametersInfo, operation, uiNeeded, filterNames, createWatch, metricsLanguages);
            });
        }

        /// <summary>
        /// Returns null on success and the missing-profiles text on failure. The two failure cases
        /// are a workspace with no profiles and TryAccessToProfile returning null. ActiveProfile is
        /// left unchanged on failure.
        /// </summary>
        public string SetProfile(CancellationToken? token = null)
        {
            var profilesNames = this.Workspace.Profiles?.Select(p => p.Name).ToArray();

            if (profilesNames == null || profilesNames.Length == 0)
            {
                return Mobile.Resources.ApplicaStrings.MissingProfiles;
            }

            var profile = TryAccessToProfile(token);

            if (profile != null)
            {
                ActiveProfile = profile;
            }
            else
            {
                return Mobile.Resources.ApplicaStrings.MissingProfiles;
            }

            return null;
        }

        /// <summary>
        /// Returns whether the device holds logs newer than those already known. LogsChecked is set
        /// only when the code reaches the end; the early returns inside the try leave it unchanged.
        /// </summary>
        public bool CheckForNewLogs(bool stopMonitoring = true)
        {
            var hasNewLogs = false;

            try
            {
                if (stopMonitoring)
                {
                    StopMonitoring();
                }

                // CPCO web v2 devices always report true without being read.
                if (ConnectedDeviceType == DeviceType.CPCO_WEB_API_V2)
                {
                    return true;
                }

                // logs check PJ

                if (LegacyTarget)
                {
                    try
                    {
                        var dtResponse = this.LegacyManager.GetDeviceDateTime(CurrentSlaveIdResponse.SlaveAddress);
                        // When the device gives no date-time reply, UTC now is used. Otherwise the
                        // frame bytes from index 3, ByteCount of them, are read as characters,
                        // parsed as a date and converted to UTC.
                        var deviceDate = dtResponse == null ? DateTime.UtcNow : DateTime.Parse(new string(dtResponse?.MessageFrame.Slice(3, (int)dtResponse.ByteCount).Select(b => (char)b).ToArray())).ToUniversalTime();

                        var _deviceLogs = new DeviceLogs(this.CurrentCommissioningInfo, deviceDate);
                        var logData = 0U;

                        // On non-PJ devices the first 40 bytes are read as a compression header.
                        // Compressed logs are not handled and count as no new logs; otherwise
                        // reading starts after those 40 bytes. PJ devices start reading at 0.
                        const uint offset = 40;

                        if (ConnectedDeviceType != DeviceType.PJ)
                        {
                            var (errorMessage, buffer) = HandleReadLegacyLogData(logData, offset);

                            if (!string.IsNullOrWhiteSpace(errorMessage))
                            {
                                return hasNewLogs;
                            }

                            var compressionHeader = CompressionHeader.Parse(buffer);

                            if (compressionHeader != null && compressionHeader.CompressionType != CompressionType.None)
                            {
                                return hasNewLogs;
                            }

                            logData += offset;
                        }

                        hasNewLogs = _deviceLogs.CheckForNewLogs(
                            HandleReadLegacyLogData,
                            offset: logData,
                            null,
                            out var error);
                    }
                    catch (Exception ex)
                    {
                        // Any failure on the legacy path counts as no new logs.
                        hasNewLogs = false;
                    }
                }
                else
                {
                    // Non-legacy targets need both the target and the commissioning info before
                    // they are asked for log updates.
                    hasNewLogs = this.CurrentTarget != null && this.CurrentCommissioningInfo != null &&
                        this.CurrentTarget.CheckForLogUpdates(this.CurrentCommissioningInfo);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Monitoring restarts here only if this method stopped it, including after an
                // early return or an exception.
                if (stopMonitoring)
                {
                    StartMonitoring();
                }
            }

            LogsChecked = true;

            return hasNewLogs;
        }

        /// <summary>
        /// Records in analytics whether the download was manual or automatic, using stopMonitoring
        /// as that signal. It then takes the v2, legacy or target path, and exceptions are caught
        /// so the returned task does not fault.
        /// </summary>
        public async Task RetrieveLogsFromDevice(LoadingOperation operation, bool stopMonitoring = false)
        {
            try
            {
                var firebaseService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                firebaseService?.PutString("pribero_LogsDownload_method", stopMonitoring ? "manual" : "auto");
                firebaseService?.LogEvent("Action_LogsDownload");

                if (stopMonitoring)
                {
                    StopMonitoring();
                }

                if (ConnectedDeviceType == DeviceType.CPCO_WEB_API_V2)
                {
                    await RetrieveLogsFromCpcoWebV2(operation);
                    return;
                }

                // logs retrieve

                if (LegacyTarget)
                {
                    RetrieveLogsFromLegacy(operation);
                }
                else
                {
                    RetrieveLogsFromTarget(operation);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (stopMonitoring)
                {
                    StartMonitoring();
                }
            }
        }

        /// <summary>
        /// Returns without work if commissioning info, workspace data or the slave ID reply is
        /// missing, or if the operation is already canceled. Otherwise it downloads logs in the
        /// same header-aware way as CheckForNewLogs, caches them and reports the total size to a
        /// performance trace.
        /// </summary>
        public void RetrieveLogsFromLegacy(LoadingOperation operation)
        {
            if (CurrentCommissioningInfo == null || CurrentWorkspaceData == null || CurrentSlaveIdResponse == null)
            {
                return;
            }

            if (operation != null && operation.IsCanceled)
            {
                return;
            }

            var firebasePerformanceService = IoC.Instance.Resolve<IFirebasePerformanceService>();
            firebasePerformanceService?.StartTrace("Perf_LogsDownload");

            var dtResponse = this.LegacyManager.GetDeviceDateTime(CurrentSlaveIdResponse.SlaveAddress);
            var deviceDate = dtResponse == null ? DateTime.UtcNow : DateTime.Parse(new string(dtResponse?.MessageFrame.Slice(3, (int)dtResponse.ByteCount).Select(b => (char)b).ToArray())).ToUniversalTime();

            var deviceLogs = new DeviceLogs(this.CurrentCommissioningInfo, deviceDate);

            string error = null;
            uint logSize = 0U;
            try
            {
                var logData = 0U;

                const uint offset = 40;

                if (ConnectedDeviceType != DeviceType.PJ)
                {
                    var (errorMessage, buffer) = HandleReadLegacyLogData(logData, offset);

                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        // These returns leave the method before the size trace at the end is sent.
                        return;
                    }

                    var compressionHeader = CompressionHeader.Parse(buffer);

                    if (compressionHeader != null && compressionHeader.CompressionType != CompressionType.None)
                    {
                        return;
                    }

                    logData += offset;
                }

                // Only logs after the last managed log date are requested, and the timestamp is
                // cached.
                error = deviceLogs.RetrieveLogs(
                    HandleReadLegacyLogData,
                    offset: logData,
                    cacheTimeStamp: true,
                    timeStamp: GetLastManagedTargetLogDate(),
                    operation: operation);
            }
            catch (Exception ex)
            {
                // The trace is stopped and the inner exception message is preferred. The size
                // trace is still sent below, with a size of 0.
                firebasePerformanceService?.StopTrace();

                error = (ex.InnerException ?? ex).Message;
            }

            // Logs are cached and stored only when RetrieveLogs returned no error text.
            if (string.IsNullOrWhiteSpace(error) && deviceLogs != null)
            {
                deviceLogs.Geolocation = GeolocationPosition.Unknown;
                deviceLogs.CacheCloudLogsInfo(this.CurrentCommissioningInfo, this.CurrentWorkspaceData.Languages,
                    defaultUUID: CurrentSerialNumber, name: BleDeviceName);

                StorePeriodicLogsOnLocalCache(CurrentCommissioningInfo, deviceLogs, CurrentSerialNumber);

                // The sizes of all retrieved logs are summed, so logs of 100, 200 and 50 bytes
                // report "350".
                foreach (var log in deviceLogs.Logs)
                {
                    logSize += log.Size;
                }
            }

            firebasePerformanceService?.SendTrace(new[] { "Size" }, new[] { logSize.ToString() });
        }
    }
}
