/*
 * Refreshes the log-management screen and loads its data filters. RefreshPage and
 * CheckAndUpdateData run their work inside a caller's LoadingOperation, or create a "please wait"
 * operation and hand the work to LoadingService. A refresh re-raises the bound properties, sets
 * the title for the selected visualization, starts a live-trend loop when needed, sends analytics
 * and reselects a filter. LoadFiltersFromPath builds filters from the data INI, the default
 * description INI and an optional description INI in the current language. RefreshTimestamps turns
 * the logs of the selected filter into timestamp groups, newest first.
 */
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.Services;
using System.Windows.Input;
using Xamarin.Forms;
using System;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Services.Contracts;
using System.Globalization;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Internals;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using System.Threading;
using AppResources = ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        #region Methods

        /// <summary>
        /// Whether the operation is supplied or created here, the same action body runs. When the
        /// operation is null, the body runs through ExecuteOperationAsync so a loading indicator is
        /// shown, and the body receives the new operation.
        /// </summary>
        public void RefreshPage(LoadingOperation operation)
        {
            Action<LoadingOperation> action = o =>
            {
                this.OnPropertyChanged(nameof(IsEventSelected));
                this.OnPropertyChanged(nameof(IsPeriodicalSelected));
                this.OnPropertyChanged(nameof(IsLiveTrendSelected));
                this.OnPropertyChanged(nameof(IsFullScreen));
                this.OnPropertyChanged(nameof(MultipleVisualizationsSupported));
                this.OnPropertyChanged(nameof(ShowPresetList));
                this.OnPropertyChanged(nameof(ShowTimeWindowsButton));
                this.OnPropertyChanged(nameof(ShowFullscreenButton));
                this.OnPropertyChanged(nameof(ShowTable));
                this.OnPropertyChanged(nameof(ExportLogsToolbarItemText));
                this.OnPropertyChanged(nameof(RestoreDefaultPresetsText));

                switch (SelectedPage)
                {
                    case VisualizationType.EVENT:
                        PageTitle = AppResources.LogFeatureEvents;
                        break;

                    case VisualizationType.GRAPH:
                        PageTitle = AppResources.LogFeaturePeriodical;
                        break;

                    case VisualizationType.LIVE:
                        {
                            PageTitle = AppResources.LogFeatureLiveTrend;
                            // The live trend opens paused, and RefreshLiveScript is cleared before
                            // the loop is started.
                            IsPaused = true;

                            RefreshLiveScript = false;
                            // A new loop starts only if none exists or the last one has finished
                            // or was cancelled. Repeated refreshes therefore reuse a running loop
                            // instead of starting a second one.
                            if (LiveTask == null || LiveTask.IsCanceled || LiveTask.IsCompleted)
                            {
                                // The previous source is cancelled before it is replaced, so a
                                // loop still watching the old token is told to stop.
                                Cts?.Cancel();
                                Cts = new System.Threading.CancellationTokenSource();
                                LiveTask = TaskUtils.DoAction(() => RefreshLive(Cts.Token), Cts.Token);
                            }
                            break;
                        }
                }
              
                IFirebaseAnalyticsService analyticsService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                if (SelectedPage != VisualizationType.EVENT)
                {
                    ExtentType graphsLimitsType = ExtentType.Default;
                    // If the registry holds no "GraphsLimitsType" entry, ExtentType.Default is
                    // reported.
                    RegistryService.TryGetValue("GraphsLimitsType", out graphsLimitsType, ExtentType.Default);
                    // Graph limit and split settings are only reported for periodical and live
                    // pages, since the event page has no graph.
                    analyticsService?.PutString("pribero_LogsGraph_limits", graphsLimitsType.ToString());
                    analyticsService?.PutString("pribero_LogsGraph_split", AreBoolsSeparated.ToString());
                }
                // The event name carries the page enum name, for example "Action_Logs_LIVE".
                analyticsService?.LogEvent($"Action_Logs_{SelectedPage}");

                this.OnPropertyChanged(nameof(VisualizationDataFilters));
                // The filter name cached for this page wins. Otherwise the first INI filter of the
                // same visualization type is used, or null if there is none.
                SetSelectedFilterName(CachedFilter[SelectedPage.Value] 
                                            ?? IniFilters.Where(f => f.VisualizationType == SelectedPage.Value)
                                                         .Select(f => f.FilterName)
                                                         .FirstOrDefault(),
                                     o);
            };

            if (operation != null)
                action(operation);
            else
            {
                
                operation = new LoadingOperation(AppResources.PleaseWait, AppResources.Loading);
                
                LoadingService.ExecuteOperationAsync(operation, () => action(operation));
            }
        }

        /// <summary>
        /// This uses the same pattern as RefreshPage: Update runs inside the given operation, or
        /// inside a newly created one under LoadingService.
        /// </summary>
        public void CheckAndUpdateData(LoadingOperation operation = null)
        {
            if (operation != null)
                Update(operation);
            else
            {
                operation = new LoadingOperation(AppResources.PleaseWait, AppResources.Loading);

                LoadingService.ExecuteOperationAsync(operation, () => Update(operation));
            }
        }

        public List<IniDataFilter> LoadFiltersFromPath(string containingFolder, DataIniKind dataIniKind = DataIniKind.Default)
        {
            string dataIniPath = PathUtils.Combine(containingFolder, Constants.DATA_INI_FILE_NAME);
            string descrIniPath = PathUtils.Combine(containingFolder, Constants.DESCR_INI_FILE_NAME);
            string lang_filePath = null;

            try
            {
                // The language is the text after the last underscore and before the first dot, so
                // "descr_fr.ini" gives "fr". If several files match, the last one listed is used.
                // Errors from the directory scan are swallowed, which leaves lang_filePath null.
                if (Directory.Exists(containingFolder))
                {
                    var fileList = Directory.GetFiles(containingFolder, "descr*.ini");
                    fileList.ForEach(file =>
                    {
                        string lang = file.Split('_').Last().Split('.').First();
                        if (lang != CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
                            return;

                        lang_filePath = file;
                    });
                }
            }
            catch (Exception)
            { }

            // A missing file gives INIFile a null path. File.Exists returns false for a null path,
            // so a missing language file is handled the same way.
            INIFile dataIniFile = new INIFile(File.Exists(dataIniPath) ? dataIniPath : null) { Encoding = Encoding.UTF8 };
            INIFile enDescIniFile = new INIFile(File.Exists(descrIniPath) ? descrIniPath : null) { Encoding = Encoding.UTF8 };
            INIFile langDescIniFile = new INIFile(File.Exists(lang_filePath) ? lang_filePath : null) { Encoding = Encoding.UTF8 };

            var dataFilterSections = dataIniFile.Sections;
            var newFilters = new List<IniDataFilter>();
            // ParseSectionsFromINI appends into newFilters for each section of the data INI, using
            // the English and localized description files for the texts.
            dataFilterSections.ForEach(s => IniDataFilter.ParseSectionsFromINI(s, dataIniFile, enDescIniFile, langDescIniFile, dataIniKind, newFilters));
            return newFilters;
        }

        /// <summary>
        /// The web-view callback is awaited before fullscreen is cleared and the orientation is
        /// reset. Because the method is async void, callers cannot await it.
        /// </summary>
        public async void ExecuteFullscreenOut()
        {
            if (OnWebViewChange != null)
            {
                await OnWebViewChange();
            }

            IsFullScreen = false;
            ResetOrientation();
        }

        public void FullscreenOutBack()
        {
            if (OnCWebBack != null)
            {
                OnCWebBack();
            }

            // The back callback runs first, and then the fullscreen-exit command is cleared.
            CmdExecuteFullscreenOut = null;
        }

        private void RefreshTimestamps()
        {
            // With no filter, the list is emptied, and the menu items are still refreshed so they
            // match the empty list.
            if (SelectedDataFilter == null)
            {
                Timestamps = new List<TimestampGroupViewModel>();
                RefreshViewMenuItems();
                return;
            }

            // Each log is paired with the first association whose LogName matches and whose Vars
            // contain its VarName. Logs older than one month from now (UTC) are dropped. The rest
            // are grouped by date and association description, the groups are sorted newest first,
            // and only 100 are kept.
            Timestamps = LogsForCurrentFilter.Select(log =>
                    new
                    {
                        log,
                        log.Date,
                        Association = SelectedDataFilter.DataAssociation.FirstOrDefault(
                            assoc => assoc.LogName == log.LogName && assoc.Vars.Values.Contains(log.VarName))
                    })
                .Where(item => item.Date > DateTime.UtcNow.AddMonths(-1))
                .GroupBy(item => new { item.Date, LogDescription = item.Association?.Description })
                .Select(g => new TimestampGroupViewModel(new TimestampGroup
                {
                    LogDescription = g.Key.LogDescription,
                    Timestamp = g.Key.Date,
                    AssociatedLogs = g
                        .Select(group =>
                        {
                            // The label key is "LogName.VarName", for example "Trend.Temp". If the
                            // association has no label for that key, the variable name is used.
                            if (group.log != null)
                            {
                                group.log.Label = group.Association?.Labels?.ContainsKey(group.log.LogName + "." + group.log.VarName) is true
                                    ? group.Association?.Labels[group.log.LogName + "." + group.log.VarName]
                                    : group.log.VarName;
                            }
                            // The labelled logs are then ordered by the position of their variable
                            // among the group's first association Vars whose keys start with the
                            // log name. A variable not found gets index -1 and sorts first.
                            return group.log;
                        })
                        .OrderBy(l =>
                            g.First().Association.Vars.Where(pair => pair.Key.StartsWith(l.LogName + "."))
                                .Select(pair => pair.Value).IndexOf(l.VarName))
                        .ToList()
                }))
                .OrderByDescending(g => g.TimeStamp).Take(100).ToList();

            // The menu items are refreshed after Timestamps is replaced, so they reflect the new
            // groups.
            RefreshViewMenuItems();
        }
        #endregion
    }
}
