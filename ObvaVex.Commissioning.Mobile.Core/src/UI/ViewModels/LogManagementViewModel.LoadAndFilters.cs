using GalaSoft.MvvmLight.Command;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting.BusinessModels;
using System.Runtime.CompilerServices;
using ObvaVex.Components.Resources;
using Newtonsoft.Json;
using Xamarin.Forms;
using ObvaVex.Communication;
using System.Security.Cryptography.X509Certificates;
using System.Linq.Dynamic.Core.Parser;
using System.Linq.Dynamic.Core;
using System.Collections.Concurrent;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel: BaseMobileNavigableViewModel
    {
#if false
        private BaseValidationRule<string> txtStatesValidationRule;
        public BaseValidationRule<string> TxtStatesValidationRule
        {
            get => txtStatesValidationRule;
            set => Set(ref txtStatesValidationRule, value);
        }

        #region Observable Properties

        private string logSearchText;
        public string LogSearchText { 
            get => logSearchText; 
            set => Set(ref logSearchText, value); 
        }


        private ObservableCollection<LogItem> logsFiltered;
        public ObservableCollection<LogItem> LogsFiltered { 
            get => logsFiltered; 
            set 
            {
                Set(ref logsFiltered, value);
                OnPropertyChanged("EventLogCheckedList");
            } 
        }
 
        private int selectedBackgroundRow;
        public int SelectedBackgroundRow
        {
            get => selectedBackgroundRow;
            set {
                    selectedBackgroundRow = value;
                    LogBackgroundList = new ObservableCollection<LogItem>(new List<LogItem> { LogsFiltered[value], LogsFiltered[value+1] });
                    LogBackgroundItemList = new ObservableCollection<LogBackgroundItem>(PopulateLogBackgroundList(false));
                }
        }
        private ObservableCollection<LogItem> logsForCheckDevice;
        public ObservableCollection<LogItem> LogsForCheckDevice
        {
            get => logsForCheckDevice;
            set => Set(ref logsForCheckDevice, value);
        }


        private ObservableCollection<SerieViewModel> testSerie;
        public ObservableCollection<SerieViewModel> TestSerie
        {
            get => testSerie;
            set => Set(ref testSerie, value);
        }






        private DateTime? logDateBegin;

        public DateTime? LogDateBegin
        {
            get => logDateBegin;
            set => Set(ref logDateBegin, value);
        }

        private DateTime? logDateEnd;
        public DateTime? LogDateEnd
        {
            get => logDateEnd;
            set
            {
                Set(ref logDateEnd, value);
                RaisePropertyChanged<DateTime?>(nameof(LogDateBegin));
            }
        }

        private TimeSpan? logTimeBegin;
        public TimeSpan? LogTimeBegin
        {
            get => logTimeBegin;
            set
            {
                Set(ref logTimeBegin, value);
                RaisePropertyChanged<DateTime?>(nameof(LogDateEnd));
            }
        }

        private TimeSpan? logTimeEnd;
        public TimeSpan? LogTimeEnd
        {
            get => logTimeEnd;
            set => Set(ref logTimeEnd, value);
        }

        private DateTime? liveDateBegin;
        public DateTime? LiveDateBegin
        {
            get => liveDateBegin;
            set => Set(ref liveDateBegin, value);
        }

        private DateTime? liveDateEnd;
        public DateTime? LiveDateEnd
        {
            get => liveDateEnd;
            set
            {
                Set(ref liveDateEnd, value);
                RaisePropertyChanged<DateTime?>(nameof(LiveDateBegin));
            }
        }

        private TimeSpan? liveTimeBegin;
        public TimeSpan? LiveTimeBegin
        {
            get => liveTimeBegin;
            set
            {
                Set(ref liveTimeBegin, value);
                RaisePropertyChanged<DateTime?>(nameof(LiveDateEnd));
            }
        }

        private TimeSpan? liveTimeEnd;
        public TimeSpan? LiveTimeEnd
        {
            get => liveTimeEnd;
            set => Set(ref liveTimeEnd, value);
        }

        private bool lvLogSelected;
        public bool LvLogSelected
        {
            get => lvLogSelected;
            set
            {
                Set(ref lvLogSelected, value);
                if (lvLogSelected)
                    RaisePropertyChanged<bool?>(nameof(EvLogSelected));
            }
        }

        private bool evLogSelected;
        public bool EvLogSelected
        {
            get => evLogSelected;
            set
            {
                Set(ref evLogSelected, value);
                if (evLogSelected)
                    RaisePropertyChanged<bool?>(nameof(LvLogSelected));
            }
        }

        private ObservableCollection<LogBackgroundItem> logBackgroundItemList; 
        public ObservableCollection<LogBackgroundItem> LogBackgroundItemList
        {
            get => logBackgroundItemList;
            set => Set(ref logBackgroundItemList, value);
        }

        private ObservableCollection<LogItem> logBackgroundList;
        public ObservableCollection<LogItem> LogBackgroundList
        {
            get => logBackgroundList;
            set => Set(ref logBackgroundList, value);
        }




        private bool isAxisXCursorVisible = false;
        public bool IsAxisXCursorVisible
        {
            get => isAxisXCursorVisible;
            set
            {
                Set(ref isAxisXCursorVisible, value);
                if (!value)
                {
                    IsAxisXCursorVisibleSecond = value;
                }
                DeselectPointRequested?.Invoke(new DeselectLogPointsRequest(TrendViewKind.REAL) {
                    BothAxis = this.IsAxisXCursorVisible && this.IsAxisXCursorVisibleSecond,
                    AxisX = this.IsAxisXCursorVisible && !this.IsAxisXCursorVisibleSecond,
                    AxisXSecond = this.IsAxisXCursorVisibleSecond
                });
            }
        }
        
        private bool isAxisXCursorVisibleSecond = false;
        public bool IsAxisXCursorVisibleSecond
        {
            get => isAxisXCursorVisibleSecond;
            set
            {
                Set(ref isAxisXCursorVisibleSecond, value);
                if (value)
                {
                    IsAxisXCursorVisible = value;
                }
                DeselectPointRequested?.Invoke(new DeselectLogPointsRequest(TrendViewKind.REAL) {
                    BothAxis = this.IsAxisXCursorVisible && this.IsAxisXCursorVisibleSecond,
                    AxisX = this.IsAxisXCursorVisible && !this.IsAxisXCursorVisibleSecond,
                    AxisXSecond = this.IsAxisXCursorVisibleSecond
                });
            }
        }  

        private bool isAxisXLiveCursorVisible = false;
        public bool IsAxisXLiveCursorVisible
        {
            get => isAxisXLiveCursorVisible;
            set
            {
                Set(ref isAxisXLiveCursorVisible, value);
                if (!value)
                {
                    IsAxisXLiveCursorVisibleSecond = value;
                }
                DeselectPointRequested?.Invoke(new DeselectLogPointsRequest(TrendViewKind.LIVE) {
                    BothAxis = this.IsAxisXLiveCursorVisible && this.IsAxisXLiveCursorVisibleSecond,
                    AxisX = this.IsAxisXLiveCursorVisible && !this.IsAxisXLiveCursorVisibleSecond,
                    AxisXSecond = this.IsAxisXLiveCursorVisibleSecond
                });
            }
        }
        
        private bool isAxisXLiveCursorVisibleSecond = false;
        public bool IsAxisXLiveCursorVisibleSecond
        {
            get => isAxisXLiveCursorVisibleSecond;
            set
            {
                Set(ref isAxisXLiveCursorVisibleSecond, value);
                if (value)
                {
                    IsAxisXLiveCursorVisible = value;
                }
                DeselectPointRequested?.Invoke(new DeselectLogPointsRequest(TrendViewKind.LIVE) {
                    BothAxis = this.IsAxisXLiveCursorVisible && this.IsAxisXLiveCursorVisibleSecond,
                    AxisX = this.IsAxisXLiveCursorVisible && !this.IsAxisXLiveCursorVisibleSecond,
                    AxisXSecond = this.IsAxisXLiveCursorVisibleSecond
                });
            }
        }   

        #endregion

        #region View Menu Items

        public RelayCommand<MenuItemTop> SetLogTrendMenuItemCommand { get; private set; }

        private ObservableCollection<MenuItemTop> viewMenuItems;
        public ObservableCollection<MenuItemTop> ViewMenuItems
        {
            get => viewMenuItems;
            set => Set(ref viewMenuItems, value);
        }

        private MenuItemTop currentLogMenuItem;
        public MenuItemTop CurrentLogMenuItem
        {
            get => currentLogMenuItem;
            set => Set(ref currentLogMenuItem, value);
        }

        #endregion

        private bool logPrePost;
        public bool LogPrePost
        {
            get => logPrePost;
            set => Set(ref logPrePost, value);
        }

        public Visualization CurrentVisualization { get; set; }

        public List<EventLogTableItemViewModel> EventLogCheckedList
        {
            get => LogsFiltered?.Where(log => log.Kind == DataKind.DELTA && (log.Checked ?? false))
                .Select(log => new EventLogTableItemViewModel((DateTime)log.Date, log.VarName, 
                    new ChangeViewModel(log.OldValue != default ? log.OldValue : "N/A", 
                                        log.Value != default ? log.Value : "N/A",
                                        is1bit : log.UoM == default || log.UoM.ToLower() == "bit", false), true)).ToList();
        }

        public string SubsetVarsName { get; set; }

        public LogManagementViewModel(INavigationService navigationService) : base(navigationService)
        {
            SetLogTrendMenuItemCommand = new RelayCommand<MenuItemTop>((item) => UpdateViewMenuItems(item.Name));
        }
#endif

        #region Methods

#if false
        /// <summary>
        /// Event activated when the component is initializing
        /// </summary>
        /// <param name="args">Parameters for the initialize event</param>
        public override void OnInitialize(params object[] args)
        {
            //This instance cannot run offline, return to Home Logbook
            if(MobileWorkspace.Current.Offline)
            {
                IoC.Instance.Resolve<IComponentNavigationService>().NavigateTo<MenuLogBookViewModel>();
                return;
            }

            //Read the configuration from the registry
            this.ReadConfiguration();

            //Call the base class
            base.OnInitialize(args);
        }
#endif

        /// <inheritdoc/>
        public async Task LoadAsync(LoadingOperation operation)
        {
            bool downloadOnConn;
            RegistryService.TryGetValue<bool>("LogMgmtDownloadOnConnection", out downloadOnConn);

            await operation.WhileExecutingAsync(() =>
            {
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
                    catch (Exception ex)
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
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        OnPropertyChanged(nameof(LiveSeriesList));
                        IsPaused = false;
                        RefreshViewMenuItems();
                    }
                }
            });
        }

        internal static void ReadConfiguration(IEnumerable<string> sections, INIFile dataIniFile, INIFile enDescIniFile, INIFile langDescIniFile, DataIniKind dataIniKind, List<IniDataFilter> newFilters)
        {
#if false
            /***************************************/
            /*Prepare Language dependend descriptions*/
            /***************************************/
            string lang_filePath = null;
            CurrentProfileInfo.GetLangFiles( (file) =>
            {
                if(Path.GetFileName(file).Equals("descr_" + CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName + ".ini", StringComparison.InvariantCultureIgnoreCase))
                {
                    lang_filePath = file;
                }
            });
            INIFile langDescIniFile = new INIFile(lang_filePath, ';', false, false, true);
            INIFile enDescIniFile = new INIFile(Constants.LogFilesConstants.LogDescriptionFile, ';', false, false, true);


            /***************************************/
            /*Prepare Main Ini file data*/
            /***************************************/
            DataIniKind dataIniKind;
            var dataIniFile=CurrentProfileInfo.GetDataIniFile( out dataIniKind);
            var newFilters = new List<IniDataFilter>();
#endif

            /********************/
            /* View Enumeration */
            /********************/
            string GetSectionDescription (string sectionKey)
            {
                string description = sectionKey;

                if (langDescIniFile.Source.SelectMany(s => s.Value).Any(f => f.Item1 == sectionKey))
                {
                    var langDesc = langDescIniFile.Source.SelectMany(s => s.Value).First(f => f.Item1 == sectionKey).Item2;
                    if (!String.IsNullOrWhiteSpace(langDesc))
                    {
                        description = langDesc;
                    }
                }
                else if (enDescIniFile.Source.SelectMany(s => s.Value).Any(f => f.Item1 == sectionKey))
                {
                    var enDesc = enDescIniFile.Source.SelectMany(s => s.Value).First(f => f.Item1 == sectionKey).Item2;
                    if (!String.IsNullOrWhiteSpace(enDesc))
                    {
                        description = enDesc;
                    }
                }
                return description;
            }

            string GetVarDescription(string varKey)
            {
                string desc = null;
                var langDesc = langDescIniFile.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1.ToLower() == varKey.ToLower())?.Item2;
                if (langDesc != null && !String.IsNullOrWhiteSpace(langDesc))
                {
                    desc = langDesc;
                }
                else
                {
                    var enDesc = enDescIniFile.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1.ToLower() == varKey.ToLower())?.Item2;
                    if (enDesc != null && !String.IsNullOrWhiteSpace(enDesc))
                    {
                        desc = enDesc;
                    }
                }
                return desc;
            }

            foreach (var section in sections)
            {
                Enum.TryParse(dataIniFile[section].FirstOrDefault(f => f.Item1.ToLower() == "type")?.Item2, true, out VisualizationType type);
                bool.TryParse(dataIniFile[section].FirstOrDefault(f => f.Item1.ToLower() == "iscustom")?.Item2, out bool iscustom);
                bool.TryParse(dataIniFile[section].FirstOrDefault(f => f.Item1.ToLower() == "ishidden")?.Item2, out bool ishidden);

                //Retrieve the section description
                string sectionDescription = GetSectionDescription(section);

                // IF Live is enabled generates another log for the whole parameter list
                if (type == VisualizationType.LIVE)
                {
                    dataIniFile.Add(section, "log", CommissioningStrings.Parameters);
                }

                var filter = new IniDataFilter()
                {
                    VisualizationType = type,
                    FilterKey = section,
                    FilterName = sectionDescription,
                    IsCustom = iscustom,
                    IsHidden = ishidden,
                    DataAssociation = dataIniFile[section].Where(pair => pair.Item1.ToLower().EndsWith(".log") || pair.Item1.ToLower().Equals("log")).Select(logElem =>
                    {
                        var key = logElem.Item1.ToLower().Split(new[] { ".log" }, StringSplitOptions.None).FirstOrDefault();
                        var logName = logElem.Item2;

                        List<string> ReadValues(string valueKey)
                        {
                            List<string> values = null;
                            if (dataIniFile[section]?.Any(elem => elem.Item1.ToLower().Equals((key + "." + valueKey).ToLower()) || elem.Item1.ToLower().Equals(valueKey.ToLower())) == true)
                            {
                                values = String.Join(",", dataIniFile[section].Where(elem => elem.Item1.ToLower().Equals((key + "." + valueKey).ToLower()) || elem.Item1.ToLower().Equals(valueKey.ToLower())).Select(elem => elem.Item2).ToList()).Split(',').ToList();
                            }
                            return values;
                        }

                        //Get the description for the log
                        string lgDesc = GetVarDescription(section + "." + key) ?? logName;

                        //Retrieve the used vars/parameters from log, a) check for a section-specific variablelist, b)take a common list, or c) take empty list (none to be shown)
                        var varsData = ReadValues("vars");
                        if (varsData == null && type != VisualizationType.LIVE)
                        {
                            varsData = MobileWorkspace.Current?.CurrentCommissioningInfo?.Layouts?.Where(l => l.Type == Targeting.CommissioningLayoutType.Log && l.Name.Trim() == logName.Trim()).SelectMany(l => l.Parameters).Select(p => p.Name).Distinct().ToList();
                        }
                        var varsDict = (varsData ?? new List<string>()).ToDictionary(var => logName + "." + var, var => var);
                        var varsMod = (ReadValues("varsmodified") ?? new List<string>()).ToDictionary(varMod => logName + "." + varMod, varMod => varMod);
                        var varsDesc = ReadValues("varsdesc") ?? new List<string>();
                        var varsLbls = GetVarDescription(section + "." + key + ".vars")?.Split(',').ToList() ?? GetVarDescription(section + ".vars")?.Split(',').ToList() ?? new List<string>();
                        var colors = ReadValues("colors") ?? new List<string>();
                        var maxs = ReadValues("maxs") ?? new List<string>();
                        var mins = ReadValues("mins") ?? new List<string>();

                        //Addition for the segmentation of a bool variable into subsets
                        var subsetVars = (ReadValues("subsetvars") ?? new List<string>()).ToDictionary(subsetVar => logName + "." + subsetVar, subsetVar => subsetVar);

                        //AutoSample list, those variables for which the sampling should be done directly without any interpolation (prepost)
                        var varsAutoSmpl = ReadValues("autosample") ?? new List<string>();

                        //Usage of the rangevar field for the description (e.g. group description in colored area)
                        var varsRangeVarsData = ReadValues("rangevar") ?? new List<string>();
                        int count = 0;
                        var varsRangeVars = varsRangeVarsData.ToDictionary(e => $"{logName}.{e}.{count++}", e => e);

                        var varsRangeClrs = ReadValues("rangecolor") ?? new List<string>();

                        var varsRangeMaxs = ReadValues("rangemax") ?? new List<string>();

                        var varsRangeMins = ReadValues("rangemin") ?? new List<string>();

                        var varsStateVarsData = ReadValues("statevars") ?? new List<string>();
                        count = 0;
                        var varsStateVars = varsStateVarsData.ToDictionary(e => $"{logName}.{e}.{count++}", e => e);

                        var varsStateLabels = GetVarDescription(section + "." + key + ".statevars")?.Split(',').ToList() ?? GetVarDescription(section + ".statevars")?.Split(',').ToList() ?? new List<string>();

                        var varsStateClrs = ReadValues("statecolors") ?? new List<string>();

                        var varsStateLogics = ReadValues("statelogics") ?? new List<string>();

                        var result = new IniDataAssociation()
                        {
                            LogName = logName,
                            Description = lgDesc,
                            DataIniKind = dataIniKind,
                            Vars = varsDict,
                            Labels = GetElementsByIndex(varsDict, varsLbls),
                            Colors = GetElementsByIndex(varsDict, colors),
                            Maxs = GetElementsByIndex(varsDict, maxs),
                            Mins = GetElementsByIndex(varsDict, mins),
                            SubsetVars = subsetVars,
                            VarsMod = varsMod,
                            VarsDesc = GetElementsByIndex(varsMod, varsDesc),
                            AutoSample = GetElementsByIndex(varsDict, varsAutoSmpl),
                            AreasRefs = varsRangeVars,
                            AreasColors = GetElementsByIndex(varsRangeVars, varsRangeClrs),
                            AreasMaxs = GetElementsByIndex(varsRangeVars, varsRangeMaxs),
                            AreasMins = GetElementsByIndex(varsRangeVars, varsRangeMins),
                            StateRefs = varsStateVars,
                            StateLabels = GetElementsByIndex(varsStateVars, varsStateLabels),
                            StateColors = GetElementsByIndex(varsStateVars, varsStateClrs),
                            StateLogics = GetElementsByIndex(varsStateVars, varsStateLogics),
                        };

                        //Replace the elements list with the data elements list to keep same index of subset vars, with elements from the data elements list 
                        if (type == VisualizationType.LIVE)
                        {
                            result.Vars = result.Vars?.Where(v => EvaluateElements(v.Value, dataIniFile[section].SelectMany(elem => elem.Item2.Split(',')).ToList())).ToDictionary(v => v.Key, v => v.Value);
                            result.AreasRefs = result.AreasRefs?.Where(v => EvaluateElements(v.Value, dataIniFile[section].SelectMany(elem => elem.Item2.Split(',')).ToList())).ToDictionary(v => v.Key, v => v.Value);
                        }
                        return result;
                    }).ToList(),
                };
                newFilters.Add(filter);
            };

#if false
            Filters = newFilters;
#endif
        }

        private static bool EvaluateElements<T>(T val, List<T> availableElements)
        {
            return ((object)val == null || 
                    (val as string)?.Split(',').All(e => availableElements.Select(elem => elem as string).Contains(e)) == true || 
                    (val as string)?.Split(',').All(e => ((string)(object)e).StartsWith("$")) == true);
        }

        #endregion
    }
}
