/*
 * Holds the state of the log management screen and the commands the view invokes. That state
 * covers the selected page (live trend, periodical graph or events), the filters loaded from the
 * data presentation folders, the selected filter and the series lists the chart binds to.
 * InitializeData loads personal and default filters, decides which tabs are supported and selects
 * a page, which triggers the page refresh. Choosing a filter updates SelectedDataFilter, sets
 * hasChanges and pauses live updates. RefreshLive polls once a second, rebuilding the live, area
 * and state series in that order. The series list setters do not notify, so the code raises their
 * change events explicitly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Communication;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Modbus;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Only filters loaded from the personal folder are marked custom in InitializeData, so
        /// only those are editable; with no filter this is false.
        /// </summary>
        public bool IsEditEnabled => SelectedDataFilter?.IsCustom ?? false;

        /// <summary>
        /// hasChanges is set on every filter change and cleared by the first series builder that
        /// sees it, which then rebuilds its series objects.
        /// </summary>
        private bool forceDataRefresh, hasChanges;

        #region Computed

        private bool initRequired = true, isFirstLoad = true;

        /// <summary>
        /// All three page flags are false while SelectedPage is null, before InitializeData picks a
        /// page.
        /// </summary>
        public bool IsEventSelected => SelectedPage == VisualizationType.EVENT;
        public bool IsPeriodicalSelected => SelectedPage == VisualizationType.GRAPH;
        public bool IsLiveTrendSelected => SelectedPage == VisualizationType.LIVE;
        public bool IsFirstLoad { get => isFirstLoad; set => SetProperty(ref isFirstLoad, value); }

        public bool ShowTable => IsEventSelected;

        private bool isSelectFilterEnabled;

        public bool IsSelectFilterEnabled { get => isSelectFilterEnabled;
            set { SetProperty(ref isSelectFilterEnabled, value); }
        }

        public bool IsFullScreenOut { get; set; } = true;

        private bool isFullScreen;

        /// <summary>
        /// Every assignment clears RefreshLiveScript, even if the value is unchanged. On a real
        /// change the fullscreen button field follows the value without its own notification
        /// (OnFullScreen raises it). Entering fullscreen logs an analytics event.
        /// </summary>
        public bool IsFullScreen {
            get => isFullScreen;
            set {
                RefreshLiveScript = false;
                if (SetProperty(ref isFullScreen, value))
                {
                    showFullscreenButton = value;
                    OnPropertyChanged("IsFullScreen");

                    // Analytics
                    if (value)
                        IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_LogsFullScreen");
                }
            }
        }

        /// <summary>
        /// ShowPresetList and MultipleVisualizationsSupported depend on IsFullScreen but only
        /// refresh when OnFullScreen is called.
        /// </summary>
        public bool ShowPresetList => !IsFullScreen;

        public bool ShowFullscreenButton
        {
            get => showFullscreenButton;
            set => SetProperty(ref showFullscreenButton, value);
        }

        public bool RefreshLiveScript { get => refreshLiveScript; set => SetProperty(ref refreshLiveScript, value); }

        public Task<Task> LiveTask { get; set; }

        public CancellationTokenSource Cts { get; set; }

        /// <summary>
        /// Used to check if we need to skip data refresh
        /// </summary>
        public bool SkipRefresh { get; set; }

        /// <summary>
        /// Remembers the last chosen filter name per page. SetSelectedFilterName writes it with
        /// SelectedPage.Value, which throws if no page is selected yet.
        /// </summary>
        private Dictionary<VisualizationType, string> CachedFilter { get; } = new Dictionary<VisualizationType, string>()
        {
            { VisualizationType.LIVE,  null },
            { VisualizationType.GRAPH, null },
            { VisualizationType.EVENT, null },
        };

        /// <summary>
        /// Reset to "0" whenever the filter changes.
        /// </summary>
        public string PreviousSelectedLine = "0";

        private string dateTimeFormat = string.Empty;

        public string DateTimeFormat
        {
            get => dateTimeFormat;
            set => SetProperty(ref dateTimeFormat, value);
        }
        /// <summary>
        /// Seven colors, one for each series GetSeries can build; GetStateSeries appends "33" to
        /// them for state series.
        /// </summary>
        public string[] DefaultColors { get; } = new string[] { "#D50000", "#2962FF", "#00C853", "#6200EA", "#FFAB00", "#00BFA5", "#3E2723" };
        /// <summary>
        /// True only when at least two tab types are supported and the screen is not fullscreen.
        /// </summary>
        public bool MultipleVisualizationsSupported => new bool[] { IsLiveTabSupported, IsGraphTabSupported, IsEventTabSupported }.Where(value=>value).Count() > 1 && !IsFullScreen;
        private bool isLiveTabSupported, isGraphTabSupported, isEventTabSupported;

        private bool showFullscreenButton;

        private bool refreshLiveScript;

        public bool IsLiveTabSupported
        {
            get => isLiveTabSupported;
            set
            {
                // The explicit OnPropertyChanged below raises the notification even when the value
                // is unchanged.
                SetProperty(ref isLiveTabSupported, value);
                OnPropertyChanged("IsLiveTabSupported");
            }
        }

        public bool IsGraphTabSupported
        {
            set
            {
                SetProperty(ref isGraphTabSupported, value);
                OnPropertyChanged("IsGraphTabSupported");
            }
            // The getter also requires a WIFI or BLUETOOTH connection, so it can read false after
            // being set true; the event tab getter follows the same rule.
            get => isGraphTabSupported && (MobileWorkspace.Current.ConnectionType == ConnectionType.WIFI ||
            MobileWorkspace.Current.ConnectionType == ConnectionType.BLUETOOTH);
        }

        public bool IsEventTabSupported
        {
            set
            {
                SetProperty(ref isEventTabSupported, value);
                OnPropertyChanged("IsEventTabSupported");
            }
            get => isEventTabSupported && (MobileWorkspace.Current.ConnectionType == ConnectionType.WIFI ||
    MobileWorkspace.Current.ConnectionType == ConnectionType.BLUETOOTH);
        }

        /// <summary>
        /// Picks the export label for the current page, or an empty string when the resource is
        /// null or no page is selected.
        /// </summary>
        public string ExportLogsToolbarItemText => SelectedPage == VisualizationType.GRAPH ? ApplicaStrings.LogFeatureExportPeriodicalLogs ?? "" :
            (SelectedPage == VisualizationType.EVENT ? ApplicaStrings.LogFeatureExportEventLogs ?? "" : SelectedPage == VisualizationType.LIVE ? ApplicaStrings.LogFeatureExportLiveData ?? ""
            : String.Empty);

        #endregion

        #region CurrentFiltering

        private string selectedFilterName;

        /// <summary>
        /// The SelectedFilter for the Current page
        /// </summary>
        public string SelectedFilterName
        {
            // Falls back to the first filter name of the current page while none has been chosen,
            // or null when the page has no filters.
            get => selectedFilterName ?? VisualizationDataFilters.FirstOrDefault();
            set => SetSelectedFilterName(value, null);
        }
        public void SetSelectedFilterName(string value, LoadingOperation operation)
        {
            // The name is stored first because the SelectedDataFilter lookup reads the field.
            // hasChanges makes the next series build replace its objects, and live updates are
            // paused before CheckAndUpdateData reloads with the given operation. If no filter
            // matches both page and name, SelectedDataFilter becomes null.
            SetProperty(ref selectedFilterName, value, "SelectedFilterName");
            hasChanges = true;
            SelectedDataFilter = IniFilters.FirstOrDefault(filter => filter.VisualizationType == SelectedPage && filter.FilterName == selectedFilterName);
            CachedFilter[SelectedPage.Value] = selectedFilterName;
            OnPropertyChanged("IsEditEnabled");
            IsPaused = true;
            RefreshLiveScript = false;
            PreviousSelectedLine = "0";
            CheckAndUpdateData(operation);
        }
        public void OnFullScreen()
        {
            // Raises the properties derived from IsFullScreen; call it after fullscreen state
            // changes.
            OnPropertyChanged("ShowPresetList");
            OnPropertyChanged("MultipleVisualizationsSupported");
            OnPropertyChanged("ShowFullscreenButton");
        }

        public void OnRefreshWebview()
        {
            // Re-notifies only the series list of the active page; the events page has none.
            if (IsLiveTrendSelected)
                OnPropertyChanged("LiveSeriesList");
            else if (IsPeriodicalSelected)
                OnPropertyChanged("LogSeriesList");
        }

        public string RestoreDefaultPresetsText => SelectedPage == VisualizationType.LIVE ? ApplicaStrings.LogFeatureRestoreLivePresets :
            (SelectedPage == VisualizationType.GRAPH ? ApplicaStrings.LogFeatureRestoreLogPresets :
            (SelectedPage == VisualizationType.EVENT ? ApplicaStrings.LogFeatureRestoreEventPresets : String.Empty));

        /// <summary>
        /// A string[] if we are using a preset filter, otherwise null if not
        /// </summary>
        public string[] PresetFilter { get; set; }

        private VisualizationType? selectedPage;

        public VisualizationType? SelectedPage => selectedPage;
        private void SetSelectedPage(VisualizationType value, LoadingOperation operation)
        {
            // RefreshPage runs only when the page actually changes, so selecting the current page
            // again does nothing.
            if (SetProperty(ref this.selectedPage, value, "SelectedPage"))
                RefreshPage(operation);
        }

        public IniDataFilter SelectedDataFilter
        {
            get => selectedDataFilter;
            set => SetProperty(ref selectedDataFilter, value);
        }

        public List<LogItem> LogsForCurrentDevice
        {
            // Creates an empty list on first use and replaces a null, so the getter never returns
            // null.
            get => logsForCurrentDevice ?? (logsForCurrentDevice = new List<LogItem>());
            set => SetProperty(ref logsForCurrentDevice, value);
        }

        public IEnumerable<LogItem> LogsForCurrentFilter
        {
            get
            {
                // Without a filter all device logs are returned. Otherwise a log is kept when some
                // association with the same log name lists its variable name among its Vars
                // values.
                if (SelectedDataFilter == null)
                    return LogsForCurrentDevice;
                else
                {
                    return LogsForCurrentDevice.Where(log => SelectedDataFilter.DataAssociation.Where(assoc => assoc.LogName == log.LogName)
                        .SelectMany(assoc => assoc.Vars).Any(item => item.Value == log.VarName));
                }
            }
        }

        public List<IniDataFilter> IniFilters
        {
            get => iniFilters ?? (iniFilters = new List<IniDataFilter>());
            set
            {
                // A new list also re-notifies the filter names and the selected name, whose getter
                // falls back to the first name of the new list.
                if (SetProperty(ref iniFilters, value))
                {
                    OnPropertyChanged("VisualizationDataFilters");
                    OnPropertyChanged("SelectedFilterName");
                }
            }
        }
        #region private member variables

        private ICommand cmdEventsPage;
        private ICommand cmdPeriodicalPage;
        private ICommand cmdLiveTrendsPage;
        private ICommand cmdEditFilter;
        private ICommand cmdExportLogs;
        private ICommand cmdRefreshData;
        private ICommand cmdSetLimits;
        private ICommand cmdOpenSettings;
        private ICommand cmdRestorePresetDefaults;
        private ICommand cmdExecutePause;
        private ICommand cmdExecuteFullscreen;
        private ICommand cmdExecuteFullscreenOut;
        private ICommand cmdExecuteLegendVisibility;
        private ICommand cmdExecuteSelectTimeWindow;
        private ICommand cmdExecuteSelectFilterName;

        private List<LogItem> logsForCurrentDevice;
        private List<IniDataFilter> iniFilters;
        private string selectedTimeWindows;
        private List<TimestampGroupViewModel> timeStamps;

        private List<SerieViewModel> liveSeriesList;
        private List<SerieViewModel> logSeriesList;

        private List<SerieViewModel> liveAreaSeriesList;
        private List<SerieViewModel> logAreaSeriesList;

        private List<SerieViewModel> liveStateSeriesList;
        private List<SerieViewModel> logStateSeriesList;

        private bool isPaused;
        private IniDataFilter selectedDataFilter;

        #endregion

        /// <summary>
        /// Names follow the order of IniFilters, which InitializeData sorts by position in the
        /// default filters.
        /// </summary>
        public List<string> VisualizationDataFilters => IniFilters.Where(f => f.VisualizationType == SelectedPage).Select(f => f.FilterName).ToList();
        /// <summary>
        /// These texts are the values GenerateSerie compares SelectedTimeWindows against when it
        /// picks the span for a series without logs.
        /// </summary>
        public List<string> TimeWindows => new List<string>() { ApplicaStrings.Hour, ApplicaStrings.Day, ApplicaStrings.Week, ApplicaStrings.Month };

        public string SelectedTimeWindows
        {
            get => selectedTimeWindows;

            set
            {
                // Notifies on every assignment, even with the same value.
                selectedTimeWindows = value;
                OnPropertyChanged("SelectedTimeWindows");
            }
        }

        public bool ShowTimeWindowsButton => IsPeriodicalSelected;

        public List<TimestampGroupViewModel> Timestamps
        {
            get => timeStamps;
            set => SetProperty(ref timeStamps, value);
        }

        /// <summary>
        /// The six series list setters store the value without raising change events; RefreshLive,
        /// ExecuteFullscreen and OnRefreshWebview raise them explicitly.
        /// </summary>
        public List<SerieViewModel> LiveSeriesList
        {
            get => liveSeriesList;

            set
            {
                liveSeriesList = value;
            }
        }

        public List<SerieViewModel> LogSeriesList
        {
            get => logSeriesList;

            set
            {
                logSeriesList = value;
            }
        }

        public List<SerieViewModel> LiveAreaSeriesList
        {
            get => liveAreaSeriesList;
            set
            {
                liveAreaSeriesList = value;
            }
        }

        public List<SerieViewModel> LogAreaSeriesList
        {
            get => logAreaSeriesList;
            set
            {
                logAreaSeriesList = value;
            }
        }


        public List<SerieViewModel> LiveStateSeriesList
        {
            get => liveStateSeriesList;
            set
            {
                liveStateSeriesList = value;
            }
        }

        public List<SerieViewModel> LogStateSeriesList
        {
            get => logStateSeriesList;
            set
            {
                logStateSeriesList = value;
            }
        }

        /// <summary>
        /// SetSelectedFilterName sets this to true; while it is true RefreshLive keeps looping but
        /// does not rebuild the series.
        /// </summary>
        public bool IsPaused
        {
            get => isPaused;
            set => SetProperty(ref isPaused, value);
        }

        /// <summary>
        /// Sets the function to execute to notify view of webview change
        /// </summary>
        public Func<Task> OnWebViewChange { get; set; }

        /// <summary>
        /// Set action that has to be executed when Legend button is tapped
        /// </summary>
        public Func<Task> OnLegendButtonTap { get; set; }

        /// <summary>
        /// Sets the action to execute when cWeb Dialog Back
        /// </summary>
        public Action OnCWebBack { get; set; }

        /// <summary>
        /// Sets the action to update Menu Items
        /// </summary>
        public Action OnRefreshMenuItems { get; set; }

        #endregion

        public bool AreBoolsSeparated
        {
            get
            {
                // Read from the registry on every access, defaulting to true when the key is
                // missing. GetSeries uses it to give each boolean series a separate band or stack
                // them on the numeric chart.
                if (!RegistryService.TryGetValue<bool>("LogMgmtSplittedBools", out var result)) return true;
                else
                    return result;
            }
        }

        #region Commands

        /// <summary>
        /// Each command is created on first access and reused afterwards; the page commands bind to
        /// the parameterless overloads.
        /// </summary>
        public ICommand CmdEventsPage
        {
            get
            {
                if (cmdEventsPage == null)
                {
                    cmdEventsPage = new DelegateCommand(ExecuteShowEventsPage);
                }
                return cmdEventsPage;
            }
        }

        public ICommand CmdPeriodicalPage
        {
            get
            {
                if (cmdPeriodicalPage == null)
                {
                    cmdPeriodicalPage = new DelegateCommand(ExecuteShowPeriodicalPage);
                }
                return cmdPeriodicalPage;
            }
        }

        public ICommand CmdLiveTrendsPage
        {
            get
            {
                if (cmdLiveTrendsPage == null)
                {
                    cmdLiveTrendsPage = new DelegateCommand(ExecuteShowLiveTrendPage);
                }
                return cmdLiveTrendsPage;
            }
        }

        public ICommand CmdEditFilter
        {
            get
            {
                if (cmdEditFilter == null)
                {
                    cmdEditFilter = new DelegateCommand(ExecuteEditFilter);
                }
                return cmdEditFilter;
            }
        }

        public ICommand CmdExportLogs
        {
            get
            {
                if (cmdExportLogs == null)
                {
                    cmdExportLogs = new DelegateCommand(ExecuteExportLog);
                }
                return cmdExportLogs;
            }
        }

        public ICommand CmdRefreshData
        {
            get
            {
                if (cmdRefreshData == null)
                {
                    cmdRefreshData = new DelegateCommand(ExecuteRefreshData);
                }
                return cmdRefreshData;
            }
        }

        public ICommand CmdSetLimits
        {
            get
            {
                if (cmdSetLimits == null)
                {
                    cmdSetLimits = new DelegateCommand(ExecuteSetLimits);
                }
                return cmdSetLimits;
            }
        }

        public ICommand CmdOpenSettings
        {
            get
            {
                if (cmdOpenSettings == null)
                {
                    cmdOpenSettings = new DelegateCommand(ExecuteOpenSettings);
                }
                return cmdOpenSettings;
            }
        }

        public ICommand CmdRestorePresetDefaults
        {
            get
            {
                if (cmdRestorePresetDefaults == null)
                {
                    cmdRestorePresetDefaults = new DelegateCommand(ExecuteRestoreFilters);
                }
                return cmdRestorePresetDefaults;
            }
        }

        public ICommand CmdExecutePause
        {
            get
            {
                if (cmdExecutePause == null)
                {
                    cmdExecutePause = new DelegateCommand(ExecutePause);
                }
                return cmdExecutePause;
            }
        }

        public ICommand CmdExecuteFullscreen
        {
            get
            {
                if (cmdExecuteFullscreen == null)
                {
                    cmdExecuteFullscreen = new DelegateCommand(ExecuteFullscreen);
                }
                return cmdExecuteFullscreen;
            }
        }

        /// <summary>
        /// Unlike the other commands this one has a setter, so a different command can replace the
        /// default ExecuteFullscreenOut one.
        /// </summary>
        public ICommand CmdExecuteFullscreenOut
        {
            get
            {
                if (cmdExecuteFullscreenOut == null)
                {
                    cmdExecuteFullscreenOut = new DelegateCommand(ExecuteFullscreenOut);
                }
                return cmdExecuteFullscreenOut;
            }
            set
            {
                SetProperty(ref cmdExecuteFullscreenOut, value, "CmdExecuteFullscreenOut");
            }
        }

        public ICommand CmdExecuteLegendVisibility
        {
            get
            {
                if (cmdExecuteLegendVisibility == null)
                {
                    cmdExecuteLegendVisibility = new DelegateCommand(ExecuteLegendVisibility);
                }
                return cmdExecuteLegendVisibility;
            }
        }

        public ICommand CmdExecuteSelectTimeWindow
        {
            get
            {
                if (cmdExecuteSelectTimeWindow == null)
                {
                    cmdExecuteSelectTimeWindow = new DelegateCommand(ExecuteSelectTimeWindow);
                }
                return cmdExecuteSelectTimeWindow;
            }
        }

        public ICommand CmdExecuteSelectFilterName
        {
            get
            {
                if(cmdExecuteSelectFilterName == null)
                {
                    cmdExecuteSelectFilterName = new DelegateCommand(ExecuteSelectFilterName);
                }
                return cmdExecuteSelectFilterName;
            }
        }
        #endregion
        #region methods
        public void InitializeData(LoadingOperation operation = null)
        {
            // The first call sets SkipRefresh, so later calls return at once until it is cleared
            // again.
            if (SkipRefresh) return;

            // Create a LoadingOperation if not supplied.

            // Generate filter pages from INI
            IsSelectFilterEnabled = (PresetFilter?.Length ?? 1) > 1 || PresetFilter == null;

            SkipRefresh = true;

            Action<LoadingOperation> task = (o =>
            {
                // Personal filters are marked custom, and any whose key is not among the defaults
                // is dropped. Defaults are then added for keys with no personal version, so each
                // default key appears once and the personal copy wins. Hidden flags always come
                // from the defaults.
                var personals = LoadFiltersFromPath(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder, DataIniKind.Personal);
                personals.ForEach(p => p.IsCustom = true);
                var defaults = LoadFiltersFromPath(MobileWorkspace.Current.Paths.DataPresentationFolder, DataIniKind.Default);
                personals.RemoveAll(p => !defaults.Select(d => d.FilterKey).Contains(p.FilterKey));
                personals.AddRange(defaults.Where(d => !personals.Any(p => p.FilterKey == d.FilterKey)));

                personals.ForEach(p => p.IsHidden = defaults.FirstOrDefault(d => d.FilterKey == p.FilterKey)?.IsHidden ?? false);
                // Without a preset only non-hidden filters remain; with a preset exactly the
                // preset keys remain, hidden or not. The list is then ordered by each key's
                // position in the defaults.
                personals = personals.Where(p => PresetFilter == null && !p.IsHidden || (PresetFilter != null && PresetFilter.Contains(p.FilterKey))).ToList();

                IniFilters = personals.OrderBy(p => defaults.Select(d => d.FilterKey).IndexOf(p.FilterKey)).ToList();

                // With no filters left the screen is closed and no page is selected.
                if (IniFilters.Count <= 0)
                {
                    Disappear();
                    return;
                }

                // A tab type is supported when its application constant allows it and at least one
                // filter targets it; the graph and event getters also check the connection type.
                IsLiveTabSupported = ApplicationConstants.LiveSupport && IniFilters.Any(f => f.VisualizationType == VisualizationType.LIVE);
                IsGraphTabSupported = ApplicationConstants.GraphSupport && IniFilters.Any(f => f.VisualizationType == VisualizationType.GRAPH);
                IsEventTabSupported = ApplicationConstants.EventSupport && IniFilters.Any(f => f.VisualizationType == VisualizationType.EVENT);

                OnPropertyChanged("MultipleVisualizationsSupported");

                // On first load the page is LIVE if supported, else GRAPH, else EVENT, and
                // selecting it runs RefreshPage through SetSelectedPage. Later calls refresh the
                // current page directly.
                if (SelectedPage == null)
                {
                    // Set data page (default is LIVE, fallback is GRAPH, fallback is EVENT)
                    if (IsLiveTabSupported)
                        ExecuteShowLiveTrendPage(o);
                    else if (IsGraphTabSupported)
                        ExecuteShowPeriodicalPage(o);
                    else if (IsEventTabSupported)
                        ExecuteShowEventsPage(o);
                }
                else
                {
                    RefreshPage(o);
                }
            });

            if (task != null)
            {
                // With a caller-supplied operation the task runs synchronously inside it;
                // otherwise a new please-wait loading operation is created and the task runs
                // through LoadingService.
                if (operation != null)
                {
                    task(operation);
                }
                else
                {
                    operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
                    LoadingService.ExecuteOperationAsync(operation, () => task(operation));
                }
            }
        }

        /// <summary>
        /// Polls once a second. The loop leaves when not fullscreen and either the live page is no
        /// longer selected or the token is cancelled, so in fullscreen it keeps running. Builder
        /// order matters: area and state series read the fresh LiveSeriesList, state series reuse
        /// its point lists by name, and GetSeries clears hasChanges before GetStateSeries checks
        /// it. Exceptions are swallowed and the loop waits another second.
        /// </summary>
        public async Task RefreshLive(CancellationToken token)
        {
            while (true)
            {
                try
                {
                    if (!IsFullScreen && (!IsLiveTrendSelected || token.IsCancellationRequested)) break;
                    if (!IsPaused)
                    {
                        // If GetSeries fails it returns null, and the next pass starts from a new
                        // list.
                        LiveSeriesList = GetSeries(LiveSeriesList);

                        LiveAreaSeriesList = GetAreaSeries(LiveAreaSeriesList, LiveSeriesList);

                        LiveStateSeriesList = GetStateSeries(LiveStateSeriesList, LiveSeriesList);

                        RefreshViewMenuItems();

                        OnPropertyChanged("LiveSeriesList");
                    }
                    await Task.Delay(1000);
                }
                catch (Exception) { await Task.Delay(1000); }
            }
        }
        #endregion
    }
}
