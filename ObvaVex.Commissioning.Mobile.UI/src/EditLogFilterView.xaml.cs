/*
 * Lets the user edit a log view's filter. On appearing, the page adds a secondary-menu reset item
 * bound to the view model's reset command, plus a hint item when settings flag new features for
 * this page. On disappearing, it removes the reset item. Each keystroke stamps the time and waits
 * the delay, then passes the text to the view model only if no later keystroke has restamped it.
 */
namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    using ObvaVex.Commissioning.Mobile.Resources;
    using ObvaVex.Commissioning.Mobile.Services;
    using ObvaVex.Commissioning.Mobile.UI.ViewModels;
    using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
    using ObvaVex.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    public partial class EditLogFilterView : OptionMenuContentPage
    {
        /// <summary>
        /// Built from the constant declared below; a const is fixed at compile time, so its later
        /// position is fine.
        /// </summary>
        private static readonly TimeSpan DELAY_REFRESH = new TimeSpan(0, 0, 0, 0, DELAY_REFRESH_MILLISECONDS);

        /// <summary>
        /// Every keystroke's action writes this, so an action whose stamp was overwritten during
        /// its wait measures less than the delay and skips.
        /// </summary>
        private DateTime lastSeachTextRefreshTime;

        private const int DELAY_REFRESH_MILLISECONDS = 500;

        private ToolbarItem resetFilterToolbarItem;
        public EditLogFilterView()
        {
            InitializeComponent();
            this.resetFilterToolbarItem = new ToolbarItem()
            {
                Text = ApplicaStrings.LogFeatureResetFilter,
                Order = ToolbarItemOrder.Secondary
            };
            this.resetFilterToolbarItem.SetBinding(ToolbarItem.CommandProperty, nameof(EditLogFilterViewModel.CmdResetFilter));
            var newFunctionality = new MobileSettingsService().GetDictionary();
            // Keeps settings entries whose key contains the runtime type name and whose value
            // parses as false; a value of "true" or "abc" is dropped.
            this.newFunctionalityFlags = newFunctionality.Where(keyval => keyval.Key.Contains(this.GetType().Name) && bool.TryParse(keyval.Value, out var val) && val == false).ToList();
        }

        private EditLogFilterViewModel ViewModel => this.BindingContext as EditLogFilterViewModel;

        /// <inheritdoc/>
        protected override void OnAppearing()
        {
            // With no binding context, the home view model appears instead and base handling is
            // skipped.
            if (this.BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }
            base.OnAppearing();
            // The Contains checks stop repeated appearances from adding the same item twice.
            if (this.resetFilterToolbarItem != null && !this.ToolbarItems.Contains(this.resetFilterToolbarItem))
            {
                this.ToolbarItems.Add(this.resetFilterToolbarItem);
            }
            if (this.newFunctionalityToolbarItem != null && !this.ToolbarItems.Contains(this.newFunctionalityToolbarItem))
            {
                if (this.newFunctionalityFlags?.Count > 0)
                {
                    this.ToolbarItems.Add(this.newFunctionalityToolbarItem);
                }
            }
            this.OnToolbarItemAdded();
            ViewModel?.OnAppear();
        }

        /// <inheritdoc/>
        protected override void OnDisappearing()
        {
            this.ViewModel?.OnDisappear();
            if (this.resetFilterToolbarItem != null)
            {
                if (this.ToolbarItems?.Contains(this.resetFilterToolbarItem) ?? false)
                {
                    this.ToolbarItems?.Remove(this.resetFilterToolbarItem);
                }
                // This is called even when the item was not in the list.
                this.OnToolbarItemRemoved(this.resetFilterToolbarItem);
            }
            base.OnDisappearing();
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            TaskUtils.DoAction(() =>
            {
                this.lastSeachTextRefreshTime = DateTime.UtcNow;
                TaskUtils.Delay(DELAY_REFRESH_MILLISECONDS);
                // Example: with keystrokes at 0 and 300 ms, the first action checks at 500 ms,
                // sees 200 ms since the stamp, and skips.
                if (DateTime.UtcNow - this.lastSeachTextRefreshTime >= DELAY_REFRESH && this.ViewModel != null)
                {
                    this.ViewModel.SearchText = e.NewTextValue;
                    this.ViewModel.Update();
                }

            }, nameof(Entry_TextChanged));
        }
    }
}
