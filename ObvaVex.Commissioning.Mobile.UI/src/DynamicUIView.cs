/*
 * Builds the toolbar for a page of device settings that shows its content in a web view, and keeps
 * the toolbar in step with live parameter state. OnAppearing adds the create-configuration item,
 * runs the alarm and write checks once, and subscribes to parameter and workspace change events.
 * OnDisappearing detaches the same handlers and takes all three items off the toolbar. Each check
 * works out visibility on a background task and applies it on the UI thread. A pair of flags per
 * check folds bursts of change events into at most one queued re-run. The web view is rebuilt
 * whenever the page turns between portrait and landscape.
 */
namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Commissioning.BusinessModels;
    using Commissioning.Mobile.Resources;
    using Commissioning.Mobile.Services;
    using Commissioning.Mobile.UI.ViewModels;
    using Commissioning.ViewModels;
    using Components.Entities;
    using Components.Services;
    using ObvaVex.Commissioning.Mobile.UI.Views.Popups;
    using Rg.Plugins.Popup.Services;
    using ObvaVex.Utils;
    using Xamarin.Forms;

    public class DynamicUIView : WebContentView
    {
        /// <summary>
        /// The three toolbar items are built once in the constructor and reused, so the Contains
        /// checks elsewhere can stop the same item being added twice.
        /// </summary>
        private ToolbarItem writeToolbarItem;

        private ToolbarItem createConfigurationToolbarItem;

        private ToolbarItem alarmToolbarItem;

        /// <summary>
        /// Holds the alarm parameters subscribed in OnAppearing, so OnDisappearing detaches the
        /// handler from that same list rather than querying again.
        /// </summary>
        private List<Parameter> alarmParamList;

        /// <summary>
        /// True while an alarm check is running; a call made during that time only sets
        /// _needToCheckAlarms, and the check runs once more when the current one ends.
        /// </summary>
        private bool _isUpdatingAlarmsIcon = false;

        private bool _needToCheckAlarms = false;

        private readonly object _alarmsLock = new object();

        /// <summary>
        /// Same guard and re-run pair as the alarm flags, used for the write check.
        /// </summary>
        private bool _isUpdatingWriteVisibility = false;

        private bool _needToCheckWriteVisibility = false;

        private DynamicUIViewModel ViewModel
        {
            get => BindingContext as DynamicUIViewModel;
        }

        /// <summary>
        /// Null until the first size allocation; after that it records the last orientation seen,
        /// so only a real change of orientation rebuilds the web view.
        /// </summary>
        private bool? IsPortrate
        {
            get;
            set;
        }

        public DynamicUIView()
            : base()
        {
            createConfigurationToolbarItem = new ToolbarItem() { Text = ApplicaStrings.CreateConfiguration, IconImageSource = Constants.TOOLBAR_SAVE_ICON, AutomationId = AutomationConstants.ID_CREATE_CONFIG };
            // Commands are bound by property name, so they resolve against whatever
            // DynamicUIViewModel is the BindingContext when the item is tapped.
            createConfigurationToolbarItem.SetBinding(ToolbarItem.CommandProperty, nameof(ViewModel.CreateConfiguration));
            writeToolbarItem = new ToolbarItem() { Text = ApplicaStrings.Write, IconImageSource = Constants.TOOLBAR_APPLY_CHANGES_ICON };
            writeToolbarItem.SetBinding(ToolbarItem.CommandProperty, nameof(ViewModel.ApplyChanges));
            alarmToolbarItem = new ToolbarItem() { Text = ApplicaStrings.Alarms, IconImageSource = Constants.TOOLBAR_ALARMS_ICON };
            alarmToolbarItem.SetBinding(ToolbarItem.CommandProperty, nameof(ViewModel.GoToAlarms));

            AllowZoom = false;
        }

        protected override void OnAppearing()
        {
            // With no view model the page cannot show anything, so it asks the home view model to
            // appear and returns before base.OnAppearing and before any event handlers are
            // attached.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                return;
            }

            base.OnAppearing();

            if ((Parent as NavigationPage) is NavigationPage parent)
            {
                // The logo is set only when this is the only DynamicUIView on the navigation
                // stack, so pages pushed on top of it keep the default toolbar.
                if (parent.Navigation.NavigationStack.Count(p => p is DynamicUIView) == 1 &&
                    !string.IsNullOrWhiteSpace(ApplicationConstants.PageLogo))
                {
                    SetToolbarIcon(ApplicationConstants.PageLogo);
                }
            }

            try
            {
                // A workspace colour that cannot be parsed throws, and the catch falls back to the
                // base colour.
                this.BackgroundColor = MobileWorkspace.Current?.UIBackgroundColor != null ? Color.FromHex(MobileWorkspace.Current.UIBackgroundColor) : Colors.BaseBackgroundColor;
            }
            catch
            {
                this.BackgroundColor = Colors.BaseBackgroundColor;
            }

            // The Contains check matters because OnAppearing runs again each time the page comes
            // back into view.
            if (ApplicationConstants.DynamicView_ShowSaveConfigurationButton && ApplicationConstants.ConfigurationsSupport && createConfigurationToolbarItem != null && !ToolbarItems.Contains(createConfigurationToolbarItem) &&
                MobileWorkspace.Current.IsConfigurationAvailable)
            {
                ToolbarItems.Add(createConfigurationToolbarItem);
            }

            // Alarm visibility
            AlarmsIconManagement();

            // Write visibility
            WriteVisibilityManagement();

            // Only parameters marked with the Alarm attribute get the alarm handler, while every
            // parameter gets the IsModified handler below.
            alarmParamList = MobileWorkspace.Current?.Workspace?.Parameters?.Where(p => p.HasAttribute(Targeting.ParameterAttributes.Alarm))?.ToList();
            alarmParamList?.ForEach(p => p.PropertyChanged += AlarmParam_PropertyChanged);

            MobileWorkspace.Current?.Workspace?.Parameters?.ForEach(p => p.PropertyChanged += Param_PropertyChanged);

            MobileWorkspace.Current.PropertyChanged += MobileWorkspace_PropertyChanged;
            NFCManager.IsPaused = false;
        }

        protected override void OnDisappearing()
        {
            // Each handler attached in OnAppearing is detached here, which keeps a hidden page
            // from reacting to workspace changes.
            MobileWorkspace.Current.PropertyChanged -= MobileWorkspace_PropertyChanged;
            alarmParamList?.ForEach(p => p.PropertyChanged -= AlarmParam_PropertyChanged);
            MobileWorkspace.Current?.Workspace?.Parameters?.ForEach(p => p.PropertyChanged -= Param_PropertyChanged);

            if (writeToolbarItem != null)
            {
                if (this.ToolbarItems.Contains(writeToolbarItem))
                {
                    this.ToolbarItems.Remove(writeToolbarItem);
                }

                // OnToolbarItemRemoved is called even when the item was not on the toolbar.
                this.OnToolbarItemRemoved(writeToolbarItem);
            }

            if (createConfigurationToolbarItem != null)
            {
                if (this.ToolbarItems.Contains(createConfigurationToolbarItem))
                {
                    this.ToolbarItems.Remove(createConfigurationToolbarItem);
                }

                this.OnToolbarItemRemoved(createConfigurationToolbarItem);
            }

            if (alarmToolbarItem != null)
            {
                if (this.ToolbarItems.Contains(alarmToolbarItem))
                {
                    this.ToolbarItems.Remove(alarmToolbarItem);
                }

                this.OnToolbarItemRemoved(alarmToolbarItem);
            }

            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Example: a first call at 400x800 stores true and returns; a later 800x400 call
            // differs, so the flag flips to false and the web view is recreated; a 400x700 call
            // changes nothing.
            if (!IsPortrate.HasValue)
            {
                IsPortrate = width < height;
                return;
            }
            else if (IsPortrate != (width < height))
            {
                IsPortrate = !IsPortrate;

                RemoveWebView();
                AddWebView();
            }
        }

        private void AlarmsIconManagement()
        {
            if (!ApplicationConstants.AlarmsSupport || alarmToolbarItem == null || ViewModel == null)
            {
                return;
            }

            lock (_alarmsLock)
            {
                if (_isUpdatingAlarmsIcon)
                {
                    _needToCheckAlarms = true;
                    return;
                }
            }

            // Nothing is shown or hidden until the first monitoring pass has finished;
            // MobileWorkspace_PropertyChanged runs this again once it has.
            if (MobileWorkspace.Current.FirstMonitoringCompleted)
            {
                lock (_alarmsLock)
                {
                    if (_isUpdatingAlarmsIcon)
                    {
                        _needToCheckAlarms = true;
                        return;
                    }
                    _isUpdatingAlarmsIcon = true;
                    _needToCheckAlarms = false;
                }

                TaskUtils.DoAction(() =>
                {
                    try
                    {
                        // The alarm icon shows only when at least one watched alarm parameter has
                        // a BOOL value of true; any null along the chain counts as no alarm.
                        var showAlarm = MobileWorkspace.Current?.Workspace?.Parameters?.Any(p => p.HasAttribute(Targeting.ParameterAttributes.Alarm) && p.Watch != null && p.ValueUnion?.BOOL == true) ?? false;

                        // The toolbar is changed only inside this UI-thread callback, and the
                        // parameter scan stays on the background task.
                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            if (showAlarm && ToolbarItems != null && !ToolbarItems.Contains(alarmToolbarItem))
                            {
                                ToolbarItems.Add(alarmToolbarItem);
                            }
                            if (!showAlarm && ToolbarItems != null)
                            {
                                if (ToolbarItems.Contains(alarmToolbarItem))
                                {
                                    ToolbarItems.Remove(alarmToolbarItem);
                                }
                                OnToolbarItemRemoved(alarmToolbarItem);
                            }
                        });
                    }
                    finally
                    {
                        // Cleared in finally so that an exception in the scan cannot leave the
                        // guard set and block every later check.
                        bool rerunAlarms;
                        lock (_alarmsLock)
                        {
                            _isUpdatingAlarmsIcon = false;
                            rerunAlarms = _needToCheckAlarms;
                        }
                        if (rerunAlarms)
                        {
                            AlarmsIconManagement();
                        }
                    }
                }, nameof(AlarmsIconManagement));
            }
        }

        private void WriteVisibilityManagement()
        {
            if (alarmToolbarItem == null || ViewModel == null)
            {
                return;
            }

            if (_isUpdatingWriteVisibility)
            {
                _needToCheckWriteVisibility = true;
                return;
            }

            if (MobileWorkspace.Current.FirstMonitoringCompleted)
            {
                _isUpdatingWriteVisibility = true;
                _needToCheckWriteVisibility = false;

                TaskUtils.DoAction(() =>
                {
                    try
                    {
                        // Both conditions are needed: some watched parameter must be modified, and
                        // there must be a device to write to; in a simulation the write item stays
                        // hidden.
                        var showWrite = (MobileWorkspace.Current?.Workspace?.Parameters?.Any(parameter => parameter.IsModified && parameter.Watch != null) == true) && MobileWorkspace.Current?.ConnectionType != ConnectionType.SIMULATION;

                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                        {
                            if (showWrite && ToolbarItems != null && !ToolbarItems.Contains(writeToolbarItem))
                            {
                                ToolbarItems.Add(writeToolbarItem);
                            }
                            if (!showWrite && ToolbarItems != null)
                            {
                                if (ToolbarItems.Contains(writeToolbarItem))
                                {
                                    ToolbarItems.Remove(writeToolbarItem);
                                }
                                OnToolbarItemRemoved(writeToolbarItem);
                            }
                        });
                    }
                    finally
                    {
                        _isUpdatingWriteVisibility = false;
                        if (_needToCheckWriteVisibility)
                        {
                            WriteVisibilityManagement();
                        }
                    }
                }, nameof(WriteVisibilityManagement));
            }
        }

        private void AlarmParam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes can change an alarm state, so other property notifications are
            // ignored.
            if (e.PropertyName == nameof(Parameter.Value))
            {
                AlarmsIconManagement();
            }
        }

        private void Param_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parameter.IsModified))
            {
                WriteVisibilityManagement();
            }
        }

        private void MobileWorkspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both checks do nothing until FirstMonitoringCompleted is true, so this is where the
            // first real update is triggered.
            if (e.PropertyName == nameof(MobileWorkspace.FirstMonitoringCompleted))
            {
                AlarmsIconManagement();
                WriteVisibilityManagement();
            }
        }
    }
}
