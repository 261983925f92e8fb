/*
 * Code-behind for a Xamarin.Forms page that lists parameters and keeps its toolbar, progress bar
 * and filters in step with a VariableListViewModel and the current MobileWorkspace. Toolbar items
 * are built once in the constructor and are then added or removed by UpdateToolbarItems, which the
 * view model can also trigger through its Action. The Alarms and Write items are decided on a
 * background task and applied on the UI thread, and each method coalesces calls that arrive while
 * an update is running. Parameter and workspace change events are subscribed in OnAppearing and
 * removed in OnDisappearing. Search text and category taps are debounced by 500 ms before the list
 * is refreshed.
 */
using System;
using DateTime = System.DateTime;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static ObvaVex.Commissioning.Mobile.ApplicationConstants;
using static ObvaVex.Commissioning.Mobile.AutomationConstants;
using static ObvaVex.Commissioning.Mobile.Constants;
using static ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class VariableListView : OptionMenuContentPage
    {
        /// <summary>
        /// Each of these holds the time of the latest search edit or category tap, and a delayed
        /// task compares against it to tell whether a newer event has arrived since it started.
        /// </summary>
        private DateTime lastSearchTextRefreshTime;
        private DateTime lastCategoryRefreshTime;

        private const int DELAY_REFRESH_MILLISECONDS = 500;

        /// <summary>
        /// The same 500 ms as DELAY_REFRESH_MILLISECONDS, as a TimeSpan so it can be compared with
        /// the difference of two DateTime values.
        /// </summary>
        private readonly TimeSpan DELAY_REFRESH = new TimeSpan(0, 0, 0, 0, DELAY_REFRESH_MILLISECONDS);

        ToolbarItem writeToolbarItem;
        ToolbarItem readToolbarItem;
        ToolbarItem createConfigToolbarItem;
        ToolbarItem cloneMachineToolbarItem;
        ToolbarItem alarmToolbarItem;
        ToolbarItem exportParamsToolbarItem;

        /// <summary>
        /// The alarm parameters whose PropertyChanged was subscribed in OnAppearing, kept so
        /// OnDisappearing removes the handler from the same objects.
        /// </summary>
        List<Parameter> alarmParamList;

        /// <summary>
        /// Null whenever the binding context is missing or is not a VariableListViewModel.
        /// </summary>
        private VariableListViewModel ViewModel => BindingContext as VariableListViewModel;
        /// <summary>
        /// The view model whose PropertyChanged this page is subscribed to, so the handler can be
        /// detached when the binding context is replaced.
        /// </summary>
        private VariableListViewModel subscribedViewModel;

        public Animation ProgressAnimation { get; }

        private IDispatcherService dispatcherService;
        /// <summary>
        /// Resolved from the IoC container on first use and cached afterwards.
        /// </summary>
        protected IDispatcherService DispatcherService => dispatcherService ?? (dispatcherService = IoC.Instance.Resolve<IDispatcherService>());

        public VariableListView()
        {
            InitializeComponent();

            ProgressContainer.WidthRequest = containerGrid.WidthRequest;

            // Maps the animation value t, from 0 to 1, to a bar width that is that fraction of the
            // container width.
            ProgressAnimation = new Animation(
                t =>
                {
                    Progress.WidthRequest = ProgressContainer.Width * t;
                });

            // Export is created before the ParametersSupport check, so it exists even when the
            // other items stay null, and UpdateToolbarItems null-checks every item for that
            // reason.
            exportParamsToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Text = Export
            };
            exportParamsToolbarItem.SetBinding(ToolbarItem.CommandProperty, "ExportParameters");

            // Without parameter support the constructor stops here, leaving the NFC,
            // configuration, clone and alarm items null.
            if (!ParametersSupport)
            {
                return;
            }

            writeToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Text = Write
            };
            writeToolbarItem.SetBinding(ToolbarItem.CommandProperty, "NFCWrite");

            readToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Text = Read
            };
            readToolbarItem.SetBinding(ToolbarItem.CommandProperty, "NFCRead");

            createConfigToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Text = CreateConfiguration,
                AutomationId = ID_CREATE_CONFIG,
            };
            createConfigToolbarItem.SetBinding(ToolbarItem.CommandProperty, "CreateConfiguration");

            cloneMachineToolbarItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Text = CloneMachine
            };
            cloneMachineToolbarItem.SetBinding(ToolbarItem.CommandProperty, "CloneMachineCommand");

            // Unlike the other items this one has no Secondary order, so it shows with its icon on
            // the primary toolbar.
            alarmToolbarItem = new ToolbarItem
            {
                Text = Alarms,
                IconImageSource = TOOLBAR_ALARMS_ICON
            };
            alarmToolbarItem.SetBinding(ToolbarItem.CommandProperty, "GoToAlarms");
        }

        /// <summary>
        /// Sets the bar width to the container width times the view model's Progress, on the UI
        /// thread; for example a 300-wide container at progress 0.4 gives 120, and a missing view
        /// model gives 0.
        /// </summary>
        private void UpdateProgress()
        {
            ViewModel?.DispatcherService?.ExecuteOnUiThreadAsync(
                () => Progress.WidthRequest = ProgressContainer.Width * (ViewModel?.Progress ?? 0));
        }

        protected override void OnAppearing()
        {
            // With no binding context the page asks the home view model to appear and returns
            // before base.OnAppearing and before any event subscription.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            // Lets the view model request a toolbar refresh, for example when it changes IsEdit or
            // IsStarredMode.
            ViewModel.Action = UpdateToolbarItems;

            base.OnAppearing();

            UpdateToolbarItems();

            // The alarm subset is captured here so the same objects can be unsubscribed later even
            // if the workspace parameter list changes meanwhile.
            alarmParamList = MobileWorkspace.Current?.Workspace?.Parameters?.Where(
                p => p.HasAttribute(ParameterAttributes.ATTRIB_ALARM))?.ToList();

            alarmParamList?.ForEach(p => p.PropertyChanged += AlarmParam_PropertyChanged);

            MobileWorkspace.Current?.Workspace?.Parameters?.ForEach(
                p => p.PropertyChanged += Param_PropertyChanged);

            // Each handler added here has a matching removal in OnDisappearing; without it, every
            // further appearance would add another handler and each event would trigger repeated
            // updates.
            MobileWorkspace.Current.PropertyChanged += MobileWorkspace_PropertyChanged;

            NFCManager.IsPaused = false;

            // The parameter list is refreshed only on the first appearance with a view model;
            // later appearances reuse the current list.
            if (!_initialized)
            {
                _initialized = true;

                ViewModel.RefreshParameterList();
            }
        }

        protected override void OnDisappearing()
        {
            if (MobileWorkspace.Current != null)
            {
                MobileWorkspace.Current.PropertyChanged -= MobileWorkspace_PropertyChanged;

                MobileWorkspace.Current.Workspace?.Parameters?.ForEach(
                    p => p.PropertyChanged -= Param_PropertyChanged);
            }

            // Uses the list stored on appearing rather than filtering the workspace again.
            alarmParamList?.ForEach(p => p.PropertyChanged -= AlarmParam_PropertyChanged);

            base.OnDisappearing();
        }

        /// <summary>
        /// Detaches from the previous view model before base raises the change, so only the current
        /// view model can drive the progress bar.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            if (subscribedViewModel != null)
            {
                subscribedViewModel.PropertyChanged -= VariableListView_PropertyChanged;
            }

            base.OnBindingContextChanged();

            subscribedViewModel = BindingContext as VariableListViewModel;

            if (BindingContext != null)
            {
                subscribedViewModel.PropertyChanged += VariableListView_PropertyChanged;
            }
        }

        private void UpdateStarredMode()
        {
            StarredIcon.Source = ViewModel.IsStarredMode ? "ic_star.png" :
                "ic_star_outline.png";
        }

        /// <summary>
        /// Edit and starred modes hide the configuration, clone, read and export items; otherwise
        /// each is added when absent and its workspace condition holds, with Read offered only
        /// while no live connection exists. Alarms and Write are then decided separately.
        /// </summary>
        private void UpdateToolbarItems()
        {
            UpdateStarredMode();
            if (ViewModel.IsEdit || ViewModel.IsStarredMode)
            {
                if (createConfigToolbarItem != null && ToolbarItems.Contains(createConfigToolbarItem))
                {
                    ToolbarItems.Remove(createConfigToolbarItem);
                }

                if (cloneMachineToolbarItem != null && ToolbarItems.Contains(cloneMachineToolbarItem))
                {
                    ToolbarItems.Remove(cloneMachineToolbarItem);
                }

                if (readToolbarItem != null && ToolbarItems.Contains(readToolbarItem))
                {
                    ToolbarItems.Remove(readToolbarItem);
                }

                if (exportParamsToolbarItem != null && ToolbarItems.Contains(exportParamsToolbarItem))
                {
                    ToolbarItems.Remove(exportParamsToolbarItem);
                }
            }
            else
            {
                // Items already present are left in place here; this branch only adds.
                if (createConfigToolbarItem != null && !ToolbarItems.Contains(createConfigToolbarItem)
                    && MobileWorkspace.Current.IsConfigurationAvailable)
                {
                    ToolbarItems.Add(createConfigToolbarItem);
                }

                if (cloneMachineToolbarItem != null && !ToolbarItems.Contains(cloneMachineToolbarItem)
                    && MobileWorkspace.Current.IsCloneAvailable)
                {
                    ToolbarItems.Add(cloneMachineToolbarItem);
                }

                if (readToolbarItem != null && !ToolbarItems.Contains(readToolbarItem)
                    && !MobileWorkspace.Current.IsConnectionAlive)
                {
                    ToolbarItems.Add(readToolbarItem);
                }

                if (exportParamsToolbarItem != null && !ToolbarItems.Contains(exportParamsToolbarItem))
                {
                    ToolbarItems.Add(exportParamsToolbarItem);
                }
            }

            // Called even when nothing was added in this pass.
            OnToolbarItemAdded();

            AlarmsIconManagement();
            WriteVisibilityManagement();
        }

        /// <summary>
        /// Ensures RefreshParameterList runs only on the first OnAppearing that has a binding
        /// context.
        /// </summary>
        private bool _initialized;
        private bool _isUpdatingAlarmsIcon;
        private bool _needToCheckAlarms;
        /// <summary>
        /// Guards the two alarm flags, which are read and written from both the UI thread and the
        /// background task.
        /// </summary>
        private readonly object _alarmsLock = new object();

        /// <summary>
        /// If an update is already running, the request is only recorded in _needToCheckAlarms, and
        /// the running task repeats the check when it ends, so bursts of value changes give at most
        /// one extra pass. Nothing happens until the workspace's first monitoring has completed.
        /// </summary>
        private void AlarmsIconManagement()
        {
            if (!AlarmsSupport || alarmToolbarItem == null || ViewModel == null)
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

            // The flag is checked again under the lock because another caller may have started an
            // update between the first check and this one.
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
                        // The icon shows when any alarm parameter with a non-null Watch has a BOOL
                        // value of true; a missing workspace or parameter list counts as no alarm.
                        var showAlarm = MobileWorkspace.Current?.Workspace?.Parameters?.Where(
                            p => p.HasAttribute(ParameterAttributes.ATTRIB_ALARM))?.Any(p => p.Watch != null && p.ValueUnion?.BOOL == true) ?? false;
                        // Edit and starred modes always hide the alarm icon, whatever the alarm
                        // values are.
                        showAlarm = showAlarm && !ViewModel.IsEdit && !ViewModel.IsStarredMode;

                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(
                            () =>
                            {
                                if (showAlarm && ToolbarItems != null && !ToolbarItems.Contains(alarmToolbarItem))
                                {
                                    ToolbarItems.Add(alarmToolbarItem);
                                    OnToolbarItemAdded();
                                }

                                // OnToolbarItemRemoved is called whenever the alarm should be
                                // hidden, whether or not the item was in the toolbar.
                                if (!showAlarm && ToolbarItems != null)
                                {
                                    if (ToolbarItems.Contains(alarmToolbarItem))
                                        ToolbarItems.Remove(alarmToolbarItem);
                                    OnToolbarItemRemoved(alarmToolbarItem);
                                }
                            });
                    }
                    finally
                    {
                        // The flag is cleared before the recheck so the recursive call is not
                        // turned back by its own in-progress state.
                        bool recheckAlarms;
                        lock (_alarmsLock)
                        {
                            _isUpdatingAlarmsIcon = false;
                            recheckAlarms = _needToCheckAlarms;
                        }

                        if (recheckAlarms)
                        {
                            AlarmsIconManagement();
                        }
                    }
                }, nameof(AlarmsIconManagement));
            }
        }

        /// <summary>
        /// Flags for WriteVisibilityManagement, which follow the same coalescing pattern as the
        /// alarm flags but without a lock.
        /// </summary>
        private bool _isUpdatingWriteVisibility;
        private bool _needToCheckWriteVisibility;
        private bool isPerformingCategoryAction;

        private void WriteVisibilityManagement()
        {
            // Returns early when alarmToolbarItem is null, in starred mode, or when a connection
            // type is set and the page is not in edit mode; so Write is managed only offline or
            // while editing.
            if (alarmToolbarItem == null || ViewModel == null
                || ViewModel.IsStarredMode
                || (MobileWorkspace.Current.ConnectionType != ConnectionType.NONE) && !ViewModel.IsEdit)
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
                        // Write shows when any parameter is modified and has a non-null Watch, or
                        // when the view model holds a current configuration.
                        var showWrite = MobileWorkspace.Current?.Workspace?.Parameters?.Any(
                            parameter => parameter?.IsModified == true && parameter?.Watch != null) == true || ViewModel?.CurrentConfiguration != null;

                        IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(
                            () =>
                            {
                                if (showWrite && ToolbarItems != null && !ToolbarItems.Contains(writeToolbarItem))
                                {
                                    ToolbarItems.Add(writeToolbarItem);
                                    OnToolbarItemAdded();
                                }

                                if (!showWrite && ToolbarItems != null)
                                {
                                    if (ToolbarItems.Contains(writeToolbarItem))
                                        ToolbarItems.Remove(writeToolbarItem);
                                    OnToolbarItemRemoved(writeToolbarItem);
                                }
                            });
                    }
                    finally
                    {
                        // A request recorded while this task ran causes one more pass, which then
                        // sees the latest IsModified states.
                        _isUpdatingWriteVisibility = false;

                        if (_needToCheckWriteVisibility)
                        {
                            WriteVisibilityManagement();
                        }
                    }
                }, nameof(WriteVisibilityManagement));
            }
        }

        /// <summary>
        /// Toggles the tapped category's Enabled at once, then after the debounce delay keeps the
        /// special All tag consistent with the others and refreshes the list.
        /// </summary>
        private void TapGestureRecognizer_Category(object sender, EventArgs e)
        {
            object tag = (sender as VisualElement)?.BindingContext;

            // Only taps whose binding context is a ParameterTag are handled.
            if (tag is ParameterTag caracteristicTag && !isPerformingCategoryAction)
            {
                isPerformingCategoryAction = true;

                caracteristicTag.Enabled = !caracteristicTag.Enabled;

                // Runs on a background task so the tap returns at once; only the last tap within
                // any 500 ms window reaches the refresh.
                Task.Run(async () =>
                {
                    lastCategoryRefreshTime = DateTime.UtcNow;

                    await Task.Delay(DELAY_REFRESH_MILLISECONDS);

                    // Example: taps at 0 ms and 200 ms; the first task wakes at 500 ms, sees only
                    // 300 ms since the latest tap and stops, and the second wakes at 700 ms and
                    // refreshes.
                    if (DateTime.UtcNow - lastCategoryRefreshTime >= DELAY_REFRESH)
                    {
                        if (ViewModel != null)
                        {
                            // The All tag is recognised by its localized name together with
                            // HasIcon; enabling it resets the other tags and makes it
                            // non-interactive.
                            if (caracteristicTag.Name.Invoke().Equals(ObvaVex.Commissioning.Resources.CommissioningStrings.All)
                                && caracteristicTag.HasIcon)
                            {
                                if (caracteristicTag.Enabled)
                                {
                                    caracteristicTag.IsEnabled = false;

                                    ViewModel.ResetTags();
                                }
                            }
                            else
                            {
                                // For any other tag, All's Enabled is recomputed from every
                                // available tag at that moment, All itself included, and its
                                // IsEnabled is always the opposite.
                                var tagsAll = MobileWorkspace.Current.AvailableTags.FirstOrDefault(
                                    t => t.Name.Invoke().Equals(ObvaVex.Commissioning.Resources.CommissioningStrings.All) && t.HasIcon);

                                if (tagsAll != null)
                                {
                                    tagsAll.Enabled = !MobileWorkspace.Current.AvailableTags.Any(t => t.Enabled);
                                    tagsAll.IsEnabled = !tagsAll.Enabled;
                                }
                            }

                            ViewModel?.RefreshParameterList();
                        }
                    }
                });

                isPerformingCategoryAction = false;
            }
        }

        /// <summary>
        /// Opens or closes the tag window and swaps the filter icon to match.
        /// </summary>
        private void TapGestureRecognizer_Filter(object sender, EventArgs e)
        {
            // Ignored while AvailableTags holds a different number of tags than
            // PreloadedAvailableTags.
            if (ViewModel == null || ViewModel.AvailableTags.Count != ViewModel.PreloadedAvailableTags.Count)
                return;

            ViewModel.ResizeTagsWindow = !ViewModel.ResizeTagsWindow;
            FilterIcon.Source = ViewModel.ResizeTagsWindow ? "ic_filter_filled.png" : "ic_filter.png";
        }

        /// <summary>
        /// Saves when leaving starred mode and starts starred mode otherwise.
        /// </summary>
        private void TapGestureRecognizer_StarredMode(object sender, EventArgs e)
        {
            if (ViewModel.IsStarredMode)
            {
                ViewModel.ExecuteSave();
            }
            else
            {
                ViewModel.ExecuteStarredPageCommand();
            }
        }

        /// <summary>
        /// Debounced like category taps: each edit stamps the time, and only a task that finds 500
        /// ms without a newer edit stores the text in the workspace and refreshes the list.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Task t = Task.Run(async () =>
            {
                lastSearchTextRefreshTime = DateTime.UtcNow;

                await Task.Delay(DELAY_REFRESH_MILLISECONDS);

                if (DateTime.UtcNow - lastSearchTextRefreshTime >= DELAY_REFRESH)
                {

                    if (ViewModel != null)
                    {
                        MobileWorkspace.Current.SearchText = e.NewTextValue;
                        ViewModel?.RefreshParameterList();
                    }
                }
            });
        }

        /// <summary>
        /// In starred mode a tap toggles the parameter's star; otherwise it selects the parameter
        /// in the view model.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is BindableObject bindableObject
                && bindableObject.BindingContext is Parameter parameter)
            {
                if (ViewModel.IsStarredMode)
                    parameter.IsStarred = !parameter.IsStarred;
                else
                    ViewModel.SelectedParameter = parameter;
            }
        }

        /// <summary>
        /// Writes a BOOL parameter when its switch changes, then shows the NFC write notice on a
        /// background task.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!(sender is Switch switchCtrl))
                return;

            bool? value = e?.Value;

            // Skipped when the parameter already holds the toggled value, so a switch updated from
            // the value itself does not write it back.
            if (switchCtrl.BindingContext is Parameter p
                && p.DataKind.MatchWith(DataKind.BOOL)
                && p.ValueUnion?.BOOL != value)
            {
                // A true value becomes "TRUE" and false becomes "FALSE".
                MobileWorkspace.Current?.SetParameterValue(p, value.ToString()?.ToUpper());

                Task t = Task.Run(async () =>
                {
                    await ViewModel?.ShowNotifyNFCWrite();
                });
            }
        }

        /// <summary>
        /// Only changes to Value can turn an alarm on or off, so other properties are ignored.
        /// </summary>
        private void AlarmParam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parameter.Value))
            {
                AlarmsIconManagement();
            }
        }

        /// <summary>
        /// Only IsModified affects whether Write is offered.
        /// </summary>
        private void Param_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Parameter.IsModified))
            {
                WriteVisibilityManagement();
            }
        }

        /// <summary>
        /// Both alarm and Write checks wait for the first monitoring to complete, so its completion
        /// triggers each of them.
        /// </summary>
        private void MobileWorkspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MobileWorkspace.FirstMonitoringCompleted))
            {
                AlarmsIconManagement();
                WriteVisibilityManagement();
            }
        }

        /// <summary>
        /// Only Progress changes are forwarded, and they move the progress bar.
        /// </summary>
        private void VariableListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VariableListViewModel.Progress))
            {
                UpdateProgress();
            }
        }
    }
}
