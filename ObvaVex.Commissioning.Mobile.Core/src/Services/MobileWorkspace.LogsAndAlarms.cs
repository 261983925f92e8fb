using CsvHelper;
using CsvHelper.Configuration;
using GalaSoft.MvvmLight.Ioc;
using ObvaVex;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using static ObvaVex.Commissioning.Mobile.CpcoWeb.CpcoWebApi_v2;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Utils;
using Newtonsoft.Json;
using Plugin.BluetoothLE;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using EmailMessage = Xamarin.Essentials.EmailMessage;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        public async Task RetrieveLogsFromCpcoWebV2(LoadingOperation operation)
        {
            if (CurrentCommissioningInfo == null || CurrentWorkspaceData == null)
            {
                return;
            }

            if (operation?.IsCanceled == true)
            {
                return;
            }

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            firebase?.StartTrace("Perf_LogsDownload");

            // Prepare currently open device logs file.
            var deviceLogs = new DeviceLogs(CurrentCommissioningInfo, DateTime.UtcNow);

            string logError = null;

            ulong deviceUUID = ulong.TryParse(DeviceInfo.SerialNumber, out var res) ? res : 0;
            try
            {
                using (var response = await CpcoWebApi_v2.PostLogs((HttpManager as CpcoWebManager_v2)?.ip, null, null, null))
                {
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return;
                    }

                    string responseMessage = await response.Content.ReadAsStringAsync();
                    CpcoV2_Response<LogsDataPayload> json = JsonConvert.DeserializeObject<CpcoV2_Response<LogsDataPayload>>(responseMessage);

                    if (json.error != null && json.error != 0)
                    {
                        // Error
                        return;
                    }

                    DateTime beforeTimeRequestUTC = DateTime.UtcNow;
                    DateTime? time = await Current.CanGetTimeAsync();
                    TimeSpan? netLatency = time.HasValue ? (beforeTimeRequestUTC - time.Value) : default(TimeSpan?);
                    deviceLogs.FromCpcoWebV2(deviceUUID, json.payload, GetLastManagedTargetLogDate(), netLatency);
                }
            }
            catch(Exception ex)
            {
                firebase?.StopTrace();
                logError = (ex.InnerException ?? ex).Message;
                Debug.WriteLine($"RetrieveLogsFromCpcoWebV2 ERROR: {ex.StackTrace}");
            }

            // Set device geolocation and store downloaded logs
            if (string.IsNullOrWhiteSpace(logError) && deviceLogs != null)
            {
                deviceLogs.Geolocation = GeolocationPosition.Unknown;
                StorePeriodicLogsOnLocalCache(CurrentCommissioningInfo, deviceLogs, deviceUUID);
            }

            firebase?.SendTrace();
        }

        public void GenerateLogsFile(string path, IEnumerable<LogItem> samples)
        {
            // Read value from extension configuration.
            RegistryService.TryGetValue("LogMgmtExtension", out string fileExtension, "xlsx");

            // Log analytics info.
            IFirebaseAnalyticsService firebase = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
            firebase?.PutString("pribero_LogsExport_ext", fileExtension);
            firebase?.LogEvent("Action_LogsExport");

            IFirebasePerformanceService firebasePerf = IoC.Instance.Resolve<IFirebasePerformanceService>();
            firebasePerf?.StartTrace("Perf_LogsExport");

            if (samples == null || samples.Count() <= 0)
            {
                DebugLogsUtils.WriteLine(ApplicaStrings.NoLogsToExport ?? "");
                IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.NoLogsToExport, null, DialogMessageType.Information, DialogButton.OK));
                return;
            }

            List<LogItem> columns = samples.DistinctBy((LogItem l) => l.LogId + "_" + l.VarName).OrderBy((LogItem l) => l.LogId + "_" + l.VarName).ToList();
            List<IGrouping<string, LogItem>> groupedData = samples.OrderBy((LogItem l) => l.Date).GroupBy((LogItem l) => l.TimeStampString).ToList();

            string[][] data = new string[groupedData.Count + 1][];
            data[0] = new string[columns.Count + 1];
            data[0][0] = " ";

            for (int c = 1; c < columns.Count + 1; c++)
            {
                LogItem col = columns[c - 1];
                string val_desc = ActiveLanguage?.GetValue(col.VarName);
                string val_uom = col.ISAI_UoM.HasValue ? ISAIConversionService.GetConvertedSymbol(col.ISAI_UoM) : BaseDataPresentationItem.ConversionService.GetSymbol(col.UoM);
                data[0][c] = col.VarName + (string.IsNullOrWhiteSpace(val_desc) ? string.Empty : " - " + val_desc) + (string.IsNullOrWhiteSpace(val_uom) ? string.Empty : " [" + val_uom + "]");
            }

            for (int r = 0; r < groupedData.Count; r++)
            {
                data[r + 1] = new string[columns.Count + 1];
                data[r + 1][0] = groupedData[r].Key;

                for (int c = 1; c < columns.Count + 1; c++)
                {
                    data[r + 1][c] = groupedData[r].FirstOrDefault(l => columns[c - 1].LogId == l.LogId && columns[c - 1].VarName == l.VarName)?.ConvertedTextValue ?? string.Empty;
                }
            }

            switch (fileExtension)
            {
                case "xlsx":
                    XlsxWriter.WriteEntries(data, path);
                    break;
                case "csv":
                    data.ToCsv(path, ",");
                    break;
                default:
                    break;
            }

            firebasePerf?.SendTrace(new string[] { "pribero_LogsExport_samples" }, new string[] { samples.Count().ToString() });
        }

        public async Task AutoSendLogs(DateTime? startTimeUtc = null, DateTime? endTimeUtc = null)
        {
            RegistryService.TryGetValue("LogMgmtDownloadOnConnection", out bool enableAutoSend, false);
            RegistryService.TryGetValue("LogMgmtAskSendLogsOnConnection", out bool askToSendOnConnection, false);

            if (!enableAutoSend || !askToSendOnConnection)
            {
                return;
            }

            string deviceName = (MenuTitle != null && !string.IsNullOrWhiteSpace(MenuTitle.Invoke())) ? MenuTitle() : ApplicaStrings.NamelessDevice;

            // Generate attachment
            IEnumerable<string> attachments = null;
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
            await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    List<LogItem> logs = await RetrieveStoredLogsForDeviceAsync(DeviceInfo?.SerialNumber, startTimeUtc, endTimeUtc);
                    if (logs == null || logs.Count <= 0)
                    {
                        return;
                    }

                    if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureAskToSendExport, DialogMessageType.Question, DialogButton.YesNo)) != Components.Services.DialogResult.Yes)
                    {
                        return;
                    }

                    // Filter logs based on custom data association filter if present
                    IniDataFilter autoSend = IoC.Instance.Resolve<LogManagementViewModel>().LoadFiltersFromPath(Paths.DataPresentationFolder)?.FirstOrDefault(filter => filter.VisualizationType == VisualizationType.AUTO_SEND);
                    if (autoSend != null)
                    {
                        logs = logs.Where(l => autoSend.DataAssociation.Any(assoc => assoc.LogName == l.LogName && (assoc.Vars == null || assoc.Vars.Count == 0 || assoc.Vars.ContainsValue(l.VarName)))).ToList();
                    }

                    string tempPath = LogSettingsViewModel.GetAttachmentSubtitle();
                    string now = ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)).Replace(":", ".");
                    RegistryService.TryGetValue("LogMgmtExtension", out string fileExtension, "xlsx");
                    string filename = ((!string.IsNullOrWhiteSpace(tempPath)) ? tempPath : $"{ApplicationUtils.RemoveInvalidCharacters(deviceName)}_{TargetOemInfo.OV_MachineCode}_{Workspace.Info.Version}") + $"_logs_{now}.{fileExtension}";
                    string path = Path.Combine(CommissioningConstants.DatabasesDir, filename);
                    GenerateLogsFile(path, logs);

                    attachments = new List<string> { path };
                }
                catch (Exception ex) 
                {
                    Debug.WriteLine(ex.StackTrace);
                    DialogService.ShowMessage(new DialogMessageSettings((ex.InnerException ?? ex).Message, null, DialogMessageType.Information, DialogButton.OK));
                }
            });

            // Delay so loading steps are visible
            if (attachments == null || attachments.Count() == 0)
            {
                return;
            }

            await Task.Delay(500);

            string reference = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
            string codeVersion = Workspace.Info?.Version;
            string subject = $"{ApplicaStrings.DataExportMailSubject} {deviceName} [{reference} v{codeVersion}]";
            string mails = LogSettingsViewModel.GetDefaultMails();

            SendAttachmentsViaMail(subject, attachments, to: mails?.Split(','));
        }

        public void ResetLogPresets(IEnumerable<string> presetKeys)
        {
            if (presetKeys == null || presetKeys.Count() <= 0 || !Directory.Exists(PersonalPaths.DataPresentationFolder))
            {
                return;
            }

            INIFile personalDataIniFile = new INIFile(PathUtils.Combine(PersonalPaths.DataPresentationFolder, Constants.DATA_INI_FILE_NAME)) { Encoding = System.Text.Encoding.UTF8 };
            INIFile personalDescIniFile = new INIFile(PathUtils.Combine(PersonalPaths.DataPresentationFolder, Constants.DESCR_INI_FILE_NAME)) { Encoding = System.Text.Encoding.UTF8 };

            presetKeys.ForEach(k =>
            {
                if (personalDataIniFile.SectionExists(k))
                {
                    personalDataIniFile.Remove(k);
                }

                if (personalDescIniFile.SectionExists(k))
                {
                    personalDescIniFile.Remove(k);
                }
            });

            personalDataIniFile.Save();
            personalDescIniFile.Save();
        }

        public async Task<List<LogItem>> RetrieveStoredLogsForDeviceAsync(string deviceUUID, DateTime? startTimeUtc = null, DateTime? endTimeUtc = null)
        {
            if (string.IsNullOrWhiteSpace(deviceUUID) || !await IoC.Instance.Resolve<ILogsDbService>().HasLogsForDevice(deviceUUID))
            {
                return null;
            }

            return await IoC.Instance.Resolve<ILogsDbService>().GetItemsForDeviceForPeriodAsync(deviceUUID, startTimeUtc, endTimeUtc);
        }

        public void ClearDataLogs()
        {
            _ = Task.Run(async () =>
            {
                if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureLogsWillBeDeletedDescription, ApplicaStrings.LogFeatureLogsWillBeDeletedQuestion, DialogMessageType.Question, DialogButton.YesNo)) != Components.Services.DialogResult.Yes)
                {
                    return;
                }

                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_LogsClear");

                List<string> keysToDelete = RegistryService.GetKeys().Where(k => k.StartsWith("DataLog-")).ToList();
                RegistryService.RemoveMultiple(keysToDelete);
                await IoC.Instance.Resolve<ILogsDbService>().CleanDBAsync();

                IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.OperationComplete, DialogMessageType.Success, DialogButton.OK), timeoutMillis: 2000);
            });
        }

        public async Task<List<AlarmInfoModel>> LoadAlarmsDataActive()
        {
            List<AlarmInfoModel> result = new List<AlarmInfoModel>();

            if (ConnectedDeviceType == DeviceType.CPCO_WEB_API_V2)
            {
                using (var response = await CpcoWebApi_v2.PostActiveAlarms((HttpManager as CpcoWebManager_v2)?.ip))
                {
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return result;
                    }

                    string responseMessage = await response.Content.ReadAsStringAsync();
                    CpcoV2_Response<AlarmActivePayload> json = JsonConvert.DeserializeObject<CpcoV2_Response<AlarmActivePayload>>(responseMessage);

                    if (json.error != null && json.error != 0)
                    {
                        // Error
                        return result;
                    }

                    if (json.payload?.alarms != null)
                    {
                        foreach (AlarmActive res in json.payload.alarms)
                        {
                            result.Add(new AlarmInfoModel()
                            {
                                AlarmCode = res.id.ToString(),
                                AlarmName = res.name,
                                Description = res.desc,
                                IsActive = true,
                                DateTimeEnd = null,
                            });
                        }
                    }
                }
            }
            else
            {
                foreach (ParamNameCode tuple in GetAlarmsParameterAssociationList())
                {
                    var value = tuple.ParamName.ValueUnion;
                    if (value.HasValue ? value.GetValueOrDefault().BOOL : false)
                    {
                        result.Add(new AlarmInfoModel()
                        {
                            AlarmCode = tuple.ParamCode?.Value ?? 0.ToString(),
                            AlarmName = tuple.ParamName.Name ?? tuple.ParamCode.Value,
                            Description = tuple.ParamName.Description ?? string.Empty,
                            IsActive = true,
                            DateTimeEnd = null
                        });
                    }
                }
            }

            // Return list sorted
            return result.OrderBy(a => a.AlarmName).ToList();
        }

