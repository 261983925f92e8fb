/*
 * Shows the alarm list page and keeps its secondary toolbar in step with the selected tab (active
 * or history) and with whether that tab has any alarms. On each appearance it subscribes to the
 * view model's TabChanged event. It creates the reset and clear-logs items only when the active
 * profile has a parameter with the matching attribute. It then runs the tab handler once with the
 * current tab, so the toolbar is right before any tab switch. The handler adds or removes items
 * and reports each change to the base page. Disappearing unsubscribes again.
 */
using System;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Targeting;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Page to display the alarms.
    /// </summary>
    public partial class AlarmListView : OptionMenuContentPage
    {
        #region Private Fields

        /// <summary>
        /// Created once per page instance with fixed text, and its command is bound in the
        /// constructor, so the tab handler only ever adds or removes this same instance.
        /// </summary>
        private ToolbarItem sendReportToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.SendReport };
        /// <summary>
        /// Stays null unless the active profile has a parameter with the AlarmReset attribute; the
        /// tab handler skips it while null, and it is shown only on the active tab.
        /// </summary>
        private ToolbarItem resetAlarmsToolbarItem;
        /// <summary>
        /// Shown only on the history tab (index 1) and removed on the active tab.
        /// </summary>
        private ToolbarItem refreshAlarmsToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Text = ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Refresh };
        /// <summary>
        /// Stays null unless the active profile has an AlarmLog parameter; shown only on the
        /// history tab, and only while the history is not empty.
        /// </summary>
        private ToolbarItem clearLogsToolbarItem;

        #endregion

        #region Properties

        /// <summary>
        /// Null when BindingContext is not an AlarmListViewModel; OnAppearing returns before using
        /// it if there is no binding context.
        /// </summary>
        private AlarmListViewModel ViewModel => BindingContext as AlarmListViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmListView"/> class.
        /// </summary>
        public AlarmListView()
        {
            InitializeComponent();
            // The binding is by property name against the page's BindingContext, so the command
            // attaches once the view model is set, not at construction.
            sendReportToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(AlarmListViewModel.SendReportCommand));
            refreshAlarmsToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(AlarmListViewModel.RefreshCommand));
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // Without a view model the page has nothing to show, so it makes the home view model
            // appear and skips base.OnAppearing and every toolbar setup.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                return;
            }

            // Paired with the unsubscribe in OnDisappearing, so each visible period has exactly
            // one subscription.
            ViewModel.TabChanged += ViewModel_TabChanged;
            if (resetAlarmsToolbarItem == null && MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.AlarmReset)) != null)
            {
                // Reset and clear-logs both bind to ClearResetCommand and
                // ClearResetToolbarItemText, so the view model decides the label and the action
                // for whichever tab is active.
                resetAlarmsToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary };
                resetAlarmsToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(AlarmListViewModel.ClearResetCommand));
                resetAlarmsToolbarItem.SetBinding(MenuItem.TextProperty, nameof(AlarmListViewModel.ClearResetToolbarItemText));
            }

            if (clearLogsToolbarItem == null && MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.AlarmLog)) != null)
            {
                clearLogsToolbarItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary };
                clearLogsToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(AlarmListViewModel.ClearResetCommand));
                clearLogsToolbarItem.SetBinding(MenuItem.TextProperty, nameof(AlarmListViewModel.ClearResetToolbarItemText));
            }

            // The Contains check stops a second copy being added when the page appears again.
            if (sendReportToolbarItem != null && !ToolbarItems.Contains(sendReportToolbarItem))
            {
                ToolbarItems.Add(sendReportToolbarItem);
            }

            OnToolbarItemAdded();
            base.OnAppearing();
            // Calls the handler directly with 1 for history or 0 for active. For example, with
            // history selected, a non-empty history and an AlarmLog parameter, the toolbar ends up
            // with send report, clear logs and refresh, and reset is removed.
            ViewModel_TabChanged(this, new AlarmListViewModel.TabChangedEventArgs(ViewModel.IsHistorySelected ? 1 : 0));
        }

        /// <inheritdoc />
        protected override void OnDisappearing()
        {
            // BindingContext may be null here, as in OnAppearing's early return.
            if (ViewModel != null)
            {
                ViewModel.TabChanged -= ViewModel_TabChanged;
            }
            base.OnDisappearing();
        }

        private void ViewModel_TabChanged(object sender, EventArgs e)
        {
            // Only TabChangedEventArgs carries the tab index; any other argument leaves the
            // toolbar unchanged.
            if (!(e is AlarmListViewModel.TabChangedEventArgs))
            {
                return;
            }

            // Index 1 is the history tab; every other index is handled as the active tab.
            if ((e as AlarmListViewModel.TabChangedEventArgs).TabIndex == 1)
            {
                if (sendReportToolbarItem != null)
                {
                    // NoAlarmHistoryTextVisibility true means the history is empty, so send report
                    // is offered only when there are history entries.
                    if (!ToolbarItems.Contains(sendReportToolbarItem) && !ViewModel.NoAlarmHistoryTextVisibility)
                    {
                        ToolbarItems.Add(sendReportToolbarItem);
                    }

                    if (ViewModel.NoAlarmHistoryTextVisibility)
                    {
                        if (ToolbarItems.Contains(sendReportToolbarItem))
                        {
                            ToolbarItems.Remove(sendReportToolbarItem);
                        }
                        // Called even when the item was not in the list, so the base page is told
                        // each time the item is not shown.
                        OnToolbarItemRemoved(sendReportToolbarItem);
                    }
                }

                if (clearLogsToolbarItem != null)
                {
                    if (!ToolbarItems.Contains(clearLogsToolbarItem) && !ViewModel.NoAlarmHistoryTextVisibility)
                    {
                        ToolbarItems.Add(clearLogsToolbarItem);
                    }

                    if (ViewModel.NoAlarmHistoryTextVisibility)
                    {
                        if (ToolbarItems.Contains(clearLogsToolbarItem))
                        {
                            ToolbarItems.Remove(clearLogsToolbarItem);
                        }
                        OnToolbarItemRemoved(clearLogsToolbarItem);
                    }
                }

                // Resetting belongs to the active tab, so the item is always taken away on
                // history.
                if (resetAlarmsToolbarItem != null)
                {
                    if (ToolbarItems.Contains(resetAlarmsToolbarItem))
                    {
                        ToolbarItems.Remove(resetAlarmsToolbarItem);
                    }
                    OnToolbarItemRemoved(resetAlarmsToolbarItem);
                }

                if (refreshAlarmsToolbarItem != null && !ToolbarItems.Contains(refreshAlarmsToolbarItem))
                {
                    ToolbarItems.Add(refreshAlarmsToolbarItem);
                }
            }
            else
            {
                if (sendReportToolbarItem != null)
                {
                    // The else-if means that when the item is already present and alarms exist,
                    // nothing changes.
                    if (!ToolbarItems.Contains(sendReportToolbarItem) && !ViewModel.NoAlarmActiveTextVisibility)
                    {
                        ToolbarItems.Add(sendReportToolbarItem);
                    }
                    else if (ViewModel.NoAlarmActiveTextVisibility)
                    {
                        if (ToolbarItems.Contains(sendReportToolbarItem))
                        {
                            ToolbarItems.Remove(sendReportToolbarItem);
                        }
                        OnToolbarItemRemoved(sendReportToolbarItem);
                    }
                }

                // Clearing logs belongs to the history tab, so the item is always removed on the
                // active tab.
                if (clearLogsToolbarItem != null)
                {
                    if (ToolbarItems.Contains(clearLogsToolbarItem))
                    {
                        ToolbarItems.Remove(clearLogsToolbarItem);
                    }
                    OnToolbarItemRemoved(clearLogsToolbarItem);
                }

                if (resetAlarmsToolbarItem != null && !ToolbarItems.Contains(resetAlarmsToolbarItem))
                {
                    ToolbarItems.Add(resetAlarmsToolbarItem);
                }

                if (refreshAlarmsToolbarItem != null)
                {
                    if (ToolbarItems.Contains(refreshAlarmsToolbarItem))
                    {
                        ToolbarItems.Remove(refreshAlarmsToolbarItem);
                    }
                    OnToolbarItemRemoved(refreshAlarmsToolbarItem);
                }
            }

            // Always called once at the end, whatever was added or removed above.
            OnToolbarItemAdded();
        }

        /// <summary>
        /// Takes the alarm from the tapped element's BindingContext rather than the event
        /// arguments; elements whose context is not an AlarmInfoModel leave the selection
        /// unchanged.
        /// </summary>
        private void AlarmsListView_ItemSelected(object sender, EventArgs e)
        {
            var senderObj = (sender as BindableObject);
            if (senderObj != null)
            {
                var objContext = (senderObj.BindingContext as AlarmInfoModel);
                if (objContext != null)
                {
                    ViewModel.SelectedAlarm = objContext;
                }
            }
        }
        #endregion
    }
}
