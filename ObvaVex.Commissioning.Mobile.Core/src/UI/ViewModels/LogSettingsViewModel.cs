/*
 * Builds and handles the log-management settings screen: each row is a LogAdapter, and every value
 * is read from and written back to the registry service under keys such as LogMgmtExportPeriod and
 * LogExportDefaultMail. Appear calls RefreshSettings, which loads the stored values, builds a
 * fresh list of adapters wired to the Execute* handlers, and links three switch rows so that one
 * row's switch enables or disables the next. Text rows open a dialog when clicked, store the
 * result, and then update their own Description. The static helpers read the same registry keys
 * without needing an instance, resolving the registry service from IoC.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using System.Net.Mail;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class LogSettingsViewModel : BaseMobileNavigableViewModel
    {
        #region Objects

        #region Private members
        /// <summary>
        /// Both period dictionaries map the integer id stored in the registry to the text shown to
        /// the user, and the selectors convert between the two by matching that text.
        /// </summary>
        private Dictionary<int, string> logExportPeriods;
        private Dictionary<int, string> logDownloadPeriods;
        private bool isLogFeatureOnConnectionEnabled;
        private List<LogAdapter> logSettings;
        #endregion

        #region Public properties
        public Dictionary<int, string> LogExportPeriods { get => logExportPeriods; private set => SetProperty(ref logExportPeriods, value); }
        public Dictionary<int, string> LogDownloadPeriods { get => logDownloadPeriods; private set => SetProperty(ref logDownloadPeriods, value); }

        public bool IsLogFeatureOnConnectionEnabled
        {
            get => isLogFeatureOnConnectionEnabled;
            set
            {
                // SetProperty returns true only on a real change, so the registry is written only
                // then, including when RefreshSettings assigns the value it has just loaded.
                if (SetProperty(ref isLogFeatureOnConnectionEnabled, value))
                {
                    RegistryService.TrySetValue("LogMgmtDownloadOnConnection", value);
                }
            }
        }

        /// <summary>
        /// Replaced with a new list on every RefreshSettings, so adapters and event subscriptions
        /// from the previous appearance are discarded with it.
        /// </summary>
        public List<LogAdapter> LogSettings { get => logSettings; set => SetProperty(ref logSettings, value); }

        #region Adapters class

        /// <summary>
        /// One row of the settings list: either a switch (IsBoolean) whose toggle runs OnClick, or
        /// a text row whose Description is the subtitle and whose Value holds the raw stored data.
        /// </summary>
        public class LogAdapter : BaseViewModel
        {
            #region Constructors
            public LogAdapter(string title, string description, string value, Action<LogAdapter> onClick)
            {
                Title = title;
                Description = description;
                Value = value;
                OnClick = onClick;
            }

            /// <summary>
            /// Assigns the backing field rather than IsSwitchToggled, so building a row neither
            /// runs OnClick nor raises LogAdapter_ToggleChanged, and the registry is not rewritten
            /// during construction.
            /// </summary>
            public LogAdapter(string title, string description, bool isBoolean, bool isToggled, Action<LogAdapter> onClick) : this(title, description, null, onClick)
            {
                IsBoolean = isBoolean;
                isSwitchToggled = isToggled;
            }

            /// <summary>
            /// The single text is used as both Description and Value.
            /// </summary>
            public LogAdapter(string title, string value, Action<LogAdapter> onClick = null) : this(title, value, value, onClick)
            {
            }
            #endregion

            #region Public properties
            public string Title { get; }

            private string description;
            public string Description { get => description; set => SetProperty(ref description, value); }

            private string value;
            public string Value { get => value; set => SetProperty(ref this.value, value); }

            private bool isBoolean;
            public bool IsBoolean { get => isBoolean; set => SetProperty(ref isBoolean, value); }
            /// <summary>
            /// Rows start enabled; only EnablerAdapterToggleChanged and the initializers in
            /// RefreshSettings turn them off.
            /// </summary>
            private bool isEnabled = true;
            public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }
            private bool isSwitchToggled;

            public bool IsSwitchToggled
            {
                get => isSwitchToggled;
                set
                {
                    // Assigning the same value does nothing; on a change, OnClick runs first (the
                    // handlers persist the switch), then dependent rows are notified through the
                    // event.
                    if (SetProperty(ref isSwitchToggled, value))
                    {
                        OnClick?.Invoke(this);
                        LogAdapter_ToggleChanged?.Invoke(this, null);
                    }
                }
            }

            public Action<LogAdapter> OnClick { get; set; }

            public event EventHandler LogAdapter_ToggleChanged;
            #endregion

            #region Functions
            /// <summary>
            /// Copies another row's switch state into IsEnabled; changing IsEnabled raises no
            /// LogAdapter_ToggleChanged, so the effect reaches only rows subscribed directly to the
            /// toggled one.
            /// </summary>
            public void EnablerAdapterToggleChanged(LogAdapter targetAdapter)
            {
                IsEnabled = targetAdapter.IsSwitchToggled;
            }
            #endregion
        }
        #endregion
        #endregion
        #endregion

        #region Override base
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// The settings are rebuilt from the registry each time the page appears.
        /// </summary>
        public override void Appear()
        {
            base.Appear();
            RefreshSettings();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Defaults to id 3 (monthly) when nothing is stored; ids 2, 3, 4 and anything else map to
        /// a day count. Monthly from 15 March back to 15 February gives 28, and from 31 March back
        /// to 28 February gives 31, so it ranges from 28 to 31 and six months from about 181 to
        /// 184; Convert.ToInt32 rounds away the tiny gap between the two UtcNow reads.
        /// </summary>
        public static int DayCountToExport() //Gets how many days of logs are to be exported (according to the settings)
        {
            _ = IoC.Instance.Resolve<IRegistryService>().TryGetValue<int>("LogMgmtExportPeriod", out int set_exportPeriod, 3);
            switch (set_exportPeriod)
            {
                case 2: //weekly
                    return 7;
                case 3: //monthly
                    {
                        return Convert.ToInt32((DateTime.UtcNow - DateTime.UtcNow.AddMonths(-1)).TotalDays);
                    }
                case 4: //six months
                    {
                        return Convert.ToInt32((DateTime.UtcNow - DateTime.UtcNow.AddMonths(-6)).TotalDays);
                    }
                default: //daily
                    return 1;
            }
        }

        public static string GetAttachmentSubtitle()
        {
            // Returns the stored name, or an empty string when none is stored.
            _ = IoC.Instance.Resolve<IRegistryService>().TryGetValue("LogExportDefaultAttachmentFileName", out string defaultFileName, string.Empty);
            return defaultFileName;
        }

        public static string GetDefaultMails()
        {
            // The result is the comma-separated list that ExecuteRequestMail stores, or empty.
            _ = IoC.Instance.Resolve<IRegistryService>().TryGetValue("LogExportDefaultMail", out string defaultMails, string.Empty);
            return defaultMails;
        }

        #region Tasks
        private void ExecuteSelectExportPeriod(LogAdapter logAdapter)
        {
            // Finds the id of the currently shown text so the dialog can preselect it; the row's
            // Description must equal one of the dictionary's texts, because the found key then
            // indexes the dictionary.
            var set_selectedKey = LogExportPeriods.FirstOrDefault(kvp => kvp.Value == logAdapter.Description).Key;
            var dialog_selections = DialogService.SelectInput(new DialogInputSettings<string>(logAdapter.Title, null, LogExportPeriods.Values.ToList(), null, null, false, LogExportPeriods[set_selectedKey], default));
            // A null or empty result (cancel) leaves both the registry and the row unchanged.
            string newPeriodText = dialog_selections?.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(newPeriodText))
            {
                // The registry keeps the integer id, which RefreshSettings and DayCountToExport
                // map back to text or days.
                var set_downPeriod = LogExportPeriods.FirstOrDefault(kvp => kvp.Value == newPeriodText).Key; //int
                RegistryService.TrySetValue("LogMgmtExportPeriod", set_downPeriod);
                logAdapter.Description = newPeriodText;
            }
        }
        private void ExecuteSelectDownloadPeriod(LogAdapter logAdapter)
        {
            // Same flow as the export selector, but over LogDownloadPeriods and the
            // LogMgmtDownloadPeriod key.
            var set_selectedKey = LogDownloadPeriods.FirstOrDefault(kvp => kvp.Value == logAdapter.Description).Key;
            var dialog_selections = DialogService.SelectInput(new DialogInputSettings<string>(logAdapter.Title, null, LogDownloadPeriods.Values.ToList(), null, null, false, LogDownloadPeriods[set_selectedKey], default));
            string newPeriodText = dialog_selections?.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(newPeriodText))
            {
                var set_downPeriod = LogDownloadPeriods.FirstOrDefault(kvp => kvp.Value == newPeriodText).Key; //int
                RegistryService.TrySetValue("LogMgmtDownloadPeriod", set_downPeriod);
                logAdapter.Description = newPeriodText;
            }
        }

        private void ExecuteRequestMail(LogAdapter logAdapter)
        {
            // The dialog is prefilled with the stored list held in Value; a null result means the
            // user cancelled.
            string set_mailInput = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.LogFeatureDefaultReceiverMailMessage, ApplicaStrings.LogFeatureDefaultReceiverMail, placeHolder: "john.doe@email.com") { DefaultValue = logAdapter.Value });
            if (set_mailInput == null) //aborted
            {
                return;
            }
            // Input made only of whitespace becomes empty, which after splitting yields no entries
            // and so clears the stored list.
            if ((set_mailInput = set_mailInput.Trim()) == string.Empty) //no-mail given
            {
                set_mailInput = string.Empty;
            }
            var defaultMails = new List<string>();
            bool wrongMail = false;
            set_mailInput.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ForEach(mail =>
            {
                if (IsEmailValid(mail))
                {
                    defaultMails.Add(mail);
                    return;
                }
                wrongMail = true;
            });
            // Invalid entries are dropped; the valid ones are still saved, even when some were
            // rejected.
            RegistryService.TrySetValue("LogExportDefaultMail", string.Join(",", defaultMails));
            // Both texts are read back from the registry, so the row shows exactly what was
            // stored.
            logAdapter.Description = GetMailSubtitle();
            logAdapter.Value = GetDefaultMails();
            if (wrongMail)
            {
                // The warning is shown after saving, is not awaited, and closes after 2000 ms.
                IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.LogFeatureMailNotValid, DialogMessageType.Warning), timeoutMillis: 2000); //Do fire and forget
            }
        }

        private void ExecuteRequestDefaultFileName(LogAdapter logAdapter)
        {
            // The dialog is not prefilled with the current name.
            string set_nameInput = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.LogFeatureDefaultFileName, null, placeHolder: string.Empty));
            if (set_nameInput == null) //aborted
            {
                return;
            }
            // Only whitespace-only input is cleared; any other input is stored as typed, including
            // surrounding spaces.
            if (set_nameInput.Trim() == string.Empty) //no-settings given
            {
                set_nameInput = string.Empty;
            }
            RegistryService.TrySetValue("LogExportDefaultAttachmentFileName", set_nameInput);
            string set_newAttachs = GetAttachmentSubtitle();
            logAdapter.Description = !string.IsNullOrWhiteSpace(set_newAttachs) ? set_newAttachs : string.Empty;
        }

        private void ExecuteClearStoredLogs(LogAdapter logAdapter)
        {
            MobileWorkspace.Current.ClearDataLogs();
        }

        private void ExecuteToggleOnConnection(LogAdapter logAdapter)
        {
            // Each switch handler writes only for boolean rows and stores the row's new toggle
            // state under its own key.
            if (logAdapter.IsBoolean)
            {
                RegistryService.TrySetValue("LogMgmtDownloadOnConnection", logAdapter.IsSwitchToggled);
            }
        }

        private void ExecuteToggleSplittedLayout(LogAdapter logAdapter)
        {
            if (logAdapter.IsBoolean)
            {
                RegistryService.TrySetValue("LogMgmtSplittedBools", logAdapter.IsSwitchToggled);
            }
        }

        private void ExecuteRestoreFilterDefaults(LogAdapter logAdapter)
        {
            // Runs through TaskUtils.DoAction under the method's name; the Yes/No confirmation is
            // shown inside that action, and any answer other than Yes ends it.
            TaskUtils.DoAction(() =>
            {
                if (IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureRestoreFiltersDefaultsDescription + " " + ApplicaStrings.AreYouSure, ApplicaStrings.LogFeatureRestoreFiltersDefaults, type: DialogMessageType.Warning, buttons: DialogButton.YesNo)) != DialogResult.Yes)
                {
                    return;
                }
                //User said yes
                if (System.IO.Directory.Exists(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder))
                {
                    // Deletes the folder and everything in it; if the folder does not exist,
                    // nothing happens.
                    System.IO.Directory.Delete(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder, true);
                }
            }, nameof(ExecuteRestoreFilterDefaults));
        }

        private void ExecuteToggleAskSendLogsOnConnection(LogAdapter logAdapter)
        {
            if (logAdapter.IsBoolean)
            {
                RegistryService.TrySetValue("LogMgmtAskSendLogsOnConnection", logAdapter.IsSwitchToggled);
            }
        }

        private void ExecuteRequestFileExtension(LogAdapter logAdapter)
        {
            // There are only two fixed choices and none is preselected; a null or empty result is
            // treated as cancel.
            string[] newExtension = DialogService.SelectInput(new DialogInputSettings<string>(ApplicaStrings.LogFeatureExtensionSubtitle, ApplicaStrings.LogFeatureExtensionTitle, new List<string> { "xlsx", "csv" }, null, null, false, null, default));
            if (newExtension == null || newExtension.Length == 0) //cancel
            {
                return;
            }

            // Only the first selected entry is stored and shown.
            RegistryService.TrySetValue("LogMgmtExtension", newExtension.First());
            logAdapter.Description = newExtension.First();
        }
        #endregion

        #endregion

        #region Private methods

        private string GetMailSubtitle()
        {
            string[] list = GetDefaultMails().Split(',');
            return !string.IsNullOrWhiteSpace(list[0]) ? list[0] + " " + (list.Length > 1 ? "..." : null) : ApplicaStrings.LogFeatureNoDefaultMailSet;
        }

        /// <summary>
        /// The MailAddress constructor throws for text it cannot parse, including empty text, and
        /// any exception is reported as false.
        /// </summary>
        private bool IsEmailValid(string emailAddress)
        {
            try
            {
                var m = new MailAddress(emailAddress);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void RefreshSettings()
        {
            // Only entries whose flag is true are kept; the key tuple gives the id, and its
            // function is called here to produce the display text.
            LogDownloadPeriods = ApplicationConstants.LogDownloadPeriods.Where(kv => kv.Value).ToDictionary(kv => kv.Key.Item1, kv => kv.Key.Item2());
            LogExportPeriods = new Dictionary<int, string>
            {
                { 1, ApplicaStrings.LogLengthDaily },
                { 2, ApplicaStrings.LogLengthWeekly },
                { 3, ApplicaStrings.LogLengthMontly },
                { 4, ApplicaStrings.LogLengthSixMonths },
            };
            // Defaults when a key is missing: download and export id 3, both connection switches
            // off, extension "xlsx", split boolean tables on.
            _ = RegistryService.TryGetValue("LogMgmtDownloadPeriod", out int set_downloadPeriod, 3);
            _ = RegistryService.TryGetValue("LogMgmtExportPeriod", out int set_exportPeriod, 3);
            _ = RegistryService.TryGetValue("LogMgmtDownloadOnConnection", out bool set_onConnection, false);
            _ = RegistryService.TryGetValue("LogMgmtAskSendLogsOnConnection", out bool set_autoAsk, false);
            _ = RegistryService.TryGetValue("LogMgmtExtension", out string set_extension, "xlsx");
            _ = RegistryService.TryGetValue("LogMgmtSplittedBools", out bool set_splittedLayout, true);
            IsLogFeatureOnConnectionEnabled = set_onConnection;
            LogAdapter set_autoDownload = new LogAdapter(ApplicaStrings.LogFeatureDownloadTitle, ApplicaStrings.LogFeatureDownloadOnConnectionSubtitle, true, set_onConnection, ExecuteToggleOnConnection);
            // The enable chain is set up at the start: export-on-connection is usable only while
            // download-on-connection is on, and the export period selector only while
            // export-on-connection is on.
            LogAdapter set_autoExport = new LogAdapter(ApplicaStrings.LogFeatureSendLogsOnConnectionTitle, ApplicaStrings.LogFeatureSendLogsOnConnectionDescription, true, set_autoAsk, ExecuteToggleAskSendLogsOnConnection) { IsEnabled = set_autoDownload.IsSwitchToggled }; ;
            LogAdapter set_exportPeriodSelector = new LogAdapter(ApplicaStrings.LogFeatureAutomaticExportPeriod, LogExportPeriods[set_exportPeriod], ExecuteSelectExportPeriod) { IsEnabled = set_autoExport.IsSwitchToggled };
            // The stored period ids are used as dictionary indexers, so they must be keys of the
            // filtered dictionaries.
            LogAdapter set_downloadPeriodSelector = new LogAdapter(ApplicaStrings.LogFeatureDownloadPeriod, LogDownloadPeriods[set_downloadPeriod], ExecuteSelectDownloadPeriod);
            LogAdapter set_defaultMailSelector = new LogAdapter(ApplicaStrings.LogFeatureDefaultReceiverMail, GetMailSubtitle(), GetDefaultMails(), ExecuteRequestMail);
            LogAdapter set_defaultExportFileName = new LogAdapter(ApplicaStrings.LogFeatureDefaultFileName, GetAttachmentSubtitle(), ExecuteRequestDefaultFileName);
            LogAdapter set_restoreFilters = new LogAdapter(ApplicaStrings.LogFeatureRestoreFiltersDefaults, string.Empty, ExecuteRestoreFilterDefaults);
            LogAdapter set_clearStoredLogsFeature = new LogAdapter(ApplicaStrings.LogFeatureClearStoredLogs, ApplicaStrings.LogFeatureClearStoredLogsSubtitle, ExecuteClearStoredLogs);
            LogAdapter set_extensionFile = new LogAdapter(ApplicaStrings.LogFeatureExtensionTitle, set_extension, ExecuteRequestFileExtension);
            LogAdapter set_splittedBoolTables = new LogAdapter(ApplicaStrings.LogFeatureSplittedBoolTitle, ApplicaStrings.LogFeatureSplittedBoolDescription, true, set_splittedLayout, ExecuteToggleSplittedLayout);

            // Handlers are attached after construction, so the initial states set above raise no
            // events; later toggles keep the chain in step.
            set_autoDownload.LogAdapter_ToggleChanged += (sender, e) =>
            {
                set_autoExport.EnablerAdapterToggleChanged(sender as LogAdapter); //Disable export depending on download status
            };
            set_autoExport.LogAdapter_ToggleChanged += (sender, e) =>
            {
                set_exportPeriodSelector.EnablerAdapterToggleChanged(sender as LogAdapter); //Disable period question depending on export status
            };
            // The order of this list is the display order of the rows.
            LogSettings = new List<LogAdapter> { set_autoDownload, set_downloadPeriodSelector, set_clearStoredLogsFeature, set_autoExport, set_exportPeriodSelector, set_defaultExportFileName, set_extensionFile, set_defaultMailSelector, set_splittedBoolTables };

        }
        #endregion
    }
}