#if false // another version of GetDeviceAlarms_HistoryProfibus (MobileWorkspace.AlarmHistory.cs), which the callers use: it reads alarm items of a log model that doesn't exist here
        public async Task<List<AlarmInfoModel>> LoadAlarmsDataHistory(LoadingOperation operation)
        {
            List<AlarmInfoModel> ret = new List<AlarmInfoModel>();

            AlarmDataLog alarmsLog = RetrieveLegacyAlarmsHistory(operation);
            if (alarmsLog != null)
            {
                List<AlarmInfoModel> alarms = new List<AlarmInfoModel>();
                ret = alarms;
                List<string> numberVerFail = new List<string>()
                {
                    GenericAlarm.FwVerReadFailure,
                    GenericAlarm.ModelNumberReadFailure,
                    GenericAlarm.BiosVerReadFailure,
                    GenericAlarm.VarTableVerReadFailure,
                    GenericAlarm.HwVerReadFailure,
                };
                foreach (BaseAlarmItem item in alarmsLog.Alarms)
                {
                    if (!(item is GenericAlarm alarm))
                    {
                        continue;
                    }

                    if (alarms.Exists((a) => a.AlarmName == alarm.AlarmDescription))
                    {
                        continue;
                    }

                    AlarmInfoModel log = new AlarmInfoModel()
                    {
                        AlarmCode = item.AlarmCode.ToString() ?? string.Empty,
                        AlarmName = $"{(numberVerFail.Contains(alarm.AlarmDescription) ? (item.Severity == AlarmSeverity.Alarm ? ApplicaStrings.LabelMissingVersion : ApplicaStrings.WarningMissingVersion) : alarm.AlarmDescription)}",
                        Description = $"{alarm.AlarmDescription}",
                        IsActive = alarm.IsActive,
                        DateTimeStart = alarm.TimestampDateTime,
                        DateTimeEnd = (alarm.ResetTimestamp != null) ? alarm.ResetTimestamp.Value.ToLocalTime() : default(DateTime?),
                    };

                    alarms.Add(log);
                }
            }
            else if (!operation.IsCanceled) // Alarms Log not present in Pribero controller
            {
                await Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                            ApplicaStrings.NotSupported,
                            ApplicaStrings.Log_NoAlarmsHistory,
                            DialogMessageType.Information,
                            DialogButton.OK
                        ));
                    });
                });
            }

            return ret;
        }
