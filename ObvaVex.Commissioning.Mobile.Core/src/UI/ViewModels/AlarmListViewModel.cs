/*
 * Backs an alarm screen with two tabs, live alarms and alarm history, and reads all its data
 * through MobileWorkspace.Current. The constructor subscribes to PropertyChanged on watched
 * parameters chosen by attribute. Each Value change schedules a reload of the matching list, run
 * once changes have been quiet for 500 ms. ShowActivePage and ShowHistoryPage switch the tab
 * flags, load each list once under a loading operation, and raise TabChanged with the tab index.
 * Commands reset alarms, wipe the history and reopen it, refresh the history, or export the
 * visible tab to a file and mail it. OnDispose detaches the parameter handlers.
 */
using GalaSoft.MvvmLight;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.IoC;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class AlarmListViewModel : BaseMobileNavigableViewModel
    {
        #region Events

        /// <summary>
        /// Carries 0 for the live tab and 1 for the history tab, as computed from IsActiveSelected
        /// at each raise site.
        /// </summary>
        public class TabChangedEventArgs : EventArgs
        {
            public int TabIndex { get; private set; }

            public TabChangedEventArgs(int tabIndex)
            {
                TabIndex = tabIndex;
            }
        }

        /// <summary>
        /// Declared as a plain EventHandler but always raised with TabChangedEventArgs, so
        /// subscribers must cast e to read TabIndex. It fires on every tab switch; on a tab's first
        /// load it fires only after loading, through the UI thread.
        /// </summary>
        public event EventHandler TabChanged;

        #endregion

        #region Fields

        private bool showTab;
        private bool anyAlarmActive;
        private bool noAlarmActiveTextVisibility;
        private bool noAlarmHistoryTextVisibility;
        private bool enableAlarmReset;
        private bool enableLogReset;
        private bool isActiveSelected;
        private bool isHistorySelected;
        private string clearResetToolbarItemText;
        private AlarmInfoModel selectedAlarm;
        private List<AlarmInfoModel> activeAlarmItemList;
        private List<AlarmInfoModel> historyAlarmItemList;
        private ICommand cmdActivePage;
        private ICommand cmdHistoryPage;
        private ICommand sendReportCommand;
        private ICommand clearResetCommand;
        private ICommand refreshCommand;
        private ICommand clearLogsCommand;
        private ICommand resetAlarmsCommand;
        /// <summary>
        /// Set to true on a tab's first load so later switches skip reloading; ExecuteClearLogs
        /// sets historyInit back to false to force a fresh history load.
        /// </summary>
        private bool activeInit;
        private bool historyInit;

        #endregion

        #region Public properties

        /// <summary>
        /// Set once in the constructor: false when the device has no legacy alarm names, no OS
        /// alarms and no history parameters; otherwise true only if some active-alarm parameter
        /// exists.
        /// </summary>
        public bool ShowTab
        {
            get => showTab;
            private set => SetProperty(ref showTab, value, () => ShowTab);
        }

        public bool AnyAlarmActive
        {
            get => anyAlarmActive;
            private set => SetProperty(ref anyAlarmActive, value, () => AnyAlarmActive);
        }

        public bool NoAlarmActiveTextVisibility
        {
            get => noAlarmActiveTextVisibility;
            set => SetProperty(ref noAlarmActiveTextVisibility, value, () => NoAlarmActiveTextVisibility);
        }

        public bool NoAlarmHistoryTextVisibility
        {
            get => noAlarmHistoryTextVisibility;
            set => SetProperty(ref noAlarmHistoryTextVisibility, value, () => NoAlarmHistoryTextVisibility);
        }

         public bool EnableAlarmReset
        {
            get => enableAlarmReset;
            private set => SetProperty(ref enableAlarmReset, value, () => EnableAlarmReset);
        }

        public bool EnableLogReset
        {
            get => enableLogReset;
            private set => SetProperty(ref enableLogReset, value, () => EnableLogReset);
        }

        public bool IsActiveSelected
        {
            get => isActiveSelected;
            // Besides the flag, it writes ClearResetToolbarItemText so the toolbar text gets a
            // change notification whenever the selection flips.
            private set
            {
                SetProperty(ref isActiveSelected, value, () => IsActiveSelected);

                if (isActiveSelected)
                    ClearResetToolbarItemText = "LIVE";
                else
                    ClearResetToolbarItemText = "HISTORY";
            }
        }

        public bool IsHistorySelected
        {
            get => isHistorySelected;
            private set => SetProperty(ref isHistorySelected, value, () => IsHistorySelected);
        }

        public string ClearResetToolbarItemText
        {
            // The getter ignores the stored field and derives the text from IsActiveSelected:
            // ResetAlarms on the live tab, ClearLogs on history, empty if the resource is null.
            // The setter's "LIVE"/"HISTORY" values serve only to make SetProperty see a change and
            // notify.
            get => IsActiveSelected ? ApplicaStrings.ResetAlarms ?? "" : ApplicaStrings.ClearLogs ?? "";
            private set => SetProperty(ref clearResetToolbarItemText, value, () => ClearResetToolbarItemText);
        }

        public AlarmInfoModel SelectedAlarm
        {
            get => selectedAlarm;
            // A new selection opens the alarm popup. The field is then set back to null without
            // notification, so the next tap on any alarm, the same one included, counts as a
            // change again.
            set
            {
                if (SetProperty(ref selectedAlarm, value, () => SelectedAlarm))
                {
                    if (selectedAlarm != null)
                    {
                        IoC.Instance.Resolve<IPopupService>().ShowAlarm(selectedAlarm);
                    }

                    selectedAlarm = null;
                }
            }
        }

        public List<AlarmInfoModel> ActiveAlarmItemList
        {
            // Never null on read: it is lazily replaced by an empty list, and the same holds for
            // HistoryAlarmItemList.
            get => activeAlarmItemList ??= new List<AlarmInfoModel>();
            set
            {
                SetProperty(ref activeAlarmItemList, value, () => ActiveAlarmItemList);

                // Both list setters recompute the two empty-list flags, and each flag can be true
                // only for the selected tab. Example: history selected with an empty history list
                // gives history flag true and live flag false.
                NoAlarmActiveTextVisibility = IsActiveSelected && ActiveAlarmItemList.Count == 0;
                NoAlarmHistoryTextVisibility = IsHistorySelected && HistoryAlarmItemList.Count == 0;
            }
        }

        public List<AlarmInfoModel> HistoryAlarmItemList
        {
            get => historyAlarmItemList ??= new List<AlarmInfoModel>();
            set
            {
                SetProperty(ref historyAlarmItemList, value, () => HistoryAlarmItemList);

                NoAlarmActiveTextVisibility = IsActiveSelected && ActiveAlarmItemList.Count == 0;
                NoAlarmHistoryTextVisibility = IsHistorySelected && HistoryAlarmItemList.Count == 0;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and cached in its field.
        /// </summary>
        public ICommand CmdActivePage => cmdActivePage ??= new DelegateCommand(ShowActivePage);

        public ICommand CmdHistoryPage => cmdHistoryPage ??= new DelegateCommand(ShowHistoryPage);

        public ICommand SendReportCommand => sendReportCommand ??= new DelegateCommand(ExecuteSendReport);
       
        public ICommand ClearResetCommand => clearResetCommand ??= new DelegateCommand(ExecuteClearReset);

        public ICommand RefreshCommand => refreshCommand ??= new DelegateCommand(ExecuteRefresh);

        public ICommand ClearLogsCommand => clearLogsCommand ??= new DelegateCommand(ExecuteClearLogs);

        public ICommand ResetAlarmsCommand => resetAlarmsCommand ??= new DelegateCommand(ExecuteResetAlarms);

        #endregion

        #region Contructor

        public AlarmListViewModel() : base()
        {
            // Select active alarms.
            var activeParameters = MobileWorkspace.Current.Workspace.Parameters
                ?.Where(p => p.HasAttribute(ParameterAttributes.U_16B03) && p.Watch != null);
            activeParameters?.ForEach(p => p.PropertyChanged += AlarmActive_PropertyChanged);

            // Select history parameters.
            var historyParameters = MobileWorkspace.Current.Workspace.Parameters
                ?.Where(p => (p.HasAttribute(ParameterAttributes.FileLog) || p.HasAttribute(ParameterAttributes.DataLogHistory) || p.HasAttribute(ParameterAttributes.DataLogNotAnalysed)) && p.Watch != null);
            historyParameters?.ForEach(p => p.PropertyChanged += AlarmHistory_PropertyChanged);

            // Search Reset History Alarms Parameter
            EnableAlarmReset = MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.WriteAlarmHistory)) != null;

            // Search Reset Log File Parameter
            EnableLogReset = MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.FlashWipe)) != null;

            // Check if device has alarms
            if ((MobileWorkspace.Current.LegacyAlarmsName?.Count ?? 0) <= 0 && (MobileWorkspace.Current.CurrentCommissioningInfo?.AlarmsOS?.Length ?? 0) <= 0
                && (historyParameters?.Count() ?? 0) <= 0)
                ShowTab = false;
            else
                ShowTab = (activeParameters?.Count() ?? 0) > 0;

            // Opens the live tab when live parameters exist, otherwise the history tab; either
            // call also starts that tab's first load.
            if ((activeParameters?.Count() ?? 0) > 0)
                ShowActivePage();
            else
                ShowHistoryPage();
        }

        /// <summary>
        /// Detaches from parameters with the same attributes as the constructor, without its Watch
        /// filter, and then calls base.OnDispose.
        /// </summary>
        protected override void OnDispose()
        {
            MobileWorkspace.Current.Workspace.Parameters
                ?.Where(p => p.HasAttribute(ParameterAttributes.U_16B03))
                .ForEach(p => p.PropertyChanged -= AlarmActive_PropertyChanged);

            MobileWorkspace.Current.Workspace.Parameters
                ?.Where(p => p.HasAttribute(ParameterAttributes.FileLog) || p.HasAttribute(ParameterAttributes.DataLogHistory) || p.HasAttribute(ParameterAttributes.DataLogNotAnalysed))
                .ForEach(p => p.PropertyChanged -= AlarmHistory_PropertyChanged);

            base.OnDispose();
        }

        #endregion

        #region Utils

        /// <summary>
        /// Time of the latest live-alarm Value change; the debounce loop compares against it.
        /// </summary>
        private DateTime LastAlarmActiveChanged { get; set; }

        /// <summary>
        /// Non-null while a debounced live reload is pending or running, so further changes only
        /// move the timestamp forward.
        /// </summary>
        private Task UpdatingAlarmActive { get; set; }

        /// <summary>
        /// The first change starts one task, and later changes push LastAlarmActiveChanged forward.
        /// The loop polls every 100 ms until 500 ms pass with no new change, then loads once.
        /// Example: changes at 0, 200 and 400 ms lead to one load at roughly 900 to 1000 ms.
        /// </summary>
        private void OnAlarmActiveChanged()
        {
            LastAlarmActiveChanged = DateTime.Now;

            if (UpdatingAlarmActive != null)
                return;

            UpdatingAlarmActive = TaskUtils.DoAction(async () =>
            {
                try
                {
                    while (LastAlarmActiveChanged.AddMilliseconds(500) > DateTime.Now)
                        await Task.Delay(100);

                    await LoadAlarmsDataActive();
                }
                finally
                {
                    // Cleared in finally so a failed load still lets the next change start a new
                    // reload.
                    UpdatingAlarmActive = null;
                }
            });
        }

        private async Task LoadAlarmsDataActive()
        {
            // Assigning through the property setter also recomputes the empty-list flags for both
            // tabs.
            ActiveAlarmItemList = await MobileWorkspace.Current.LoadAlarmsDataActive();
            AnyAlarmActive = (ActiveAlarmItemList?.Count ?? 0) > 0;

            // Raises change notifications explicitly, in addition to the one the list setter
            // raises.
            OnPropertyChanged(() => HistoryAlarmItemList);
            OnPropertyChanged(() => AnyAlarmActive);
        }

        private DateTime LastAlarmHistoryChanged { get; set; }

        private Task UpdatingAlarmHistory { get; set; }

        /// <summary>
        /// Same debounce as OnAlarmActiveChanged, with its own timestamp and task, but it reloads
        /// the history list and passes no loading operation.
        /// </summary>
        private void OnAlarmHistoryChanged()
        {
            LastAlarmHistoryChanged = DateTime.Now;

            if (UpdatingAlarmHistory != null)
                return;

            UpdatingAlarmHistory = TaskUtils.DoAction(async () =>
            {
                try
                {
                    while (LastAlarmHistoryChanged.AddMilliseconds(500) > DateTime.Now)
                        await Task.Delay(100);

                    await LoadAlarmsDataHistory(null);
                }
                finally
                {
                    UpdatingAlarmHistory = null;
                }
            });
        }

        /// <summary>
        /// Passes the operation through to GetDeviceAlarms_HistoryProfibus; the debounced path
        /// passes null, while the tab load and refresh pass theirs.
        /// </summary>
        private async Task LoadAlarmsDataHistory(LoadingOperation operation)
        {
            HistoryAlarmItemList = await MobileWorkspace.Current.GetDeviceAlarms_HistoryProfibus(operation);

            OnPropertyChanged(() => HistoryAlarmItemList);
        }
      
        #endregion

        #region Methods

        /// <summary>
        /// async void, so callers cannot await it. The tab flags and empty-text flags are set
        /// before any await, so the UI switches at once. Only the first visit loads data; later
        /// visits just raise TabChanged.
        /// </summary>
        public async void ShowActivePage()
        {
            base.PageTitle = ApplicaStrings.ActiveAlarms;
            IsActiveSelected = true;
            IsHistorySelected = false;
            NoAlarmActiveTextVisibility = ActiveAlarmItemList.Count == 0;
            NoAlarmHistoryTextVisibility = false;

            if (activeInit)
            {
                // On repeat visits, TabChanged is raised synchronously with the current index.
                TabChanged?.Invoke(this, new TabChangedEventArgs(IsActiveSelected ? 0 : 1));

                return;
            }

            // Indico che ho troppe operazioni da fare e così il loading viene chiamato e viene mostrato.
            activeInit = true;
            // activeInit is set before the await, so a second call during the load takes the
            // early-return path instead of starting another load.
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);

            await base.LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
            {
                await LoadAlarmsDataActive();

                DispatcherService.ExecuteOnUiThread(() =>
                {
                    TabChanged?.Invoke(this, new TabChangedEventArgs(IsActiveSelected ? 0 : 1));
                });
            });

            // Re-notifies the flag after loading; the list setter has already recomputed its value
            // from the fresh list.
            OnPropertyChanged(() => NoAlarmActiveTextVisibility);
        }

        /// <summary>
        /// Mirrors ShowActivePage for the history tab, except the loading operation is passed into
        /// the history load.
        /// </summary>
        public async void ShowHistoryPage()
        {
            base.PageTitle = ApplicaStrings.AlarmHistory;
            IsActiveSelected = false;
            IsHistorySelected = true;
            NoAlarmActiveTextVisibility = false;
            NoAlarmHistoryTextVisibility = HistoryAlarmItemList.Count == 0;

            if (historyInit)
            {
                TabChanged?.Invoke(this, new TabChangedEventArgs(IsActiveSelected ? 0 : 1));

                return;
            }

            // Indico che ho troppe operazioni da fare e così il loading viene chiamato e viene mostrato.
            historyInit = true;
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
            await base.LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
            {
                await LoadAlarmsDataHistory(loadingOperation);

                DispatcherService.ExecuteOnUiThread(() =>
                {
                    TabChanged?.Invoke(this, new TabChangedEventArgs(IsActiveSelected ? 0 : 1));
                });
            });

            OnPropertyChanged(() => NoAlarmHistoryTextVisibility);
        }

        /// <summary>
        /// The single toolbar action works on the visible tab: it resets alarms on the live tab and
        /// clears logs on the history tab.
        /// </summary>
        private void ExecuteClearReset()
        {
            if (isActiveSelected)
                ExecuteResetAlarms();
            else
                ExecuteClearLogs();
        }

        private void ExecuteResetAlarms()
        {
           // Handed to TaskUtils.DoAction and not awaited; the live list refreshes only through
           // the parameter change handlers.
           TaskUtils.DoAction(() =>
            {
                MobileWorkspace.Current.ResetAlarms();
            });
        }

        private void ExecuteClearLogs()
        {
            TaskUtils.DoAction(() =>
            {
                MobileWorkspace.Current.WipeHistory();

                // After the wipe, clearing historyInit makes the following ShowHistoryPage do a
                // full reload under a loading operation instead of only switching the tab.
                historyInit = false;

                ShowHistoryPage();
            });
        }

        private void ExecuteSendReport()
        {
            // Exports the visible tab's alarms to a file in the reports folder and mails it. Both
            // lists are fetched again here rather than taken from the displayed ones.
            Task.Run(async () =>
           {
               try
               {
                   #region Create file

                   // Ottengo l'estensione per il salvataggio del file
                   MobileWorkspace.Current.RegistryService.TryGetValue<string>("LogMgmtExtension", out var LogMgmtExtension, "xlsx");

                   // Records the tab type and extension as an analytics event; the service may
                   // resolve to null, hence the null-conditional calls.
                   var fb = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                   fb?.PutString("pribero_AlarmReport_type", IsActiveSelected ? "active" : "historic");
                   fb?.PutString("pribero_AlarmReport_ext", LogMgmtExtension);
                   fb?.LogEvent("Action_AlarmReport");

                    // Nome della macchina (usato anche nella mail)
                    var deviceName = MobileWorkspace.Current.MenuTitle != null && !string.IsNullOrWhiteSpace(MobileWorkspace.Current.MenuTitle()) ? MobileWorkspace.Current.MenuTitle() : ApplicaStrings.NamelessDevice.Replace(' ', '_');
                   // Takes OV_MachineCode when OV_OemID is a valid GUID, otherwise MachineCode.
                   var applicationName = GuidExtensions.IsValid(MobileWorkspace.Current.TargetOemInfo.OV_OemID) ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode;
                   var applicationVersion = MobileWorkspace.Current.Workspace.Info?.Version;
                   // Invalid characters are removed from the formatted timestamp, and colons
                   // become dots, so it can go into a file name.
                   var stringNow = ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)).Replace(':', '.');

                   string mailSubject, fileName;
                   string exportFilePath;
                   if (IsActiveSelected)
                   {
                       // Pattern:
                       // device_ActiveAlarms_Logs_application_version_timestamp.extension, with
                       // every space replaced by an underscore.
                       fileName = $"{ApplicationUtils.RemoveInvalidCharacters(deviceName)}_{ApplicaStrings.ActiveAlarms}_{CommissioningStrings.Logs}_{applicationName}_{applicationVersion}_{stringNow}.{LogMgmtExtension}".Replace(' ', '_');
                       exportFilePath = Path.Combine(MobileWorkspace.Current.PersonalPaths.ReportsFolder, fileName);

                       // Makes sure the reports folder exists before the file is written;
                       // Directory.CreateDirectory does nothing if it is already there.
                       Directory.CreateDirectory(MobileWorkspace.Current.PersonalPaths.ReportsFolder);

                       mailSubject = ApplicaStrings.ActiveAlarmsMailSubject;
                       MobileWorkspace.Current.CreateAlarmsCSV(await MobileWorkspace.Current.LoadAlarmsDataActive(), exportFilePath, false);
                   }
                   else
                   {
                       fileName = $"{ApplicationUtils.RemoveInvalidCharacters(deviceName)}_{ApplicaStrings.AlarmHistory}_{CommissioningStrings.Logs}_{applicationName}_{applicationVersion}_{stringNow}.{LogMgmtExtension}".Replace(' ', '_');
                       exportFilePath = Path.Combine(MobileWorkspace.Current.PersonalPaths.ReportsFolder, fileName);

                       Directory.CreateDirectory(MobileWorkspace.Current.PersonalPaths.ReportsFolder);

                       mailSubject = ApplicaStrings.AlarmHistoryMailSubject;
                       // The third argument is true for the history export and false for the live
                       // one.
                       MobileWorkspace.Current.CreateAlarmsCSV(await MobileWorkspace.Current.GetDeviceAlarms_HistoryProfibus(null), exportFilePath, true);
                   }
                    #endregion

                    #region Send email

                    // Example shape: "subject: device [application vversion]", with the version
                    // written right after the letter v.
                    var subject = mailSubject + ": " + deviceName + " [" + applicationName + " v" + applicationVersion + "]";
                   var attachments = new string[] { exportFilePath };

                   if (!string.IsNullOrWhiteSpace(exportFilePath))
                       MobileWorkspace.Current.SendAttachmentsViaMail(subject, attachments);

                   #endregion
               }
               catch (Exception)
               {
               }
           });
        }

        /// <summary>
        /// Reloads only the history list, whichever tab is visible; the operation is started and
        /// not awaited.
        /// </summary>
        private void ExecuteRefresh()
        {
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);

            base.LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
            {
                await LoadAlarmsDataHistory(loadingOperation);
            });
        }

        #endregion

        #region Events

        /// <summary>
        /// Only Value changes trigger a reload; other property notifications from the parameter are
        /// ignored. The history handler below works the same way.
        /// </summary>
        private void AlarmActive_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parameter.Value))
                this.OnAlarmActiveChanged();
        }

        private void AlarmHistory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parameter.Value))
                this.OnAlarmHistoryChanged();
        }

        #endregion
    }
}
