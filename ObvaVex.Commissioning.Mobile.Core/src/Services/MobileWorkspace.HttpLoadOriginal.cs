// The body that MobileWorkspace.LoadWorkspace.cs's LoadWorkspaceHttp held, moved here and kept out of the build: it comes from
// another code base (a loading manager, remote configuration, priority caches and checksum services that exist
// nowhere here). LoadWorkspaceHttp runs this code base's HTTP load, LoadAsync (MobileWorkspace.HttpLoad.cs), instead.
#if false
                operation.Report(CommissioningStrings.RetrieveDevInfo, 30);

                var deviceInfo = await HttpManager.GetDeviceInfoAsync();

                DeviceInfo = deviceInfo;

                ProjectVersion = version;

                if (string.IsNullOrWhiteSpace(version))
                {
                    throw new CommissioningException(CommissioningCoreErrors.WorkspaceLoadGenericErrorId.GetDescription());
                }

                if (deviceInfo == null)
                {
                    throw new CommissioningException(CommissioningCoreErrors.DeviceNotConnectedErrorId.GetDescription());
                }
                else if (parametersInfo == null)
                {
                    parametersInfo = deviceInfo.Parameters;
                }

                Paths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);
                PersonalPaths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);

                var isAlarmsEmpty = false;
                var isMetricsEmpty = false;

                operation.Report(CommissioningStrings.CheckingCloudContent, 45);
                CheckCloudAlarms(operation, uiNeeded);
                isAlarmsEmpty = NeedSkipWorkspaceAlarmsLoading || LoadingManager.Alarms?.Count() <= 0;

                operation.Report(CommissioningStrings.CheckingCloudContent, 60);
                CheckCloudMetrics(operation, uiNeeded);
                isMetricsEmpty = NeedSkipWorkspaceMetricsLoading || LoadingManager.MetricsByCategory.SelectMany(p => p.Value).Count() <= 0;

                if (isAlarmsEmpty && isMetricsEmpty)
                {
                    // no alarms or metric to load

                    if (uiNeeded && PlatformService.IsVerboseDebugEnabled)
                    {
                        var serializedDevInfo = await JsonUtils.Serialize(DeviceInfo);

                        DebugLogsUtils.WriteLine(string.Format(CommissioningStrings.OpenWorkspaceErrorDeviceMessage, "Firmware_not_in_DB", serializedDevInfo, "not_applicabile") + '\n' +
                        CommissioningStrings.OpenWorkspace_Cause_NoAlarmsMetrics);

                        DialogService.ShowMessage(new DialogMessageSettings(
                            string.Format(CommissioningStrings.OpenWorkspaceErrorDeviceMessage, "Firmware_not_in_DB", serializedDevInfo, "not_applicabile"), null,
                            new Action[] { null,
                                () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.OpenWorkspace_Cause_NoAlarmsMetrics, TroubleshootingStrings.OpenWorkspace_Suggestion_NoAlarmsMetrics)) }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                    }

                    throw new CommissioningException(CommissioningCoreErrors.WorkspaceLoadGenericErrorId.GetDescription());
                }

                if (!DialogService.StillOpen(operation))
                {
                    LoadingManager.CleanAll();

                    return;
                }

                var loggingSuccessfullyExecuted = await TryExecutingLoggingCodeAsync(priority, parameters, filterNames, createWatch, operation, showPopupOnError: !isAlarmsEmpty || !isMetricsEmpty);

                if (loggingSuccessfullyExecuted)
                {
                    CurrentLanguage = ApplicationConstants.DefaultLanguage;
                    CacheViewedWorkspacePriority(priority);
                }
                else
                {
                    LoadingManager.CleanAll();

                    IoC.Instance.Resolve<ILogService>().LogEvent("Cloud_landmine_error");

                    string message = null;

                    if (NeedToCheckTargetModelChecksum(deviceInfo))
                    {
                        var modelFile = Path.Combine(Paths.Model, ObvaVex.Targeting.Constants.LegacyTargetModelFileName);
                        var checksum = Path.GetFileNameWithoutExtension(modelFile);
                        var projectServiceName = string.Format(ObvaVex.Targeting.ChecksumConstants.CurrentProjectServiceNameRuntime, checksum);
                        var projectServicePath = Path.Combine(Paths.Model, projectServiceName);

                        var resultMessage = $"{TargetMap?.ProjectName}\nstatus = {TargetMap?.ProjectStatus}\n{projectServicePath}:{File.Exists(projectServicePath)}";
                        resultMessage += $"\nmodelFile = {modelFile}\nchecksum: {checksum}";
                        DebugLogsUtils.WriteLine(resultMessage);

                        message = string.Format(CommissioningStrings.OpenWorkspaceErrorChecksumMessage, checksum);
                    }
                    else
                    {
                        var firmware = IoC.Instance.Resolve<IFirebaseRemoteConfigurationService>().GetFirmwareValue();
                        var bootloader = IoC.Instance.Resolve<IFirebaseRemoteConfigurationService>().GetBootloaderValue();
                        var serializedDevInfo = await JsonUtils.Serialize(DeviceInfo);

                        DebugLogsUtils.WriteLine(string.Format(CommissioningStrings.OpenWorkspaceErrorDeviceMessage, firmware, serializedDevInfo, bootloader));
                        message = string.Format(CommissioningStrings.OpenWorkspaceErrorDeviceMessage, firmware, serializedDevInfo, bootloader);
                    }

                    DialogService.ShowMessage(new DialogMessageSettings(message, null, new Action[] { null, () => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.UnexpectedDeviceCause, TroubleshootingStrings.UnexpectedDeviceSuggestion)) }, DialogMessageType.Error, DialogButton.OKTroubleshooting));

                    throw new CommissioningException(CommissioningCoreErrors.WorkspaceLoadGenericErrorId.GetDescription());
                }

                if (deviceInfo == null)
                {
                    this.CurrentDeviceOemInfo = null;
                }
                else
                {
                    var key = PersonalizationConstants.Oem_Machine_Map(deviceInfo.MachineCode);
                    var data = SettingsUtils.RetrieveObject<IDictionary<Guid, IDictionary<string, string>>>(key) ?? new Dictionary<Guid, IDictionary<string, string>>();

                    if (!data.ContainsKey(TargetOemInfo.OemId))
                    {
                        data.Add(TargetOemInfo.OemId, new Dictionary<string, string>());
                    }

                    data[TargetOemInfo.OemId][deviceInfo.LoginName] = TargetOemInfo.MachineCode;

                    SettingsUtils.StoreObject(key, data);
                    this.CurrentDeviceOemInfo = data;
                }

                operation.Report(CommissioningStrings.CheckingCloudContent, 75);

                var serviceAlarms = ServiceAlarms = uiNeeded ? LoadingManager.Alarms?.ToList() : ServiceAlarmsFromDevice;

                PopulateQuickConnectionCache(projectGUID, $"{version}.{machineCode}", DATABASE_HELPER.Current.GetOemImageAsync(oemID).FileName, this.ActualPriority, serviceAlarms);

                if (uiNeeded)
                {
                    CheckGeolocalization();

                    SortAlarmsAndMetrics();
                }
#endif