#endif

        public void CreateAlarmsCSV(IEnumerable<AlarmInfoModel> source, string path, bool hasTimestamps)
        {
            if (source == null || source.Count() <= 0)
            {
                DebugLogsUtils.WriteLine(ApplicaStrings.NoLogsToExport ?? "");
                IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.NoLogsToExport, null, DialogMessageType.Information, DialogButton.OK));
                return;
            }

            List<string> columns = new List<string>() {
                ApplicaStrings.Name,
                ApplicaStrings.Description,
            };

            if (hasTimestamps)
            {
                columns.Add(ApplicaStrings.AlarmTimeStart);
                columns.Add(ApplicaStrings.AlarmTimeStop);
            }

            List<AlarmInfoModel> alarms = null;
            if (hasTimestamps)
            {
                alarms = source.OrderBy(item => item.DateTimeStart).ThenBy(item => item.AlarmName).ToList();
            }
            else
            {
                alarms = source.OrderBy(item => item.AlarmName).ToList();
            }

            string[][] data = new string[alarms.Count + 1][];
            data[0] = new string[columns.Count];

            for (int c = 0; c < columns.Count; c++)
            {
                data[0][c] = columns[c];
            }

            for (int r = 0; r < alarms.Count; r++)
            {
                data[r + 1] = new string[columns.Count];
                data[r + 1][0] = alarms[r].AlarmName;
                data[r + 1][1] = alarms[r].Description;

                if (hasTimestamps)
                {
                    data[r + 1][2] = alarms[r].DateTimeStartText;
                    data[r + 1][3] = alarms[r].DateTimeEndText;
                }
            }

            // Read value from extension configuration.
            RegistryService.TryGetValue("LogMgmtExtension", out string fileExtension, "xlsx");
            switch (fileExtension)
            {
                case "xlsx":
                    XlsxWriter.WriteEntries(data, path);
                    break;
                case "csv":
                    data.ToCsv(path, ",");
                    break;
            }
        }

        public AlarmDataLog RetrieveLegacyAlarmsHistory(LoadingOperation operation)
        {
            DeviceLogs deviceLogs = null;
            try
            {
                // Stop periodic queries (must not be in execution for the duration of the download)
                StopMonitoring();

                ModbusDateTimeResponse legacyDeviceTime = LegacyManager.GetDeviceDateTime(CurrentSlaveIdResponse.SlaveAddress);
                deviceLogs = new DeviceLogs(CurrentCommissioningInfo, legacyDeviceTime == null ? DateTime.UtcNow : DateTime.Parse(new string(legacyDeviceTime?.MessageFrame.Slice(3, (int)legacyDeviceTime.ByteCount).Select(b => (char)b).ToArray())).ToUniversalTime());
                uint offset = 0;

                // Read first block for PackType and Version alone, to build the BaseDataLog
                (string Error, byte[] Bytes) = HandleReadLegacyAlarmsLogData(offset: offset, size: CompressionHeader.MinSize, operation: null, operationOffset: 0, operationTot: 0);
                if (!string.IsNullOrWhiteSpace(Error))
                {
                    // Error
                    return null;
                }

                CompressionHeader cHeader = CompressionHeader.Parse(Bytes);
                if (cHeader == null || cHeader.CompressionType != CompressionType.None)
                {
                    throw new ApplicationException("The CompressionType for Alarms Log must be to None - Alarm Logs always have to be uncompressed.");
                }

                offset += CompressionHeader.MinSize;
                deviceLogs.RetrieveLogs(HandleReadLegacyAlarmsLogData, offset, false, 0, operation: operation);
            }
            catch
            {
            }
            finally
            {
                StartMonitoring();
            }

            return deviceLogs?.Logs?.FirstOrDefault(x => x is AlarmDataLog) as AlarmDataLog;
        }
    }
}
