/*
 * Builds the side-menu entries of the mobile master page and decides which view model each entry
 * opens. SetMasterPageItems reads state from MobileWorkspace.Current, the feature flags in
 * ApplicationConstants and the roles in a token kept in the registry. It then replaces
 * MasterPageItems with a fresh collection and raises a change notification. Each entry carries a
 * ProduceTargetViewModel delegate, and SelectedPageItem invokes it and calls Appear on the result.
 * Static, settable Func properties hold the factories and the home-page choice, so other code can
 * replace them. The constructor subscribes to workspace events that rebuild the menu or re-raise
 * title, RSSI, BLE-name and news-badge notifications.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using System.Windows.Input;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Needs MobileWorkspace.Current to exist before construction, because the constructor
    /// subscribes to its events and builds the first menu from its state.
    /// </summary>
    public class MasterPageViewModel : BaseServicesViewModel
    {
        /// <summary>
        /// Target type for each entry of the token's resource_access JSON object; only Roles is
        /// read, by the installer check in SetMasterPageItems.
        /// </summary>
        public class ResourceAccess
        {
            public List<string> Roles {get;set;}
            public ResourceAccess(string[] roles)
            {
                // A null roles array leaves Roles null, so readers must use ?. before Contains, as
                // SetMasterPageItems does.
                this.Roles = roles != null ? roles.ToList() : null;
            }
        }


        /// <summary>
        /// The checks run in a fixed order. With no active profile, or the NoProfile sentinel, the
        /// result is the landing or connection page. With a profile whose first monitoring has
        /// completed, the wizard page wins if its status flag is true, otherwise the dynamic UI or
        /// the variable list. In every other case the loading page is returned. Example: a profile
        /// is set, FirstMonitoringCompleted is true, Wizard is null and IsDynamicUIAvailable is
        /// false, so the result is VariableListViewModel.
        /// </summary>
        public static Func<System.Type> GetHomeViewModelType { get; set; } = () =>
        {
            if (MobileWorkspace.Current.ActiveProfile == null || MobileWorkspace.Current.ActiveProfile == WorkspaceManagerViewModel.NoProfile)
            {
                if (LandingViewModel.ShowLanding)
                    return typeof(LandingViewModel);
                else
                    return typeof(ConnectionViewModel);
            }
            else if (MobileWorkspace.Current.FirstMonitoringCompleted)
            {
                if (MobileWorkspace.Current.Wizard != null)
                {
                    // The wizard is chosen only when a BOOL parameter named by
                    // Wizard.Global.WizardStatus is true. Its stored ValueUnion is used when
                    // present; otherwise its value is read through Watch. A missing Watch, a
                    // failed read or a null value counts as false.
                    var wizardEnableParam = MobileWorkspace.Current.ActiveProfile?.Parameters?.FirstOrDefault(p => p.Name == MobileWorkspace.Current.Wizard.Global.WizardStatus && p.DataKind.MatchWith(DataKind.BOOL) && (p.ValueUnion.HasValue && p.ValueUnion.Value.BOOL || (!p.ValueUnion.HasValue && p.Watch != null && p.Watch.Read(out ValueUnion? value) && value.HasValue && value.Value.BOOL)));
                    if (wizardEnableParam != null)
                        return typeof(WizardViewModel);
                }
                // The error dialog needs three things: non-blank error text, an existing wizard
                // file and verbose debug enabled. It is a side effect of choosing the type and
                // does not change the result.
                if (!string.IsNullOrWhiteSpace(MobileWorkspace.Current.ErrorWizard) && File.Exists(MobileWorkspace.Current.Paths.WizardPath) && MobileWorkspace.Current.PlatformService.IsVerboseDebugEnabled)
                    MobileWorkspace.Current.DialogService.ShowMessage(new DialogMessageSettings(MobileWorkspace.Current.ErrorWizard, DialogMessageType.Error, DialogButton.OK));
                if (MobileWorkspace.Current.IsDynamicUIAvailable)
                    return typeof(DynamicUIViewModel);
                else
                    return typeof(VariableListViewModel);
            }
            else
                return typeof(LoadingUIViewModel);
        };

        /// <summary>
        /// SetMasterPageItems replaces this collection as a whole instead of changing it, so
        /// bindings refresh through the explicit OnPropertyChanged raised after each assignment.
        /// </summary>
        public virtual ObservableCollection<MasterPageItem> MasterPageItems { get; set; }

        #region Properties
        /// <summary>
        /// Backing field for CmdSetBleName, filled on first access.
        /// </summary>
        private ICommand cmdSetBleName;

        /// <summary>
        /// Title and Subtitle call the workspace delegates on every read and fall back to an empty
        /// string when no delegate is set. The TitleChanged and SubTitleChanged handlers tell the
        /// UI to read them again.
        /// </summary>
        public string Title => MobileWorkspace.Current.MenuTitle?.Invoke() ?? string.Empty;
        public string Subtitle => MobileWorkspace.Current.MenuSubTitle?.Invoke() ?? string.Empty;
        public int? Rssi => MobileWorkspace.Current.Rssi;
        public bool ShowRssi => MobileWorkspace.Current.ShowRssi;

        /// <summary>
        /// True only when the feature flag is on, the connection is alive and the channel is
        /// Bluetooth LE. It has no event of its own, so it is re-notified on every workspace
        /// PropertyChanged.
        /// </summary>
        public bool ShowSetBLEName => ApplicationConstants.EnableSetBleName && MobileWorkspace.Current.IsConnectionAlive && MobileWorkspace.Current.Channel is CommChannelBluetoothLE;

        public ICommand CmdSetBleName => cmdSetBleName ?? (cmdSetBleName = new DelegateCommand(SetBleName));

        #region ItemsForMasterPage

        //Item Connect
        protected MasterPageItem ConnectPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Connect,
            IconSource =  "ic_menu_connect.png",
            IsEnabled = true,
            ProduceTargetViewModel = ConnectPageViewModelFactory
        };

        //Item Settings
        protected MasterPageItem SettingsPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Settings,
            IconSource =  "ic_menu_settings.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // Each item property builds a new MasterPageItem on every read, and its target is
                // resolved only when the entry is selected. Most targets set ShowInChildPage to
                // false.
                var vm = IoC.Instance.Resolve<SettingsViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };

        //Item Packets Manager
        protected MasterPageItem PacketsManagerPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.PacketsManager,
            IconSource =  "ic_menu_content.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // Packets manager is the only entry added in both the connected and the
                // disconnected menu, apart from Settings and Info.
                var vm = IoC.Instance.Resolve<PacketsManagerViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };

        //Item dynamic page
				protected MasterPageItem DynamicPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.ConfigurationWizard,
            IconSource = "ic_menu_home.png",
            IsEnabled = true,
            ProduceTargetViewModel = HomeViewModelFactory,
        };

		//Item ParametersList
		protected MasterPageItem ParameterListPageItem => new MasterPageItem
		{
			Title = ApplicaStrings.ParameterList,
            IsEnabled = true,
            IconSource = "ic_menu_list.png",
			ProduceTargetViewModel = ParametersListViewModelFactory,
		};

        //Item Configurations
        protected MasterPageItem ConfigurationPageItem => new MasterPageItem
        {
            Title=ApplicaStrings.Configurations,
            IsEnabled = true,
            IconSource = "ic_menu_configuration.png",
            ProduceTargetViewModel = () =>
            {
                // Added only when configuration support is on and either configuration or cloning
                // is available for the device.
                var vm = IoC.Instance.Resolve<ConfigurationsListViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };

        //Item Share Configuration
        protected MasterPageItem ShareConfigurationPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Share,
            IsEnabled = true,
            IconSource = "ic_menu_share.png",
            ProduceTargetViewModel = () =>
            {
                // Added only in the disconnected menu, and only when share support is enabled.
                var vm = IoC.Instance.Resolve<ShareConfigurationViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };

        //Item Alarm
        protected MasterPageItem AlarmsPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Alarms,
            IsEnabled = true,
            IconSource = "ic_menu_bell.png",
            ProduceTargetViewModel = () =>
            {
                // Added only when the alarm conditions in SetMasterPageItems hold.
                var vm = IoC.Instance.Resolve<AlarmListViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };

        //Item Log
        protected MasterPageItem LogsManagementPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.LogFeatureUnitData,
            IsEnabled = true,
            IconSource = "ic_menu_data.png",
            ProduceTargetViewModel = () =>
            {
                // Added when ShouldShowDataForCurrentDevice returns true.
                var vm = IoC.Instance.Resolve<LogManagementViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };

        //Manuals
        protected MasterPageItem ManualPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Manuals,
            IsEnabled = true,
            IconSource = "ic_menu_documents.png",
            ProduceTargetViewModel = () =>
            {
                var vm = IoC.Instance.Resolve<ManualsListViewModel>();
                // Manuals is the only target that also sets PageTitle before it is shown.
                vm.PageTitle = ApplicaStrings.Manuals;
                vm.ShowInChildPage = false;
                return vm;
            }
        };

        //Item Info
        protected MasterPageItem InfoPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Info,
            IconSource = "ic_menu_info.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // Info is always the last entry of the menu.
                var vm = IoC.Instance.Resolve<InfoViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            },
        };

        //Item Logout
        protected MasterPageItem DisconnectPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Disconnect,
            IconSource = "ic_menu_disconnect.png",
            IsEnabled = true,
            ProduceTargetViewModel = () => IoC.Instance.Resolve<LogoutViewModel>(),
        };

	    //Item Change device
        protected MasterPageItem ChangeDevicePageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Disconnect,
            IconSource = "ic_menu_disconnect.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // The change-device entry uses the same title and icon as the disconnect entry,
                // but sets ShowInChildPage to true instead of false.
                var vm = IoC.Instance.Resolve<ChangeDeviceViewModel>();
                vm.ShowInChildPage = true;
                return vm;
            },
        };

        //Item NewsPage
        protected MasterPageItem NewsPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.News,
            IconSource = "ic_menu_news.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // MobileWorkspace_HasNewsChanged finds this entry by its title,
                // ApplicaStrings.News, to set its badge.
                var vm = IoC.Instance.Resolve<NewsViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };
        
        //Unit
        protected MasterPageItem UnitsPageItem => new MasterPageItem
        {
            Title = ApplicaStrings.Units,
            IconSource = "ic_menu_unit.png",
            IsEnabled = true,
            ProduceTargetViewModel = () =>
            {
                // The Units entry opens GatewaysViewModel and appears only when the stored token
                // grants the installer role.
                var vm = IoC.Instance.Resolve<GatewaysViewModel>();
                vm.ShowInChildPage = false;
                return vm;
            }
        };
        #endregion

		/// <summary>
		/// These static factories are public and settable, so callers can replace a factory without
		/// subclassing. The menu items read the factory through the property each time the item is
		/// built.
		/// </summary>
		public static Func<ConnectionViewModel> ConnectionViewModelFactory { get; set; } = () =>
		{
			var vm = IoC.Instance.Resolve<ConnectionViewModel>();
			vm.ShowInChildPage = false;
			return vm;
		};
		
		/// <summary>
		/// Resolves the type chosen by GetHomeViewModelType through IoC, so every type it can
		/// return must resolve as a BaseMobileNavigableViewModel. Only the wizard result gets an
		/// extra LoadPage call before it is returned.
		/// </summary>
		public static Func<BaseMobileNavigableViewModel> HomeViewModelFactory { get; set; } = () =>
		{
			var homeType = GetHomeViewModelType();
			var vm = IoC.Instance.Resolve<BaseMobileNavigableViewModel>(homeType);
            if (homeType.Equals(typeof(WizardViewModel)))
			    (vm as WizardViewModel)?.LoadPage((WizardPage)null);
			vm.ShowInChildPage = false;
			return vm;
		};

		/// <summary>
		/// Builds the same kind of view model as ConnectionViewModelFactory, but the Connect menu
		/// entry uses this one. Replacing only ConnectionViewModelFactory therefore leaves that
		/// entry unchanged.
		/// </summary>
		public static Func<ConnectionViewModel> ConnectPageViewModelFactory { get; set; } = () =>
		{
			var vm = IoC.Instance.Resolve<ConnectionViewModel>();
			vm.ShowInChildPage = false;
			return vm;
		};

		public static Func<DynamicUIViewModel> DynamicUIViewModelFactory { get; set; } = () =>
		{
			var vm = IoC.Instance.Resolve<DynamicUIViewModel>();
			vm.ShowInChildPage = false;
			return vm;
		};

		/// <summary>
		/// Used by the parameter list menu entry.
		/// </summary>
		public static Func<VariableListViewModel> ParametersListViewModelFactory { get; set; } = () =>
		{
			var vm = IoC.Instance.Resolve<VariableListViewModel>();
			vm.ShowInChildPage = false;
			return vm;
		};
        
        /// <summary>
        /// Unlike the other factories, this one leaves ShowInChildPage at its default.
        /// </summary>
        public static Func<ChangesListViewModel> ChangesListViewModelFactory { get; set; } = () =>
		{
			var vm = IoC.Instance.Resolve<ChangesListViewModel>();
			return vm;
		};

		public static Func<SettingsViewModel> SettingsPageViewModelFactory { get; set; } = () =>
		{
			var vm = IoC.Instance.Resolve<SettingsViewModel>();
			vm.ShowInChildPage = false;
			return vm;
		};
		
		/// <summary>
		/// Picks the write flow. ChangesListViewModel is returned when at least one modified
		/// parameter has none of the listed storage, alarm, program-info and wizard attributes, and
		/// more than one modified parameter has a Watch. Otherwise an NFC popup set up for writing
		/// is returned. Example: two watched modified parameters, one of them without those
		/// attributes, give the changes list; a single modified parameter gives the popup.
		/// ActiveProfile is dereferenced without a null check.
		/// </summary>
		public static Func<BaseMobileNavigableViewModel> GetWriteParametersViewModel { get; set; } = () =>
		{
            BaseMobileNavigableViewModel vm;

    		// Entries whose Parameter is null are skipped in both counts.
    		if (MobileWorkspace.Current.ActiveProfile.Parameters.Select(param => param.Parameter).Where(param =>  param != null  && param.IsModified
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.WATCHALMHST)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.WATCHALMLOG)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.STOREALARMS)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.PROGRAMINFO)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.STOREWATCHPROGTIME)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.STOREPROGINFO)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.WIZARD)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.STOREDEVICEPARAM)
    		       && !param.Attributes.Contains(ObvaVex.Targeting.ParameterAttributes.WATCH_WIZARD)
    		       ).Count() > 0
    		    && MobileWorkspace.Current.ActiveProfile.Parameters.Where(param =>  param.Parameter != null && param.Parameter.IsModified && param.Watch !=null).Count() > 1)
                vm = IoC.Instance.Resolve<ChangesListViewModel>();
	        else
	        {
                // The popup gets its title and request kind here; no other settings are changed.
                var vmWrite = IoC.Instance.Resolve<NfcPopupViewModel>();
                vmWrite.Title = ApplicaStrings.ApproachNFCToWrite;
                vmWrite.NfcRequest = NfcRequest.Write;
                vm = vmWrite;
	        }
			return vm;
		};

		public static Func<SetupViewModel> SetupViewModelFactory { get; set; } = () =>
		{
			var vm = IoC.Instance.Resolve<SetupViewModel>();
			vm.ShowInChildPage = false;
			return vm;
		};

        /// <summary>
        /// Checks ShowSetBLEName again when the command runs, because the connection or channel may
        /// have changed since the button was shown.
        /// </summary>
        private void SetBleName()
        {
            if (ShowSetBLEName)
            {
                var vm = IoC.Instance.Resolve<SetDeviceNameViewModel>();
                vm?.Appear();
            }
        }
        #endregion

        #region UI
        //Method that fill the masterPageItems
        public void SetMasterPageItems()
        {
            // The list is built in a local collection and assigned only at the end, so bindings
            // never see a half-filled menu.
            var items = new ObservableCollection<MasterPageItem>();

			// DataLoaded splits the menu into entries for a loaded device and entries for
			// connecting or sharing.
			if (MobileWorkspace.Current.DataLoaded)
			{
                // WELSALIA and TERA connections get the change-device entry; every other
                // connection type gets the disconnect entry.
                if (MobileWorkspace.Current.ConnectionType == ConnectionType.WELSALIA || MobileWorkspace.Current.ConnectionType == ConnectionType.TERA)
                {
                    items.Add(ChangeDevicePageItem);
                }
                else
                {
                    items.Add(DisconnectPageItem);
                }
                // The dynamic page is added when dynamic UI is available or when parameter support
                // is off. Example: with ParametersSupport false the dynamic page is added even
                // without dynamic UI, so at least one of it and the parameter list is always
                // present.
                if (MobileWorkspace.Current.IsDynamicUIAvailable || (!ApplicationConstants.ParametersSupport && !MobileWorkspace.Current.IsDynamicUIAvailable))
                    items.Add(DynamicPageItem);
                if (ApplicationConstants.ParametersSupport)
                { 
                    items.Add(ParameterListPageItem);
                }

                // Alarms need the feature flag plus at least one of four sources. The first is
                // workspace alarms together with a watched profile parameter that has an alarm
                // log, history or store attribute. The others are legacy alarm names, OS alarms in
                // the commissioning info, and a watched workspace parameter with BACNETALARMID. A
                // null collection counts as zero.
                if (ApplicationConstants.AlarmsSupport && 
                    (
                        (MobileWorkspace.Current.Workspace.Alarms?.Count??0) > 0 
                            && MobileWorkspace.Current.ActiveProfile.Parameters.Any(p => (p.HasAttribute(ObvaVex.Targeting.ParameterAttributes.WATCHALMLOG)
                                                     || p.HasAttribute(ObvaVex.Targeting.ParameterAttributes.WATCHALMHST) || p.HasAttribute(ObvaVex.Targeting.ParameterAttributes.STOREALARMS)) && p.Watch != null)
                        || (MobileWorkspace.Current.LegacyAlarmsName?.Count??0) > 0
                        || (MobileWorkspace.Current.CurrentCommissioningInfo?.AlarmsOS?.Length??0) > 0
                        || MobileWorkspace.Current.Workspace.Parameters.Any(p => p.HasAttribute(ObvaVex.Targeting.ParameterAttributes.BACNETALARMID) && p.Watch != null)
                    )
                )
                {
                    items.Add(AlarmsPageItem);
                }
                if (MobileWorkspace.Current.ShouldShowDataForCurrentDevice())
                {
                    items.Add(LogsManagementPageItem);
                }
                if (ApplicationConstants.ConfigurationsSupport)
                {
                    if (MobileWorkspace.Current.IsConfigurationAvailable || MobileWorkspace.Current.IsCloneAvailable)
                    {
                        items.Add(ConfigurationPageItem);
                    }
                }
                if (MobileWorkspace.Current.IsManualAvailable)
                    items.Add(ManualPageItem);
			}
			else 
            {
                // Without loaded data the menu offers Connect first, then Share when share support
                // is enabled.
                items.Add(ConnectPageItem);
                if (ApplicationConstants.ShareSupport)
                    items.Add(ShareConfigurationPageItem);
            }
            // The entries below are added whatever the connection state. Settings and Info always
            // close the list.
            items.Add(PacketsManagerPageItem);
            string token;
            // The return value of TryGetValue is ignored, so only a null token skips the units
            // check.
            IoC.Instance.Resolve<IRegistryService>().TryGetValue<string>("RedAuthToken", out token);
            if (token != null && ApplicationConstants.UnitsSupport)
            {
                // Only the first value under resource_access is used. It is parsed as a JSON
                // object that maps client names to ResourceAccess.
                var headers = MobileWorkspace.DeserializeJWTToken(token);
                var resourceAccess = headers["resource_access"]?.FirstOrDefault();
                var roles = resourceAccess != null ? JsonConvert.DeserializeObject<Dictionary<string, ResourceAccess>>(resourceAccess) : null;
                // Units is added when "installer" is among the roles under either
                // ApplicationConstants.RedClient or the fixed "red-control" key. A missing key or
                // a null Roles counts as no role. Example: {"red-control":{"roles":["installer"]}}
                // adds the entry, because Newtonsoft matches "roles" to Roles without regard to
                // case.
                if (roles != null && ((roles.ContainsKey(ApplicationConstants.RedClient) && roles[ApplicationConstants.RedClient]?.Roles?.Contains("installer") == true)
                                            || roles.ContainsKey("red-control") && roles["red-control"]?.Roles?.Contains("installer") == true))
                {
                    items.Add(UnitsPageItem);
                }
            }
            if (ApplicationConstants.ShowNews)
                items.Add(NewsPageItem);
            items.Add(SettingsPageItem);
            items.Add(InfoPageItem);

            MasterPageItems = items;
            // This is needed because MasterPageItems is a plain auto-property that raises nothing
            // by itself.
            OnPropertyChanged(nameof(MasterPageItems));
		}

		/// <summary>
		/// Attaches six handlers to the current workspace, then builds the first menu so the page
		/// has entries before any event fires.
		/// </summary>
		public MasterPageViewModel() 
        {
            MobileWorkspace.Current.LoadCompleted += MobileWorkspace_LoadCompleted;
            MobileWorkspace.Current.Disconnected += MobileWorkspace_Disconnected;
            MobileWorkspace.Current.MenuTitleChanged += MobileWorkspace_TitleChanged;
            MobileWorkspace.Current.MenuSubTitleChanged += MobileWorkspace_SubTitleChanged;
            MobileWorkspace.Current.PropertyChanged += MobileWorkspace_PropertyChanged;
            MobileWorkspace.Current.HasNewsChanged += MobileWorkspace_HasNewsChanged;
            SetMasterPageItems();
        }

        /// <summary>
        /// Removes the same six handlers, using whatever MobileWorkspace.Current is when the
        /// finalizer runs.
        /// </summary>
        ~MasterPageViewModel() 
        { 
            MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
            MobileWorkspace.Current.Disconnected -= MobileWorkspace_Disconnected;
            MobileWorkspace.Current.MenuTitleChanged -= MobileWorkspace_TitleChanged;
            MobileWorkspace.Current.MenuSubTitleChanged -= MobileWorkspace_SubTitleChanged;
            MobileWorkspace.Current.PropertyChanged  -= MobileWorkspace_PropertyChanged;
            MobileWorkspace.Current.HasNewsChanged -=MobileWorkspace_HasNewsChanged;
        }

        /// <summary>
        /// A null item, a null factory or a null result does nothing. Otherwise the factory runs on
        /// every selection and Appear shows the view model it returns.
        /// </summary>
        public void SelectedPageItem(MasterPageItem masterPageItem)
        {       
            masterPageItem?.ProduceTargetViewModel?.Invoke()?.Appear();
        }

        void MobileWorkspace_LoadCompleted(object sender, EventArgs e)
        {
            // A finished load changes DataLoaded and the feature availability, so the whole menu
            // is rebuilt.
            SetMasterPageItems();
        }

        void MobileWorkspace_Disconnected(object sender, EventArgs e)
        {
            // Disconnecting rebuilds the menu so it falls back to the connect and share entries.
            SetMasterPageItems();
        }

        private void MobileWorkspace_TitleChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Title));
        }

        private void MobileWorkspace_SubTitleChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Subtitle));
        }

        void MobileWorkspace_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Rssi and ShowRssi are forwarded by name because the workspace uses the same property
            // names.
            switch (e.PropertyName)
            {
                case nameof(Rssi):
                    OnPropertyChanged(nameof(Rssi));
                    break;
                case nameof(ShowRssi):
                    OnPropertyChanged(nameof(ShowRssi));
                    break;
            }
            // Raised for every workspace property change, since its inputs (connection state and
            // channel) have no dedicated event.
            OnPropertyChanged(nameof(ShowSetBLEName));
        }

        private void MobileWorkspace_HasNewsChanged(object sender, EventArgs e)
        {
            // The news entry is found by its localized title. When ShowNews is off there is no
            // entry and nothing happens.
            var item = MasterPageItems?.FirstOrDefault(pageItem => pageItem.Title.Equals(ApplicaStrings.News));
            if (item !=  null)
            {
                var feed = NewsViewModel.ParseCachedNewsFeed(RegistryService);
                var broadcastFeed = NewsViewModel.ParseCachedNewsFeedBroadcast(RegistryService);
                RegistryService.TryGetValue<ulong>("NewsFeedLastReadDate", out ulong lastReadDate);
                RegistryService.TryGetValue<ulong>("NewsFeedBroadcastLastReadDate", out ulong lastBroadcastReadDate);
                // The badge shows when the newest PubDate in the regular feed or in the broadcast
                // feed is later than its stored last-read date. Example: newest item 200 and last
                // read 150 gives a badge; a null or empty feed does not count.
                item.HasBadge = (feed != null && feed.Items != null && feed.Items.Any() && feed.Items.MaxBy(i => i.PubDate).PubDate > lastReadDate)
                    || (broadcastFeed != null && broadcastFeed.Items != null && broadcastFeed.Items.Any() && broadcastFeed.Items.MaxBy(i => i.PubDate).PubDate > lastBroadcastReadDate);
                // The collection's change is raised after HasBadge is set so that views bound to
                // MasterPageItems read the badge again.
                OnPropertyChanged(nameof(MasterPageItems));
            }
        }
        #endregion
    }
}
