/*
 * LoadAsync loads a commissioning workspace in stages and stops at the first stage that fails or
 * is cancelled. It checks the OEM against a whitelist and builds commissioning info from supplied
 * parameters if there are any. It then makes sure the workspace package is present, reads the
 * manifest, checks the UI, and otherwise reads commissioning info from .stc or .xml files. From
 * that info it builds workspace data, fills in languages and profiles, applies a filter CSV, loads
 * the workspace, attaches watches and sets the profile. Finally it hooks monitoring events, sends
 * analytics and a performance trace, and starts HTTP monitoring; most failures show a dialog, call
 * Close and return.
 */
using Pribero.Compiler.Helpers;
using CsvHelper;
using ObvaVex;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.InternalErrors;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// parametersInfo lets the caller supply the parameter list directly, and filterNames
        /// narrows a file-loaded list. createWatch builds one watch per matched parameter.
        /// metricsLanguages are used only when the workspace has no languages of its own. When
        /// uiNeeded is true, the UI folder must contain index.htm.
        /// </summary>
        protected async Task LoadAsync(string target, string oemID, string projectGUID, string version, string machineCode, ConnectionType connectionType, ParameterInfo[] parametersInfo = null, LoadingOperation operation = null, bool uiNeeded = true, string[] filterNames = null, Func<ParameterInfo, IWatch> createWatch = null, LanguageData[] metricsLanguages = null)
        {
            // Resolved outside the try so the catch block can stop the trace; it may resolve to
            // null, hence every use goes through the null-conditional operator.
            var perfService = IoC.Instance.Resolve<IFirebasePerformanceService>();

            try
            {
                // The trace started here is stopped only in the catch block; the success path
                // instead reports its step timings through SendTrace near the end.
                perfService?.StartTrace("Perf_ConnectSteps");
                var firebaseService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                IsConnectionAlive = true;

                // An empty whitelist disables the check, so any OEM id is accepted. With a
                // whitelist of {"A"}, an oemID of "B" is rejected here before any path or package
                // work happens.
                if (CommissioningConstants.Whitelist_OEMID.Count > 0 && !CommissioningConstants.Whitelist_OEMID.Contains(oemID))
                {
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        // In verbose debug mode the dialog offers OK and Cancel, with Close as the
                        // second action; Close is also called right after either dialog.
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.MissingOrInvalidOemIDError, null, new Action[] { null, () => Close() }, DialogMessageType.Error, DialogButton.OkCancel));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.MissingOrInvalidOemIDError, DialogMessageType.Error, DialogButton.OK));
                    }
                    // Close is started and the method returns without waiting for it; every later
                    // branch that ends the load this way follows the same pattern.
                    Close()
                        .ConfigureAwait(false);
                    return;
                }

                // Within each language, values sharing a name are reduced to the first one, so
                // values X=1, X=2, Y become X=1, Y. A null array stays null.
                metricsLanguages = metricsLanguages?.Select(langData => new LanguageData { Name = langData.Name, Values = langData.Values.DistinctBy(val => val.Name).ToArray() }).ToArray();
                if (parametersInfo != null && parametersInfo.Length > 0)
                {
                    // Duplicate parameter names keep only their first occurrence, so the layout
                    // built below lists each name once.
                    parametersInfo = parametersInfo.DistinctBy(param => param.Name).ToArray();
                    ProjectVersion = version;
                    // Both path sets must point at the product before EnsureWorkspacePackage runs,
                    // because that call receives Paths and works in its folders.
                    Paths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);
                    PersonalPaths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);
                    // Guid.Parse throws on a malformed projectGUID, which lands in the catch
                    // block. The single "Parameters" layout lists every parameter in the order it
                    // was given.
                    CurrentCommissioningInfo = new CommissioningInfo
                    {
                        Parameters = parametersInfo,
                        Info = new ApplicationInfo
                        {
                            Guid = Guid.Parse(projectGUID),
                            Version = ProjectVersion,
                        },
                        Layouts = new CommissioningLayoutInfo[]
                        {
                            new CommissioningLayoutInfo()
                            {
                                Name = "Parameters",
                                Parameters = parametersInfo.Select(p=> new ParameterLayoutInfo() {
                                    Name = p.Name
                                }).ToArray()
                            }
                        }

                    };
                }
                // Cancellation is checked again after each lengthy stage, so a cancel takes effect
                // at the next checkpoint and not in the middle of a stage.
                if (operation != null && operation.IsCanceled)
                {
                    Close()
                        .ConfigureAwait(false);
                    return;
                }

                string errMsg = null;

                // When auto-connecting, the download runs under its own cancelable operation.
                // Cancelling the caller's operation is forwarded to it through the local handler
                // below.
                if (IsAutoConnecting)
                {
                    var tmpOperation = new LoadingOperation()
                    {
                        Cancelable = true
                    };

                    if (operation != null)
                        operation.Cancelled += OperationCancelled;

                    void OperationCancelled(object sender, EventArgs e)
                    {
                        tmpOperation.Cancel();
                    }

                    // GetToken is awaited as the last argument, so the token is fetched just
                    // before EnsureWorkspacePackage starts; a non-empty returned string is treated
                    // as an error message.
                    errMsg = await WorkspacePackageProvider.EnsureWorkspacePackage(PlatformService, Paths, tmpOperation, IsEnabledAutoPacketUpdate(RegistryService, ConnectivityProfilesService),
                        GetDeviceIdiom(), GetCategoryTargetToDownload(), GetCategoriesToDownload(), GetLanguagesToDownload(), GetEnvironment(), GetTenant(), await GetToken());

                    // The forwarding handler is detached once the download ends, so later cancels
                    // of the caller's operation no longer reach tmpOperation.
                    if (operation != null)
                        operation.Cancelled -= OperationCancelled;
                }
                else
                {
                    errMsg = await WorkspacePackageProvider.EnsureWorkspacePackage(PlatformService, Paths, operation, IsEnabledAutoPacketUpdate(RegistryService, ConnectivityProfilesService),
                        GetDeviceIdiom(), GetCategoryTargetToDownload(), GetCategoriesToDownload(), GetLanguagesToDownload(), GetEnvironment(), GetTenant(), await GetToken());
                }

                if (operation != null && operation.IsCanceled)
                {
                    Close()
                        .ConfigureAwait(false);
                    return;
                }
                // A package error is logged and shown, but the load continues with whatever files
                // are already on disk; the project topic is set only when there was no error.
                if (!string.IsNullOrEmpty(errMsg))
                {
                    DebugLogsUtils.WriteLine($"{errMsg}");
                    DialogService.ShowMessage(new DialogMessageSettings(errMsg, ComponentsStrings.Error, DialogMessageType.Information, DialogButton.OK));
                }
                else
                {
                    // A load without the parameters (CPCO web) reads its commissioning info from the package below.
                    SetProjectTopic(CurrentCommissioningInfo?.Info.Guid.ToString() ?? projectGUID);
                }

                // The manifest is read from the path prepared above; when it is non-null and
                // verbose debug is on, its details are shown.
                ProductManifest = ProductManifest.Load(Paths.ManifestFilePath);
                if (operation != null && operation.IsCanceled)
                {
                    Close()
                        .ConfigureAwait(false);
                    return;
                }
                if (PlatformService.IsVerboseDebugEnabled && ProductManifest != null)
                {
                    ShowDebugInfo(ProductManifest);
                }

                //****************** UI
                if (uiNeeded && !File.Exists(PathUtils.Combine(GetCurrentUIFolderPath(), "index.htm")) && !IsPriberoUser)
                {
                    // Reached when a UI is required, index.htm is missing from the current UI
                    // folder and the user is not a Pribero user. Unlike most failures, this branch
                    // returns without calling Close.
                    DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.InvalidContent, ComponentsStrings.Error, DialogMessageType.Information, DialogButton.OK));
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings("UI is needed", CommissioningStrings.DiagnosisInfo, DialogMessageType.Information, DialogButton.OK));
                    }
                    return;
                }

                //****************** XML
                //Se la commissioning info non è stata ancora caricata in un'altra fase, provo a caricarla cercando un file stc
                if (CurrentCommissioningInfo == null && Directory.Exists(Paths.MemoryLayoutFolder))
                {
                    // This block runs only when no commissioning info was built from
                    // parametersInfo. Only the first .stc match is loaded.
                    string stcFile = Directory
                        .GetFiles(Paths.MemoryLayoutFolder, "*.stc")
                            .FirstOrDefault();

                    if (stcFile != null)
                    {
                        CurrentCommissioningInfo = CommissioningInfo.Load(stcFile);
                    }
                    // The extension test ignores case. When an .xml file exists, its result is
                    // assigned over whatever the .stc file produced.
                    string isaiFile = Directory.GetFiles(Paths.MemoryLayoutFolder, "*", SearchOption.TopDirectoryOnly).FirstOrDefault(f => f.ToLower().EndsWith(".xml"));

                    if (isaiFile != null)
                    {
                        CurrentCommissioningInfo = LoadCommissioningInfoFromIsaiXml(isaiFile, null);
                    }

                    // filterNames applies only to file-loaded info. For example, with filterNames
                    // {"B","A"} and parameters A, B, C, the parameters become A, B in their
                    // original order. Every Parameters-type layout is replaced by one layout
                    // listing B, A in filter order, and layouts of other types are kept.
                    if (CurrentCommissioningInfo != null && filterNames != null)
                    {
                        CommissioningLayoutInfo[] onlineDumpLayouts = new[] { new CommissioningLayoutInfo() { Name = "Parameters", Type = CommissioningLayoutType.Parameters, Parameters = filterNames.Select(name => new ParameterLayoutInfo { Name = name }).ToArray() } };

                        CurrentCommissioningInfo.Parameters = CurrentCommissioningInfo.Parameters.Where(p => filterNames.Contains(p.Name)).ToArray();
                        CurrentCommissioningInfo.Layouts = CurrentCommissioningInfo.Layouts.Where(l => l.Type != CommissioningLayoutType.Parameters)
                                             .Union(onlineDumpLayouts)
                                             .ToArray();
                    }
                }

                // Neither the supplied parameters nor the package files produced commissioning
                // info, so there is nothing to load.
                if (CurrentCommissioningInfo == null)
                {
                    DebugLogsUtils.WriteLine($"Xml not found or invalid.");
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings($"Xml not found or invalid.", CommissioningStrings.DiagnosisInfo, DialogMessageType.Information, DialogButton.OK));
                    }
                    Close()
                        .ConfigureAwait(false);
                    return;
                }
                // A parameter with a blank or whitespace name aborts the load, because the later
                // stages match parameters by name.
                if (CurrentCommissioningInfo.Parameters.Any(p => string.IsNullOrWhiteSpace(p.Name)))
                {
                    DebugLogsUtils.WriteLine($"{ApplicaStrings.GetParametersMetadataError}");

                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GetParametersMetadataError, null, new Action[] { null, () => Close() }, DialogMessageType.Information, DialogButton.OkCancel));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GetParametersMetadataError, DialogMessageType.Error, DialogButton.OK));
                    }
                    Close()
                        .ConfigureAwait(false);
                    return;
                }

                //****************** WORKSPACE
                CurrentWorkspaceData = TryGetWorkspaceData(CurrentCommissioningInfo);

                // TryGetWorkspaceData returned null for this commissioning info; the dialog and
                // Close pattern matches the other load failures.
                if (CurrentWorkspaceData == null)
                {
                    DebugLogsUtils.WriteLine($"{CommissioningStrings.DiagnosisInfo}:{ApplicaStrings.UnableToLoadWorkspace}");
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, null, new Action[] { null, () => Close() }, DialogMessageType.Error, DialogButton.OkCancel));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                    }
                    Close()
                        .ConfigureAwait(false);
                    return;
                }

                // d is the first timing sample: whole milliseconds since the operation started,
                // truncated by the cast, so 1532.9 ms becomes "1532". It is sent later as step1.
                string d = $"{(long)(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}";

                // The progress title and message are updated only for a manual load; the title
                // format receives 2 and 2.
                if (!IsAutoConnecting)
                {
                    operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 2);
                    operation.Message = CommissioningStrings.OpeningWorkspace;
                }

                // In verbose debug mode only, a warning reports the parameter count when there are
                // 100 or more parameters.
                if (PlatformService.IsVerboseDebugEnabled && CurrentWorkspaceData.Parameters.Length >= 100)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(string.Format(ApplicaStrings.WarningTooMuchParameters, CurrentWorkspaceData.Parameters.Length), 
                                                                                        CommissioningStrings.DiagnosisInfo, DialogMessageType.Warning, DialogButton.OK));
                }
                if (operation != null && operation.IsCanceled)
                {
                    Close()
                        .ConfigureAwait(false);
                    return;
                }

                //Se il file Languages.csv non è stato trovato o non è riuscito a caricare lingue, carico quelle dai metric service (se ci sono)
                List<LanguageData> languages = new List<LanguageData>(CurrentWorkspaceData.Languages);
                // Metrics languages are used only when the workspace has none. A language is
                // skipped if its name is already present, so metrics "en", "en", "it" add the
                // first "en" and "it".
                if (languages.Count == 0)
                {
                    foreach (var metricLanguage in metricsLanguages ?? new LanguageData[0])
                    {
                        if (!languages.Any(item =>
                            item.Name == metricLanguage.Name))
                        {
                            languages.Add(metricLanguage);
                        }
                    }
                    CurrentWorkspaceData.Languages = languages.ToArray();
                }

                // As a last resort, a single "default" language is built from the first .xml file.
                // Each n, d pair in its isai_ext.e entries becomes a LanguageValue, and any
                // missing link in that chain yields an empty value array.
                if (languages.Count == 0 && Directory.Exists(Paths.MemoryLayoutFolder))
                {
                    string isaiFile = Directory.GetFiles(Paths.MemoryLayoutFolder, "*", SearchOption.TopDirectoryOnly).FirstOrDefault(f => f.ToLower().EndsWith(".xml"));
                    if (isaiFile != null)
                    {
                        var isaiFileDecoded = ISAIHelper.Load(isaiFile);
                        languages.Add(new LanguageData() { Name = "default", Values = isaiFileDecoded?.isai_ext?.e?.Select(e => new LanguageValue(e.n, e.d)).ToArray() ?? new LanguageValue[] { } });
                    }
                }

                // Assigning again also covers the case where the .xml fallback added a language
                // after the earlier assignment.
                CurrentWorkspaceData.Languages = languages.ToArray();

                List<ProfileData> profiles = new List<ProfileData>(CurrentWorkspaceData.Profiles);

                // Pribero users get an extra profile that holds a ParameterData built from every
                // workspace parameter.
                if (IsPriberoUser)
                {
                    var reservedProfile = new ProfileData("ReservedPriberoProfile")
                    {
                        Parameters = CurrentWorkspaceData.Parameters.Select(p => new ParameterData(p)).ToArray(),
                    };
                    // This query is deferred and is evaluated again for each Contains check in the
                    // loop. It selects parameters that are writable and carry
                    // WritePasswordProtected.
                    var nonConnParamsWithWritePassword = CurrentWorkspaceData.Parameters.Where(item =>
                        item.Attributes != null &&
                        item.Attributes.Contains(ParameterAttributes.WritePasswordProtected) &&
                        item.ReadOnly == false);
                    foreach (var param in reservedProfile.Parameters)
                    {
                        // Matching parameters get Extended appended to their attributes; the other
                        // attributes are kept in order.
                        if (nonConnParamsWithWritePassword.Contains(param))
                        {
                            param.Attributes = param.Attributes.Concat(new[] { ParameterAttributes.Extended }).ToArray();
                        }
                    }
                    profiles.Add(reservedProfile);
                }
                // When the workspace has no profiles and the user is not a Pribero user, a single
                // profile with an empty name holding all parameters is created, so SetProfile
                // always has at least one profile.
                if (profiles.Count == 0)
                {
                    profiles.Add(new ProfileData(string.Empty) { Parameters = CurrentWorkspaceData.Parameters });
                }

                CurrentWorkspaceData.Profiles = profiles.ToArray();

                // i is the second timing sample, taken after languages and profiles are prepared;
                // it is reported as step2.
                string i = $"{(long)(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}";

                if (operation != null && operation.IsCanceled)
                {
                    Close()
                        .ConfigureAwait(false);
                    return;
                }

                // filter.csv is checked before filtro.csv in the UI folder; the first file that
                // exists is used, and with neither present no filtering happens.
                string actualFiltroPath = new[] {
                    PathUtils.Combine(GetCurrentUIFolderPath(), "filter.csv"),
                    PathUtils.Combine(GetCurrentUIFolderPath(), "filtro.csv")
                }.FirstOrDefault(path => File.Exists(path));

                if (!string.IsNullOrWhiteSpace(actualFiltroPath))
                {
                    using (var reader = File.OpenText(actualFiltroPath))
                    {
                        // The CSV is semicolon-delimited with a header row and is parsed with the
                        // invariant culture; rows map to FilterRow by header.
                        CsvReader csv = new CsvReader(reader, new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = true, Delimiter = ";" });
                        List<FilterRow> records = csv.GetRecords<FilterRow>().ToList();
                        // A parameter is kept only if some row has its exact name and an Exists
                        // value of exactly "yes", so the match is case-sensitive. Kept parameters
                        // follow the position of their first matching row: rows A yes, B no, C yes
                        // and parameters C, A, B give A, C.
                        CurrentWorkspaceData.Parameters = CurrentWorkspaceData.Parameters
                            .Where(parameter => records.Any(row => row.Name == parameter.Name && row.Exists == "yes"))
                            .OrderBy(p => records.IndexOf(records.First(r => r.Name == p.Name)))
                            .ToArray();
                        // Language values are filtered by the same rule but keep their existing
                        // order, so they stay in line with the kept parameters.
                        CurrentWorkspaceData.Languages = CurrentWorkspaceData.Languages.Select(l => new LanguageData()
                        {
                            Name = l.Name,
                            Values = l.Values.Where(parameter => records.Any(row => row.Name == parameter.Name && row.Exists == "yes")).ToArray()
                        })
                        .ToArray();
                    }
                }



                // A result that reports NotOk aborts the load. Only verbose mode shows the
                // detailed result text; otherwise a generic message is shown.
                var result = LoadWorkspace(CurrentWorkspaceData);

                if (result.NotOk())
                {
                    DebugLogsUtils.WriteLine($"{CommissioningStrings.DiagnosisInfo}:{result.ToString()}");
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(result.ToString(), CommissioningStrings.DiagnosisInfo, new Action[] { null, () => Close() }, DialogMessageType.Information, DialogButton.OkCancel));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                    }
                    Close()
                        .ConfigureAwait(false);
                    return;
                }
                if (operation != null && operation.IsCanceled)
                {
                    Close()
                        .ConfigureAwait(false);
                    return;
                }

                // Watches are attached by exact, case-sensitive name match against the
                // commissioning info. Workspace parameters with no matching info get no watch.
                if (createWatch != null)
                {
                    foreach (var parameter in Workspace.Parameters)
                    {
                        var info = CurrentCommissioningInfo.Parameters
                                    .FirstOrDefault(p => p.Name.Equals(parameter.Name));
                        if (info != null)
                        {
                            parameter.Watch = createWatch(info);
                        }
                    }
                }

                // SetProfile reports failure as a non-empty string; null or whitespace means
                // success.
                var resSets = SetProfile();


                if (!string.IsNullOrWhiteSpace(resSets))
                {
                    DebugLogsUtils.WriteLine($"{ApplicaStrings.UnableToLoadWorkspace}:{resSets}");
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(resSets, ApplicaStrings.UnableToLoadWorkspace, new Action[] { null, () => Close() }, DialogMessageType.Information, DialogButton.OkCancel));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                    }
                    Close()
                        .ConfigureAwait(false);
                    return;
                }
                if (operation != null && operation.IsCanceled)
                {
                    Close()
                        .ConfigureAwait(false);
                    return;

                }
                // Every active-profile parameter that has a watch is marked as monitored, visiting
                // them in RowIndex order.
                foreach (var parameter in ActiveProfile.Parameters.OrderBy(p => RowIndex(p)).ToArray())
                {
                    if (parameter.Watch != null)
                    {
                        parameter.Watch.IsMonitored = true;
                    }
                }

                // When the first monitoring pass finishes, FirstMonitoringCompleted is set and
                // OnLoadCompleted runs again, in addition to the call made below.
                HttpManager.FirstMonitoringCompleted += (_, __) =>
                    {
                        FirstMonitoringCompleted = true;
                        OnLoadCompleted();
                    };

                // The handler is removed before it is added, and it makes WritePending follow the
                // list-message processing flag.
                HttpManager.WriteStatusChanged -= OnListMessageProcessingChanged;
                HttpManager.WriteStatusChanged += OnListMessageProcessingChanged;

                void OnListMessageProcessingChanged(object sender, bool isProcessingListMessage)
                {
                    if (isProcessingListMessage)
                    {
                        WritePending = true;
                    }
                    else
                    {
                        WritePending = false;
                    }
                }

                (ErrorWizard, Wizard) = WizardHelper.LoadAndValidate(Paths.WizardPath);
                // A connection type set earlier is kept; the argument is used only when the
                // current value is NONE.
                if (ConnectionType == ConnectionType.NONE)
                {
                    ConnectionType = connectionType;
                }

                // These analytics values describe the connection, device, project and profile.
                // They are all sent together by the Action_Connect event logged below.
                firebaseService?.PutString("pribero_Connect_connection_type", $"{ConnectionType}");
                firebaseService?.PutString("pribero_Connect_autoconnection", $"{IsAutoConnecting}");
                firebaseService?.PutString("pribero_Connect_channel_password", IsChannelPasswordProtected.ToString());
                firebaseService?.PutString("pribero_Connect_hw_core", $"{ConnectedDeviceType}");
                firebaseService?.PutLong("pribero_Connect_hw_code", HWCode);
                firebaseService?.PutLong("pribero_Connect_hw_type", MachineType);
                firebaseService?.PutString("pribero_Connect_hw_os", DeviceInfo?.FirmwareVersion ?? "");
                firebaseService?.PutString("pribero_Connect_oem_id", Paths.OemId ?? "");
                firebaseService?.PutString("pribero_Connect_machine_code", Paths.MachineCode ?? "");
                firebaseService?.PutString("pribero_Connect_project_guid", $"{CurrentCommissioningInfo.Info.Guid}");
                firebaseService?.PutString("pribero_Connect_project_ver", CurrentCommissioningInfo.Info.Version ?? "");
                var projectType = GetEnvironment();
                // A blank environment is reported as "PUBLIC".
                projectType = string.IsNullOrWhiteSpace(projectType) ? "PUBLIC" : projectType;
                firebaseService?.PutString("pribero_Connect_cm_env", projectType ?? "");
                firebaseService?.PutString("pribero_Connect_profile", ActiveProfile.Name ?? "");
                firebaseService?.LogEvent("Action_Connect");

                // Trace names and values pair by position. deviceInfo is
                // "HWCode|MachineType|Guid|Version", step1 is d, step2 is i, step3 is the fixed
                // "0", and step4 is the elapsed milliseconds at this point.
                perfService?
                    .SendTrace(new[] { "pribero_ConnectSteps_deviceInfo", "pribero_ConnectSteps_step1", "pribero_ConnectSteps_step2", "pribero_ConnectSteps_step3", "pribero_ConnectSteps_step4" },
                                        new[] { $"{HWCode}|{MachineType}|{CurrentCommissioningInfo.Info.Guid}|{CurrentCommissioningInfo.Info.Version}",
                                        d, i, "0", $"{(long)(DateTime.Now - operation.StartTime).Value.TotalMilliseconds}" });


                // OnLoadCompleted runs before monitoring starts, and the handler above calls it
                // again after the first monitoring pass.
                OnLoadCompleted();
                HttpManager.StartMonitoring();

                // When the home view model type is WizardViewModel, an Action_Wizard analytics
                // event is logged in addition to Action_Connect.
                if(MasterPageViewModel.GetHomeViewModelType.Invoke().Equals(typeof(ObvaVex.Commissioning.Mobile.UI.ViewModels.WizardViewModel)))
                {
                    IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_Wizard");
                }

                firebaseService = null;
            }
            catch (Exception ex)
            {
                // Any exception in the stages above stops the performance trace, logs the message
                // with its stack trace and closes the workspace. Only verbose mode shows the stack
                // trace in the dialog.
                perfService?.StopTrace();
                DebugLogsUtils.WriteLine($"{ApplicaStrings.UnableToLoadWorkspace} {ex.Message}:{ex.StackTrace}");
                if (PlatformService.IsVerboseDebugEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings($"{ex.Message}:{Environment.NewLine}{ex.StackTrace}", ApplicaStrings.UnableToLoadWorkspace, new Action[] { null, () => Close() }, DialogMessageType.Information, DialogButton.OkCancel));
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                }
                Close()
                    .ConfigureAwait(false);
            }
        }
    }
}
