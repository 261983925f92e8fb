/*
 * Runs the first-launch setup wizard and saves each choice the user makes in it. InitSetup builds,
 * on the UI thread, an ordered list of pages in Elements: welcome, appearance, data management and
 * advanced. Index selects the shown page, and CmdButton moves it forward until SetButtonState
 * turns the button into the finish action. Every option is a CheckButtonAdapter whose command
 * writes a registry value and, for some options, changes live services such as language,
 * conversion zone, theme or messaging topics. Texts are kept as Func<string> so that they are read
 * again after a language change; SetLanguage then refreshes the whole adapter tree.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// View model for the setup wizard; construction marks the wizard as not started, and
    /// ExecuteFinishCommand marks it completed.
    /// </summary>
    public class SetupViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Backing field for ConversionService, filled from IoC on first read.
        /// </summary>
        private ConversionService conversionService;
        private int index;
        /// <summary>
        /// Option texts for the log download period; the position of the chosen text, plus one, is
        /// what SetDownloadPeriod stores.
        /// </summary>
        public List<Func<string>> DownloadPeriods;
        /// <summary>
        /// Option texts for packet auto-update; the list position is cast to
        /// AutoUpdatePackageStatus in SetAutoUpdatePackets, so reordering the list changes the
        /// stored values.
        /// </summary>
        public List<Func<string>> AutoUpdatePacketOptions;
        /// <summary>
        /// Option texts for auto connect; only a match with the Enabled text stores true.
        /// </summary>
        public List<Func<string>> AutoconnectOptions;
        /// <summary>
        /// Kind of page passed to GetView, so the view can choose its layout.
        /// </summary>
        public enum SetupPageType
        {
            Welcome,
            Choice
        }

        /// <summary>
        /// One wizard page: its texts, view, view model and frame styling.
        /// </summary>
        public class SetupPageAdapter : BaseViewModel
        {
            /// <summary>
            /// Title and description are held as delegates, so each read returns the text in the
            /// current language.
            /// </summary>
            private readonly Func<string> titleFunc;
            private readonly Func<string> descriptionFunc;
            /// <summary>
            /// Returns the title of the setup page.
            /// </summary>
            public string Title => titleFunc();
            /// <summary>
            /// Returns the description of the setup page. Can be empty in case of SetupPageType.Choice.
            /// </summary>
            public string Description => descriptionFunc();
            /// <summary>
            /// Returns true if the page has a drop shadow.
            /// </summary>
            public bool HasShadow { get; }
            /// <summary>
            /// Returns the page background color.
            /// </summary>
            public Color BackgroundColor { get; }
            /// <summary>
            /// Returns the border width of the page.
            /// </summary>
            public float BorderWidth { get; }
            /// <summary>
            /// Returns the LayoutOptions property of the VisualElement.
            /// Can be LayoutOptions.CenterAndExpand or LayoutOptions.FillAndExpand.
            /// </summary>
            public LayoutOptions VerticalOptions { get; }
            /// <summary>
            /// Returns the view of the setup page.
            /// </summary>
            public object View { get; }
            /// <summary>
            /// Returns the ViewModel of the setup page. If page type is SetupPageType.Choice, this property returns the ChoiceOptionViewModel.
            /// </summary>
            public object ViewModel { get; }
            /// <summary>
            /// A <see cref="SetupPageAdapter"/> with the view and ViewModel of the setup page.
            /// </summary>
            /// <param name="title">The title of the setup page.</param>
            /// <param name="description">The description of the setup page.</param>
            /// <param name="view">The view of the setup page.</param>
            /// <param name="viewModel">The ViewModel of the setup page.</param>
            /// <param name="verticalOptions">The layout type.</param>
            /// <param name="backgroundColor">The background color of the setup page.</param>
            /// <param name="borderWidth">The border width of the setup page.</param>
            /// <param name="hasShadow">If true, the page has a drop shadow.</param>
            public SetupPageAdapter(Func<string> title, Func<string> description, object view, object viewModel, LayoutOptions verticalOptions, Color? backgroundColor = null, float borderWidth = 0, bool hasShadow = false)
            {
                titleFunc = title;
                descriptionFunc = description;
                View = view;
                ViewModel = viewModel;
                VerticalOptions = verticalOptions;
                // A null color becomes Transparent, so callers that give no color get a page with
                // no background.
                BackgroundColor = backgroundColor ?? Color.Transparent;
                BorderWidth = borderWidth;
                HasShadow = hasShadow;
            }
        }

        /// <summary>
        /// One selectable option; Content is read through a delegate so it follows the current
        /// language.
        /// </summary>
        public class CheckButtonAdapter : BaseViewModel
        {
            private readonly Func<string> contentFunc;
            private bool isChecked;
            public string Content => contentFunc();
            public bool IsChecked
            {
                get => isChecked;
                set
                {
                    // SetProperty returns true only when the value changed, so the extra
                    // notification fires only on a real change.
                    if (SetProperty(ref isChecked, value))
                        OnPropertyChanged(nameof(IsChecked));
                }
            }
            /// <summary>
            /// Set by the caller to mark a checkbox-style option; the notification options pass
            /// true, the single-choice groups leave it false.
            /// </summary>
            public bool IsCheckBox { get; }
            public ICommand Command { get; }
            public CheckButtonAdapter(Func<string> content, ICommand command, bool isChecked = false, bool isCheckbox = false)
            {
                contentFunc = content;
                Command = command;
                IsChecked = isChecked;
                IsCheckBox = isCheckbox;
            }
        }

        /// <summary>
        /// Resolved from IoC on first use and reused afterwards.
        /// </summary>
        public ConversionService ConversionService => conversionService ?? (conversionService = IoC.Instance.Resolve<ConversionService>());

        /// <summary>
        /// Set by the view; called after the button state or theme changes so the view can recolor
        /// the wizard button.
        /// </summary>
        public Action UpdateButtonColor { get; set; }
        /// <summary>
        /// Set by the view to create the visual for a page type and its view model; when unset,
        /// pages are built with a null View.
        /// </summary>
        public Func<SetupPageType, object, object> GetView { get; set; }

        /// <summary>
        /// Index of the currently shown setup page.
        /// </summary>
        public int Index { get => index; set => SetProperty(ref index, value); }

        /// <summary>
        /// Units of Measurements id list.
        /// </summary>
        public List<Func<string>> UoMIdList
        {
            // Lists every available conversion zone except "NO", as delegates that give the zone's
            // localized name each time they are invoked.
            get
            {
                return ConversionService.AvailableZones.Where(cz => cz.Id != "NO").
                    Select(z => new Func<string>(() => GetLocalizedStringFromZone(z.Id).Invoke())).ToList() ??
                    new List<Func<string>>();
            }
        }
        /// <summary>
        /// Returns the text of the skip button of the setup wizard.
        /// </summary>
        public string Skip => ApplicaStrings.SkipSetup;
        /// <summary>
        /// Starts as the Next text; SetButtonState swaps it for the finish text on the last page.
        /// </summary>
        private string finish = ApplicaStrings.Next;
        /// <summary>
        /// Text of the wizard button, changes on the last page of the setup wizard.
        /// </summary>
        public string Finish { get => finish; set => SetProperty(ref finish, value); }

        /// <summary>
        /// Created empty on first read, so Count is zero rather than a null error before InitSetup
        /// has run.
        /// </summary>
        public List<SetupPageAdapter> Elements { get => elements ?? (elements = new List<SetupPageAdapter>()); set => SetProperty(ref elements, value); }
        /// <summary>
        /// Replaced by SetButtonState, which switches it between moving to the next page and
        /// finishing.
        /// </summary>
        public ICommand CmdButton { get => cmdButton; set => SetProperty(ref cmdButton, value); }
        /// <summary>
        /// Each option command is created once on first read; the string ones receive the option's
        /// text, the bool ones a checked state.
        /// </summary>
        public ICommand CmdSetLanguage => cmdSetLanguage ?? (cmdSetLanguage = new DelegateCommand<string>(SetLanguage));
        public ICommand CmdSetUoM => cmdSetUoM ?? (cmdSetUoM = new DelegateCommand<string>(SetUoM));
        public ICommand CmdSetAutoDownloadLogs => cmdSetAutoDownloadLogs ?? (cmdSetAutoDownloadLogs = new DelegateCommand<string>(SetAutoDownloadLogs));
        public ICommand CmdSetDownloadPeriod => cmdSetDownloadPeriod ?? (cmdSetDownloadPeriod = new DelegateCommand<string>(SetDownloadPeriod));
        public ICommand CmdSetAutoUpdatePackets => cmdSetAutoUpdatePackets ?? (cmdSetAutoUpdatePackets = new DelegateCommand<string>(SetAutoUpdatePackets));
        public ICommand CmdSetAutoconnect => cmdSetAutoconnect ?? (cmdSetAutoconnect = new DelegateCommand<string>(SetAutoconnect));
        public ICommand CmdSetNotificationApps => cmdSetNotificationApps ?? (cmdSetNotificationApps = new DelegateCommand<bool>(SetNotificationApps));
        public ICommand CmdSetNotificationMaintenance => cmdSetNotificationMaintenance ?? (cmdSetNotificationMaintenance = new DelegateCommand<bool>(SetNotificationMaintenance));
        public ICommand CmdSetNotificationMarketing => cmdSetNotificationMarketing ?? (cmdSetNotificationMarketing = new DelegateCommand<bool>(SetNotificationMarketing));
        public ICommand CmdSetTheme => cmdSetTheme ?? (cmdSetTheme = new DelegateCommand<string>(SetTheme));

        private List<SetupPageAdapter> elements;
        private ICommand cmdButton;
        private ICommand cmdSetLanguage;
        private ICommand cmdSetUoM;
        private ICommand cmdSetAutoDownloadLogs;
        private ICommand cmdSetDownloadPeriod;
        private ICommand cmdSetAutoUpdatePackets;
        private ICommand cmdSetAutoconnect;
        private ICommand cmdSetNotificationApps;
        private ICommand cmdSetNotificationMaintenance;
        private ICommand cmdSetNotificationMarketing;
        private ICommand cmdSetTheme;
        public SetupViewModel()
        {
            // Building this view model resets the wizard status to NotStarted;
            // ExecuteFinishCommand later stores Completed.
            RegistryService.TrySetValue("FirstSetupStatus", FirstSetupWizardStatus.NotStarted);
            Finish = ApplicaStrings.Next;
            CmdButton = new DelegateCommand(ExecuteNextCommand);
            // Keeps only the LogDownloadPeriods entries whose value is true and takes the text
            // delegate from the key's second item.
            DownloadPeriods = ApplicationConstants.LogDownloadPeriods.Where(kv => kv.Value).Select(kv => kv.Key.Item2).ToList();
            // Order matters: index 0, 1 and 2 are cast to AutoUpdatePackageStatus when stored.
            AutoUpdatePacketOptions = new List<Func<string>>()
            {
                () => CommissioningStrings.Disabled,
                () => CommissioningStrings.EnabledOnlyOnWiFi,
                () => CommissioningStrings.Enabled
            };

            AutoconnectOptions = new List<Func<string>>
            {
                () => CommissioningStrings.Enabled,
                () => CommissioningStrings.Disabled
            };
        }

        /// <summary>
        /// Loads all setup elements.
        /// </summary>
        public void InitSetup()
        {
            try
            {
                // The whole list is built on the UI thread because the adapters are bound to views
                // and GetView creates views.
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    // Built locally and assigned to Elements once at the end, so bindings see the
                    // full list in one change.
                    var elements = new List<SetupPageAdapter>();

                    #region Welcome
                    // Page 0, the welcome page; the title puts the application name into the
                    // localized welcome text.
                    elements.Add(new SetupPageAdapter(() => string.Format(ApplicaStrings.WelcomeTitle, ApplicationConstants.AppName),
                        () => ApplicaStrings.WizardWelcomeDescription,
                        GetView?.Invoke(SetupPageType.Welcome, new BaseMobileNavigableViewModel()), new BaseMobileNavigableViewModel(),
                        LayoutOptions.CenterAndExpand));
                    #endregion Welcome

                    #region Language and UoM and Theme
                    var choiceOptions = new List<ChoiceOptionViewModel.ChoiceOptionAdapter>();
                    var boxOptions = new List<CheckButtonAdapter>();

                    #region Language
                    var languageService = IoC.Instance.Resolve<LanguageService>();
                    foreach (var lang in languageService.ManagedLanguagesValues)
                    {
                        // Preselects the language whose key, found at the same position as its
                        // display name in ManagedLanguagesKeys, equals what SetLanguage(null)
                        // returns.
                        var currentLanguage = languageService.SetLanguage(null) == languageService.ManagedLanguagesKeys[(languageService.ManagedLanguagesValues as string[]).IndexOf(lang)];
                        boxOptions.Add(new CheckButtonAdapter(() => lang, CmdSetLanguage, currentLanguage));
                    }

                    // Choice groups have no description, so an empty-string delegate is passed.
                    choiceOptions.Add(new ChoiceOptionViewModel.ChoiceOptionAdapter(() => ApplicaStrings.Language, () => string.Empty, boxOptions));
                    #endregion Language

                    #region UoM
                    // Each group gets a fresh list; reusing the old one would add these options to
                    // the language group.
                    boxOptions = new List<CheckButtonAdapter>();
                    RegistryService.TryGetValue("ContentUoM", out string value, string.Empty);

                    foreach (var id in UoMIdList)
                    {
                        // The SI option starts checked, so the UoM group opens with SI selected.
                        boxOptions.Add(new CheckButtonAdapter(id, CmdSetUoM, id.Invoke() == CommissioningStrings.UOM_SI));
                    }

                    choiceOptions.Add(new ChoiceOptionViewModel.ChoiceOptionAdapter(() => ApplicaStrings.UoM, () => string.Empty, boxOptions));
                    #endregion UoM

                    #region Theme
                    // The theme group is added only when ShowDarkTheme is set; each option starts
                    // checked if it matches the theme the app currently requests.
                    if (ApplicationConstants.ShowDarkTheme)
                    {
                        boxOptions = new List<CheckButtonAdapter>
                        {
                            new CheckButtonAdapter(() => ApplicaStrings.Light, CmdSetTheme, Xamarin.Forms.Application.Current.RequestedTheme == Xamarin.Forms.OSAppTheme.Light),
                            new CheckButtonAdapter(() => ApplicaStrings.Dark, CmdSetTheme, Xamarin.Forms.Application.Current.RequestedTheme == Xamarin.Forms.OSAppTheme.Dark)
                        };

                        choiceOptions.Add(new ChoiceOptionViewModel.ChoiceOptionAdapter(() => CommissioningStrings.Theme, () => string.Empty, boxOptions));                      
                    }
                    #endregion

                    // Language, UoM and the optional theme group share one Appearance page, page
                    // 1.
                    var cvm = new ChoiceOptionViewModel(choiceOptions);
                    elements.Add(new SetupPageAdapter(() => ApplicaStrings.Appearance, () => string.Empty,
                        GetView?.Invoke(SetupPageType.Choice, cvm), cvm, LayoutOptions.FillAndExpand));
                    #endregion Language and UoM and Theme

                    #region Log
                    var choiceLogItem = new List<ChoiceOptionViewModel.ChoiceOptionAdapter>
                    {
                        new ChoiceOptionViewModel.ChoiceOptionAdapter(() => ApplicaStrings.WizardLogDownloadTitle, () => ApplicaStrings.WizardLogDownloadDescription,
                        new List<CheckButtonAdapter>{ new CheckButtonAdapter(() => CommissioningStrings.Disabled, CmdSetAutoDownloadLogs, true), new CheckButtonAdapter(() => CommissioningStrings.Enabled, CmdSetAutoDownloadLogs) })
                    };

                    boxOptions = new List<CheckButtonAdapter>();

                    // The option at position 2, the third period, starts checked; with fewer than
                    // three periods none is preselected.
                    for (int i = 0; i < DownloadPeriods.Count; i++)
                    {
                        boxOptions.Add(new CheckButtonAdapter(DownloadPeriods[i], CmdSetDownloadPeriod, i == 2));
                    }

                    choiceLogItem.Add(new ChoiceOptionViewModel.ChoiceOptionAdapter(() => ApplicaStrings.LogFeatureDownloadPeriod, () => ApplicaStrings.WizardLogDownloadPeriodDescription, boxOptions));

                    var log = new ChoiceOptionViewModel(choiceLogItem);
                    // Page 2 holds the log download and download period groups.
                    elements.Add(new SetupPageAdapter(() => ApplicaStrings.WizardDataManagementTitle, () => string.Empty, GetView?.Invoke(SetupPageType.Choice, log), log, LayoutOptions.FillAndExpand));
                    #endregion Log

                    #region Packet update
                    // Groups for page 3; the two feature flags below decide which of the first two
                    // groups exist.
                    var advancedChoiceOptions = new List<ChoiceOptionViewModel.ChoiceOptionAdapter>();

                    if (ApplicationConstants.EnableAutoUpdatePackage)
                    {
                        boxOptions = new List<CheckButtonAdapter>();
                        for (int i = 0; i < AutoUpdatePacketOptions.Count; i++)
                        {
                            // Checks the option whose text equals the one at the position given by
                            // AutoUpdatePackageDefaultValue; for example, a default cast to 1
                            // preselects EnabledOnlyOnWiFi.
                            boxOptions.Add(new CheckButtonAdapter(AutoUpdatePacketOptions[i], CmdSetAutoUpdatePackets, AutoUpdatePacketOptions[i].Invoke() == GetLocalizedStringFromIndex(AutoUpdatePacketOptions, (int)ApplicationConstants.AutoUpdatePackageDefaultValue)));
                        }

                        advancedChoiceOptions.Add(new ChoiceOptionViewModel.ChoiceOptionAdapter(
                            () => ApplicaStrings.WizardPacketUpdateTitle,
                            () => ApplicaStrings.WizardAutoPacketUpdateDescription,
                            boxOptions
                        ));
                    }

                    if(ApplicationConstants.EnableAutoConnect)
                    {
                        boxOptions = new List<CheckButtonAdapter>();
                        for (int i = 0; i < AutoconnectOptions.Count; i++)
                        {
                            // Auto connect starts with Disabled checked.
                            boxOptions.Add(new CheckButtonAdapter(AutoconnectOptions[i],
                                CmdSetAutoconnect,
                                AutoconnectOptions[i].Invoke() == CommissioningStrings.Disabled));
                        }

                        advancedChoiceOptions.Add(new ChoiceOptionViewModel.ChoiceOptionAdapter(
                        () => ApplicaStrings.AutoConnect,
                        () => ApplicaStrings.AutoConnectSubtitle,
                        boxOptions
                    ));
                    }
                    #endregion Packet update

                    #region Notifications
                    // Apps and maintenance news start checked and are checkbox-style, since
                    // several can be on at once.
                    boxOptions = new List<CheckButtonAdapter>
                    {
                        new CheckButtonAdapter(() => ApplicaStrings.NotificationKeyApps, CmdSetNotificationApps, true, true),
                        new CheckButtonAdapter(() => ApplicaStrings.NotificationKeyMaintenance, CmdSetNotificationMaintenance, true, true)
                    };

                    // Marketing news is offered only when ShowMarketing is set, and starts
                    // unchecked.
                    if (ApplicationConstants.ShowMarketing)
                        boxOptions.Add(new CheckButtonAdapter(() => ApplicaStrings.NotificationKeyMarketing, CmdSetNotificationMarketing, false, true));

                    advancedChoiceOptions.Add(new ChoiceOptionViewModel.ChoiceOptionAdapter(
                        () => ApplicaStrings.NotificationSettingsTitle,
                        () => string.Format(ApplicaStrings.NewsDescription, ApplicationConstants.AppName),
                        boxOptions
                    ));

                    var advancedChoice = new ChoiceOptionViewModel(advancedChoiceOptions);
                    // Page 3, the advanced page, always holds at least the notifications group.
                    elements.Add(new SetupPageAdapter(() => ApplicaStrings.WizardAdvancedTitle, () => string.Empty,
                        GetView?.Invoke(SetupPageType.Choice, advancedChoice), advancedChoice, LayoutOptions.FillAndExpand));
                    #endregion

                    // Assigning the finished list raises the change for Elements so the view can
                    // show the pages.
                    Elements = elements;
                });
            }
            catch(Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Maps a zone id to a delegate for its localized name; an unknown id such as "Metric"
        /// returns a delegate that gives "Metric" itself.
        /// </summary>
        public Func<string> GetLocalizedStringFromZone(string zone)
        {
            switch (zone)
            {
                case "NO":
                    return () => CommissioningStrings.UOM_NO;
                case "SI":
                    return () => CommissioningStrings.UOM_SI;
                case "Imperial":
                    return () => CommissioningStrings.UOM_Imperial;
                default:
                    return () => zone;
            }
        }

        /// <summary>
        /// Reverse of GetLocalizedStringFromZone for the current language; text matching no zone
        /// name is returned unchanged, so unknown ids survive the round trip.
        /// </summary>
        public string GetZoneFromLocalizedString(string local)
        {
            if (local == CommissioningStrings.UOM_NO)
                return "NO";
            if (local == CommissioningStrings.UOM_SI)
                return "SI";
            if (local == CommissioningStrings.UOM_Imperial)
                return "Imperial";

            return local;
        }

        /// <summary>
        /// Finds the position of the delegate whose current text equals the value; the setters turn
        /// this position into the stored setting.
        /// </summary>
        private int GetIndexFromLocalizedString(List<Func<string>> list, string value)
        {
            return list.IndexOf(x => x.Invoke() == value);
        }

        /// <summary>
        /// Gives the current text at a position; the position must lie inside the list.
        /// </summary>
        public string GetLocalizedStringFromIndex(List<Func<string>> list, int index)
        {
            return list[index].Invoke();
        }

        /// <summary>
        /// Gets the localized subtitle for the log download on connection setting.
        /// </summary>
        public string GetDownloadOnConnectionSubtitle()
        {
            // When the key is absent, false is used, which gives the on-demand subtitle.
            RegistryService.TryGetValue("LogMgmtDownloadOnConnection", out bool value, false);
            //Offline/Online label
            return !value ? ApplicaStrings.LogFeatureDownloadOnDemandSubtitle : ApplicaStrings.LogFeatureDownloadOnConnectionSubtitle;
        }
        
        /// <summary>
        /// Sets the text and the command of the wizard button.
        /// On the last page the button finishes the setup wizard.
        /// </summary>
        public void SetButtonState(bool isLastPage = false)
        {
            // The view calls this as the page changes; on the last page the button completes the
            // wizard instead of moving on.
            if (isLastPage)
            {
                Finish = ApplicaStrings.FinishSetup;
                // Finishing from the button counts as completion, not skipping, in the analytics
                // event.
                CmdButton = new DelegateCommand(() => ExecuteFinishCommand(false));
            }
            else
            {
                Finish = ApplicaStrings.Next;
                CmdButton = new DelegateCommand(ExecuteNextCommand);
            }

            // Lets the view restyle the button after the text and command change.
            UpdateButtonColor?.Invoke();
        }

        /// <summary>
        /// Logs whether the wizard was skipped or completed, stores Completed as the wizard status,
        /// then shows the home view through the factory.
        /// </summary>
        public void ExecuteFinishCommand(bool isSkipping)
        {
            //Firebase logging
            var analytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
            // Both analytics calls are skipped when no analytics service is registered.
            analytics?.PutString("pribero_FirstSetup_status", isSkipping ? "SKIP" : "COMPLETE");
            analytics?.LogEvent("Action_FirstSetup");

            //Update status of first setup wizard
            RegistryService.TrySetValue("FirstSetupStatus", FirstSetupWizardStatus.Completed);

            // The factory may return null, in which case nothing is shown.
            MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
        }

        /// <summary>
        /// Stops at the last page, so pressing Next there changes nothing.
        /// </summary>
        private void ExecuteNextCommand()
        {
            if (Index < Elements.Count - 1)
                Index++;
        }

        /// <summary>
        /// Command to set the Language from the UI.
        /// </summary>
        private void SetLanguage(string value)
        {
            var languageService = IoC.Instance.Resolve<LanguageService>();
            // Turns the chosen display name into its language key by the shared position in the
            // two managed-language lists.
            var newValue = languageService.ManagedLanguagesKeys[(languageService.ManagedLanguagesValues as string[]).IndexOf(value)];
            languageService.SetLanguage(newValue);

            // The old language must be read before it is overwritten, so its messaging topic can
            // be removed; "en-US" is used when none was stored.
            RegistryService.TryGetValue("ApplicationLanguage", out string oldLanguage, "en-US");
            IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics($"lang_{oldLanguage}");

            RegistryService.TrySetValue("ApplicationLanguage", newValue);
            // Subscribes to the new language topic, for example "lang_de-DE" after choosing the
            // language with that key.
            IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics($"lang_{newValue}");

            // Raises change notifications so every Func-based text is read again in the new
            // language.
            RefreshAllPublicProperties();
            // Resets the button to the Next text in the new language; this also drops a finish
            // state already set.
            SetButtonState();

            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].RefreshAllPublicProperties();
            }

            // Refreshes each nested level too: page view models, their choice groups and each
            // option, because bindings at each level hold their own texts.
            foreach (var element in Elements)
            {
                if (element.ViewModel is WelcomeViewModel)
                    (element.ViewModel as WelcomeViewModel).RefreshAllPublicProperties();

                if(element.ViewModel is ChoiceOptionViewModel)
                {
                    var cvm = element.ViewModel as ChoiceOptionViewModel;
                    cvm.RefreshAllPublicProperties();
                    for (int i = 0; i < cvm.ChoiceOptions.Count; i++)
                    {
                        var choiceOption = cvm.ChoiceOptions[i];
                        choiceOption.RefreshAllPublicProperties();
                        for (int j = 0; j < choiceOption.Elements.Count; j++)
                        {
                            choiceOption.Elements[j].RefreshAllPublicProperties();
                        }
                    }
                }
            }

            (MasterPageViewModel as MasterPageViewModel)?.SetMasterPageItems();
        }

        /// <summary>
        /// Command to set the UoM from the UI.
        /// </summary>
        private void SetUoM(string value)
        {
            // Saves the zone id for the chosen text, for example the localized SI text is stored
            // as "SI".
            RegistryService.TrySetValue("ContentUoM", GetZoneFromLocalizedString(value));
            // Searches the localized names of all zones, "NO" included, so the found position
            // matches AvailableZones; the text must be one of those names.
            ConversionService.ConversionZone = ConversionService.AvailableZones[ConversionService.AvailableZones.Select(z => GetLocalizedStringFromZone(z.Id).Invoke()).ToList().IndexOf(value)];
            // Tells the open workspace, if any, that values must be shown in the new zone.
            MobileWorkspace.Current?.Workspace?.OnConversionZoneChanged();
        }

        private void SetAutoDownloadLogs(string value)
        {
            // Only the Enabled text turns automatic download on; any other text stores false.
            RegistryService.TrySetValue("LogMgmtDownloadOnConnection", value.Equals(CommissioningStrings.Enabled));
        }

        private void SetDownloadPeriod(string value)
        {
            // Stores a 1-based position; for example, choosing the third period stores 3.
            RegistryService.TrySetValue("LogMgmtDownloadPeriod", GetIndexFromLocalizedString(DownloadPeriods, value) + 1);
        }

        /// <summary>
        /// Command to set the packet update from the UI.
        /// </summary>
        private void SetAutoUpdatePackets(string value)
        {
            // The option's position is cast to the enum, so position 1 stores the status with
            // value 1.
            RegistryService.TrySetValue("AutoPacketUpdate", (AutoUpdatePackageStatus)GetIndexFromLocalizedString(AutoUpdatePacketOptions, value));
        }

        /// <summary>
        /// Command to set the auto connect from the UI.
        /// </summary>
        private void SetAutoconnect(string value)
        {
            var boolValue = value == CommissioningStrings.Enabled;
            RegistryService.TrySetValue("AutoConnectStatus", boolValue);
        }
        /// <summary>
        /// Command to set the apps notifications from the UI.
        /// </summary>
        private void SetNotificationApps(bool value)
        {
            // Stores the choice under the product key, then subscribes or unsubscribes the
            // "news_app" topic to match.
            RegistryService.TrySetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyApps"), value);

            if (value == true)
                IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics("news_app");
            else
                IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics("news_app");
        }

        /// <summary>
        /// Command to set the maintenance notifications from the UI.
        /// </summary>
        private void SetNotificationMaintenance(bool value)
        {
            // Same pattern as the apps choice, for the "news_maintenance" topic.
            RegistryService.TrySetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMaintenance"), value);

            if (value == true)
                IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics("news_maintenance");
            else
                IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics("news_maintenance");
        }

        /// <summary>
        /// Command to set the marketing notifications from the UI.
        /// </summary>
        private void SetNotificationMarketing(bool value)
        {
            // Same pattern again, for the "news_marketing" topic.
            RegistryService.TrySetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMarketing"), value);

            if (value == true)
                IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics("news_marketing");
            else
                IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics("news_marketing");
        }

        /// <summary>
        /// Command to change the dark setting from the UI.
        /// </summary>
        private void SetTheme(string value)
        {
            // Only the Dark text gives the dark theme; any other text gives Light.
            var newValue = value.Equals(ApplicaStrings.Dark) ? ThemeEnum.Dark : ThemeEnum.Light;
            // Applies the theme both to the shared UI and to the native platform UI, then saves it
            // so it remains set next time.
            PlatformService.SetDarkTheme(newValue);
            PlatformService.SetNativeDarkTheme(newValue);
            RegistryService.TrySetValue("DarkTheme", newValue);

            // The button color depends on the theme, so the view is asked to update it.
            UpdateButtonColor?.Invoke();
        }

    }
}
