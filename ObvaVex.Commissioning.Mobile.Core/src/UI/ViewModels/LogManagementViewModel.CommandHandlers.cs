/*
 * Handles the log page's commands: exporting, editing or restoring presets, pausing, refreshing,
 * chart limits, settings, and picking the time window or preset. Most handlers run their work
 * through Task.Run or TaskUtils.DoAction, away from the calling thread. Handlers that change
 * presets or limits clear SkipRefresh and RefreshLiveScript and then call InitializeData to reload
 * the page. GetElementsByIndex is the helper that ReadConfiguration uses to pair ini value lists
 * with variable keys.
 */
using File2CFHelper;
using GalaSoft.MvvmLight.Command;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Needs a selected preset key and a selected page, otherwise it does nothing. The rest
        /// runs in the background. The file is generated inside a loading operation, then mailed or
        /// shared once the operation has ended.
        /// </summary>
        private void ExecuteExportLog()
        {
            if (string.IsNullOrWhiteSpace(SelectedDataFilter?.FilterKey) || !SelectedPage.HasValue)
            {
                return;
            }

            Task.Run(async () =>
            {
                IEnumerable<string> attachments = null;
                ExportType exportType = ExportType.SendEmail;
                await this.LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading), async () =>
                {
                    // Live pages export the parameter history, while other pages export the logs
                    // of the current preset.
                    IEnumerable<LogItem> samples = SelectedPage == VisualizationType.LIVE ? GetParametersHistory() : LogsForCurrentFilter;
                    (string FileName, ExportType ExportType, (DateTime Start, DateTime End)? Period)? result = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest()
                    {
                        AskForName = true,
                        DefaultFileName = LogSettingsViewModel.GetAttachmentSubtitle(),
                        PeriodLimit = SelectedPage == VisualizationType.LIVE ? null : ((DateTime Start, DateTime End)?)(samples?.Count() > 0 ? samples.Min(l => l.LocalDate) : DateTime.Today.AddDays(-LogSettingsViewModel.DayCountToExport()), DateTime.Today.AddDays(1).AddSeconds(-1)),
                        DefaultStart = new DateTime?[] { samples?.Count() > 0 ? samples.Min(l => l.LocalDate) : (DateTime?)null, DateTime.Today.AddDays(-LogSettingsViewModel.DayCountToExport()) }.Max()
                    });
                    // A cancelled popup returns only from the inner lambda. attachments stays
                    // null, so the check after the operation also stops the export.
                    if (!result.HasValue)
                    {
                        return;
                    }

                    exportType = result.Value.ExportType;

                    string deviceName = !string.IsNullOrEmpty(MobileWorkspace.Current.BleDeviceName) ? MobileWorkspace.Current.BleDeviceName : "no_name";
                    // Invalid characters are removed and colons become dots so the timestamp can
                    // be used in a file name.
                    string dateTime = ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)).Replace(":", ".");

                    RegistryService.TryGetValue<string>("LogMgmtExtension", out string extension, "xlsx");
                    // Example: with no name entered, the result is "<device>_<machine
                    // code>_<version>_logs_<timestamp>.xlsx" in the databases folder. The
                    // extension comes from the registry and defaults to xlsx.
                    string filePath = Path.Combine(CommissioningConstants.DatabasesDir, $"{(!string.IsNullOrWhiteSpace(result.Value.FileName) ? result.Value.FileName : deviceName + "_" + MobileWorkspace.Current.TargetOemInfo.OV_MachineCode + "_" + MobileWorkspace.Current.Workspace.Info.Version)}_logs_{dateTime}.{extension}");

                    // Both period bounds are inclusive, and a null bound leaves that side open.
                    if (result.Value.Period != null)
                    {
                        // Filter data
                        samples = samples.Where(s => (result?.Period?.Start == null || s.LocalDate >= result?.Period?.Start) && (result?.Period?.End == null || s.LocalDate <= result?.Period?.End)).ToList();
                    }

                    MobileWorkspace.Current.GenerateLogsFile(filePath, samples);
                    attachments = new List<string>() { filePath };
                    // Only files that actually exist are kept, so a generation that wrote nothing
                    // ends the export at the next check.
                    attachments = attachments?.Where(path => File.Exists(path))?.ToList();
                });

                if (attachments == null || attachments.Count() == 0)
                {
                    return;
                }

                await Task.Delay(500);

                switch (exportType)
                {
                    case ExportType.SendEmail:
                        // Get title for mail subject:
                        string deviceName = (MobileWorkspace.Current.MenuTitle != null && !string.IsNullOrWhiteSpace(MobileWorkspace.Current.MenuTitle.Invoke())) ? MobileWorkspace.Current.MenuTitle.Invoke() : ApplicaStrings.NamelessDevice;
                        // The subject reads "<subject text> <menu title or nameless-device text>
                        // [<code> v<version>]". The code is OV_MachineCode when OV_OemID is valid,
                        // and MachineCode otherwise.
                        var oemId = MobileWorkspace.Current.TargetOemInfo.OV_OemID.IsValid() ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode;
                        var workspaceVersion = MobileWorkspace.Current.Workspace.Info?.Version;
                        string mailSubject = ApplicaStrings.DataExportMailSubject + " " + deviceName + " [" + oemId + " v" + workspaceVersion + "]";
                        var defaultEmails = LogSettingsViewModel.GetDefaultMails();
                        // Default recipients are a comma-separated registry string, and to is null
                        // when none is stored.
                        MobileWorkspace.Current.SendAttachmentsViaMail(mailSubject, attachments, null, bodyIsHtml: false, to: defaultEmails?.Split(new[] { ',' }));
                        break;

                    case ExportType.ShareWith:
                        (IoC.Instance.Resolve<IDialogService>() as ObvaVex.Commissioning.Mobile.Services.MobileDialogService).SaveFile(attachments.ToArray());
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Works only for custom presets. The editor receives the default presets from the data
        /// presentation folder whose keys are used on the current page. Outside LIVE, it gets only
        /// those presets that list at least one variable.
        /// </summary>
        private void ExecuteEditFilter()
        {
            if (!(SelectedDataFilter?.IsCustom ?? false))
            {
                return;
            }

            TaskUtils.DoAction(() =>
            {
                EditLogFilterViewModel editLogFilterViewModel = IoC.Instance.Resolve<EditLogFilterViewModel>();
                editLogFilterViewModel.SelectedDataFilter = SelectedDataFilter;
                IEnumerable<string> filterKeysForCurrentPage = IniFilters.Where(f => f.VisualizationType == SelectedPage).Select(f => f.FilterKey);
                IEnumerable<IniDataFilter> defaultFilters = LoadFiltersFromPath(MobileWorkspace.Current.Paths.DataPresentationFolder, DataIniKind.Default).Where(f => filterKeysForCurrentPage.Contains(f.FilterKey));
                if (SelectedPage != VisualizationType.LIVE)
                {
                    defaultFilters = defaultFilters.Where(f => f.DataAssociation.Any(assoc => assoc.Vars.Count > 0));
                }

                editLogFilterViewModel.LoadedFilters = defaultFilters.ToList();
                editLogFilterViewModel.LogsForCurrentDevice = LogsForCurrentDevice;
                // After a save, refresh is allowed again and the page is reloaded inside a loading
                // operation before a two-second confirmation is shown.
                editLogFilterViewModel.OnSave = () =>
                {
                    LoadingOperation loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                    LoadingService.ExecuteOperationAsync(loadingOperation, () =>
                    {
                        SkipRefresh = false;
                        RefreshLiveScript = false;
                        InitializeData(loadingOperation);
                        IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.Saved, DialogMessageType.Information, DialogButton.OK), 2000);
                    });
                };

                // SkipRefresh stays true while the editor is open and is cleared again only by
                // OnSave.
                SkipRefresh = true;
                editLogFilterViewModel.Appear();
            }, "ExecuteEditFilter");
        }

        /// <summary>
        /// After confirmation, every custom preset of the current page is reset, the restored count
        /// is reported, and the data is reloaded without a loading operation.
        /// </summary>
        private void ExecuteRestoreFilters()
        {
            TaskUtils.DoAction(() =>
            {
                if (IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureRestoreFiltersDefaultsDescription, ApplicaStrings.AreYouSure, type: DialogMessageType.Information, buttons: DialogButton.OkCancel)) != DialogResult.Ok)
                {
                    return;
                }

                List<string> deletedFilters = IniFilters.Where(f => f.IsCustom && f.VisualizationType == SelectedPage).Select(f => f.FilterKey).ToList();
                MobileWorkspace.Current.ResetLogPresets(deletedFilters);
                IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(string.Format(ApplicaStrings.LogFeatureNPresetRestored, deletedFilters.Count), DialogMessageType.Information, DialogButton.OK), 2000);
                SkipRefresh = false;
                RefreshLiveScript = false;
                InitializeData(null);
            }, "ExecuteRestoreFilters");
        }

        private void ExecutePause()
        {
            IsPaused = !IsPaused;
        }

        /// <summary>
        /// Sets forceDataRefresh, which LoadAsync reads to check the device for new logs and
        /// download them without asking, and then clears.
        /// </summary>
        private void ExecuteRefreshData()
        {
            forceDataRefresh = true;
            CheckAndUpdateData(null);
        }

        /// <summary>
        /// Reads the stored limits with defaults of Default, 0 and 100. Nothing is saved when the
        /// popup returns null. Otherwise the three values are stored and the charts are rebuilt.
        /// </summary>
        private void ExecuteSetLimits()
        {
            Task.Run(async () =>
            {
                RegistryService.TryGetValue("GraphsLimitsType", out ExtentType etype, ExtentType.Default);
                RegistryService.TryGetValue("GraphsLimitsMin", out double dmin, 0);
                RegistryService.TryGetValue("GraphsLimitsMax", out double dmax, 100);
                Extent fval = await IoC.Instance.Resolve<IPopupService>()?.ShowLimits(new Extent() { Type = etype, Extents = (dmin, dmax) });

                if (fval != null)
                {
                    RegistryService.TrySetValue("GraphsLimitsType", fval.Type);
                    RegistryService.TrySetValue("GraphsLimitsMin", fval.Extents?.minimum);
                    RegistryService.TrySetValue("GraphsLimitsMax", fval.Extents?.maximum);
                    SkipRefresh = false;
                    RefreshLiveScript = false;
                    this.InitializeData(null);
                }
            });
        }

        public void ExecuteOpenSettings()
        {
            Task.Run(() =>
            {
                var settingsPage = IoC.Instance.Resolve<LogSettingsViewModel>();
                settingsPage.PageTitle = ApplicaStrings.LogFeatureManagement;
                settingsPage.Appear();
            });
        }

        private void ExecuteSelectTimeWindow()
        {
            TaskUtils.DoAction(() =>
            {
                // Only the first selected value is used, and nothing changes when the dialog
                // returns null.
                string[] selectedSources = IoC.Instance.Resolve<IDialogService>().SelectInput(new DialogInputSettings<string>(message: null, title: ApplicaStrings.View, values: TimeWindows));
                if (selectedSources != null)
                {
                    SelectedTimeWindows = selectedSources[0];
                }
            }, "ExecuteSelectTimeWindow");
        }

        private void ExecuteSelectFilterName()
        {
            TaskUtils.DoAction(() =>
            {
                // SelectedFilterName is set only when the first selected item is not null.
                string[] selected = DialogService.SelectInput(new DialogInputSettings<string>(message: null, title: ApplicaStrings.PresetPickerTitle, values: VisualizationDataFilters));
                if (selected == null || selected.FirstOrDefault() == null)
                {
                    return;
                }

                SelectedFilterName = selected.First();
                RefreshLiveScript = false;
            }, "ExecuteSelectFilterName");
        }

        /// <summary>
        /// Pairs the i-th key of variablesDictionary, in its enumeration order, with the i-th value
        /// of source. Surplus values are dropped, and keys without a value are left out. Example:
        /// keys {L.a, L.b, L.c} and source ["red","blue"] give {L.a: red, L.b: blue}.
        /// </summary>
        internal static Dictionary<string, string> GetElementsByIndex(Dictionary<string, string> variablesDictionary, List<string> source)
        {
            IEnumerable<string> elements = source.Take(variablesDictionary.Count);

            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 0; i < elements.Count(); i++)
            {
                values.Add(variablesDictionary.ElementAt(i).Key, elements.ElementAt(i));
            }

            return values;
        }

    }
}
