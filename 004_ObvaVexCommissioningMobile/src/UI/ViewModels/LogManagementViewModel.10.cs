using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using Xamarin.Forms.Internals;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        #region Lifecycle

        /// <summary>
        /// Shows the page and loads the presets and the data of the selected tab.
        /// </summary>
        public override void Appear()
        {
            base.Appear();
            InitializeData();
        }

        /// <summary>
        /// Stops the live trend refresh when the page goes away.
        /// </summary>
        public override void Release()
        {
            Cts?.Cancel();
            base.Release();
        }

        #endregion

        #region Methods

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
                        PageTitle = ApplicaStrings.LogFeatureEvents;
                        break;

                    case VisualizationType.GRAPH:
                        PageTitle = ApplicaStrings.LogFeaturePeriodical;
                        break;

                    case VisualizationType.LIVE:
                        {
                            PageTitle = ApplicaStrings.LogFeatureLiveTrend;
                            IsPaused = true;

                            RefreshLiveScript = false;
                            if (LiveTask == null || LiveTask.IsCanceled || LiveTask.IsCompleted)
                            {
                                Cts?.Cancel();
                                Cts = new System.Threading.CancellationTokenSource();
                                LiveTask = Task.Factory.StartNew(() => RefreshLive(Cts.Token), Cts.Token);
                            }
                            break;
                        }
                }

                IFirebaseAnalyticsService analyticsService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                if (SelectedPage != VisualizationType.EVENT)
                {
                    ExtentType graphsLimitsType = ExtentType.Default;
                    RegistryService.TryGetValue("GraphsLimitsType", out graphsLimitsType, ExtentType.Default);
                    analyticsService?.PutString("pribero_LogsGraph_limits", graphsLimitsType.ToString());
                    analyticsService?.PutString("pribero_LogsGraph_split", AreBoolsSeparated.ToString());
                }
                analyticsService?.LogEvent($"Action_Logs_{SelectedPage}");

                this.OnPropertyChanged(nameof(VisualizationDataFilters));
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
                operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);

                LoadingService.ExecuteOperationAsync(operation, () => action(operation));
            }
        }

        public void CheckAndUpdateData(LoadingOperation operation = null)
        {
            if (operation != null)
                Update(operation);
            else
            {
                operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);

                LoadingService.ExecuteOperationAsync(operation, () => Update(operation));
            }
        }

        /// <summary>
        /// Checks the device for new logs (when asked or not yet done), reloads the stored logs and rebuilds
        /// the table or the series of the selected page.
        /// </summary>
        /// <param name="operation">The running loading operation.</param>
        private void Update(LoadingOperation operation)
        {
            RegistryService.TryGetValue<bool>("LogMgmtDownloadOnConnection", out bool downloadOnConn);

            if (forceDataRefresh || (!downloadOnConn && !MobileWorkspace.Current.LogsChecked))
            {
                if (IsPeriodicalSelected || IsEventSelected)
                {
                    operation.Message = ApplicaStrings.LogFeatureCheckingForNewLogs;

                    if (MobileWorkspace.Current.CheckForNewLogs(true))
                    {
                        if (forceDataRefresh || IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureNewLogsFound, DialogMessageType.Information, DialogButton.YesNo)) == DialogResult.Yes)
                        {
                            operation.Message = ApplicaStrings.LogFeatureRetrievingLogsFromDevice;
                            MobileWorkspace.Current.RetrieveLogsFromDevice(operation, true).Wait();
                            initRequired = true;
                        }
                    }
                    forceDataRefresh = false;
                }
            }

            if (initRequired)
            {
                if (IsPeriodicalSelected || IsEventSelected)
                {
                    LogsForCurrentDevice = MobileWorkspace.Current.RetrieveStoredLogsForDeviceAsync(MobileWorkspace.Current.DeviceInfo?.SerialNumber).Result;
                    initRequired = false;
                }
            }

            if (IsEventSelected)
            {
                RefreshTimestamps();
            }

            if (IsPeriodicalSelected)
            {
                try
                {
                    LogSeriesList = GetSeries(LogSeriesList);
                    LogAreaSeriesList = GetAreaSeries(LogAreaSeriesList, LogSeriesList);
                    LogStateSeriesList = GetStateSeries(LogStateSeriesList, LogSeriesList);
                }
                catch (Exception)
                {
                }
                finally
                {
                    OnPropertyChanged(nameof(LogSeriesList));
                    RefreshViewMenuItems();
                }
            }

            if (IsLiveTrendSelected)
            {
                try
                {
                    LiveSeriesList = GetSeries(LiveSeriesList);
                    LiveAreaSeriesList = GetAreaSeries(LiveAreaSeriesList, LiveSeriesList);
                    LiveStateSeriesList = GetStateSeries(LiveStateSeriesList, LiveSeriesList);
                }
                catch (Exception)
                {
                }
                finally
                {
                    OnPropertyChanged(nameof(LiveSeriesList));
                    IsPaused = false;
                    RefreshViewMenuItems();
                }
            }
        }

        public List<IniDataFilter> LoadFiltersFromPath(string containingFolder, DataIniKind dataIniKind = DataIniKind.Default)
        {
            string dataIniPath = PathUtils.Combine(containingFolder, Constants.DATA_INI_FILE_NAME);
            string descrIniPath = PathUtils.Combine(containingFolder, Constants.DESCR_INI_FILE_NAME);
            string lang_filePath = null;

            try
            {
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

            INIFile dataIniFile = new INIFile(File.Exists(dataIniPath) ? dataIniPath : null) { Encoding = Encoding.UTF8 };
            INIFile enDescIniFile = new INIFile(File.Exists(descrIniPath) ? descrIniPath : null) { Encoding = Encoding.UTF8 };
            INIFile langDescIniFile = new INIFile(File.Exists(lang_filePath) ? lang_filePath : null) { Encoding = Encoding.UTF8 };

            var dataFilterSections = dataIniFile.Sections;
            var newFilters = new List<IniDataFilter>();
            dataFilterSections.ForEach(s => IniDataFilter.ParseSectionsFromINI(s, dataIniFile, enDescIniFile, langDescIniFile, dataIniKind, newFilters));
            return newFilters;
        }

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

            CmdExecuteFullscreenOut = null;
        }

        private void RefreshTimestamps()
        {
            if (SelectedDataFilter == null)
            {
                Timestamps = new List<TimestampGroupViewModel>();
                RefreshViewMenuItems();
                return;
            }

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
                            if (group.log != null)
                            {
                                group.log.Label = group.Association?.Labels?.ContainsKey(group.log.LogName + "." + group.log.VarName) is true
                                    ? group.Association?.Labels[group.log.LogName + "." + group.log.VarName]
                                    : group.log.VarName;
                            }
                            return group.log;
                        })
                        .OrderBy(l =>
                            g.First().Association.Vars.Where(pair => pair.Key.StartsWith(l.LogName + "."))
                                .Select(pair => pair.Value).IndexOf(l.VarName))
                        .ToList()
                }))
                .OrderByDescending(g => g.TimeStamp).Take(100).ToList();

            RefreshViewMenuItems();
        }

        #endregion
    }
}
