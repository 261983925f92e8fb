/*
 * Rows are read by reflection through their Item and IsEnabled properties, so the code needs no
 * row type at compile time. With MultiSelect off, a tap on an enabled row makes that item the
 * whole Result and closes the dialog. With it on, each tap toggles the item in a list kept in tap
 * order and shows the change on the row's first CheckBox, and OK returns that list. Cancel leaves
 * Result null, and every close pops the page before setting ManualResetEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views.Popups
{
    /// <summary>
    /// Picks one item (a tap closes the dialog) or several (taps tick items, OK closes) of a
    /// <c>SelectInputDialogViewModel&lt;T&gt;</c>, whose rows are <c>CustomItem&lt;T&gt;</c>.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectInputDialogView : PopupPage
    {
        private readonly List<object> selected = new List<object>();

        public SelectInputDialogView()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            // Width follows the main page but never exceeds the dialog limit: a 360-wide page with
            // a larger limit gives 360.
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        /// <summary>Set when the dialog closes.</summary>
        public ManualResetEvent ManualResetEvent { get; set; }

        /// <summary>Whether several items can be picked.</summary>
        public bool MultiSelect { get; set; }

        /// <summary>The picked items; null when the dialog was cancelled.</summary>
        public object[] Result { get; private set; }

        private static object ItemOf(object row) => row?.GetType().GetProperty("Item")?.GetValue(row);

        /// <summary>
        /// A row without a bool IsEnabled property counts as enabled, because the failed cast
        /// yields null and the fallback is true.
        /// </summary>
        private static bool IsEnabled(object row) => row?.GetType().GetProperty("IsEnabled")?.GetValue(row) as bool? ?? true;

        private async void Item_Tapped(object sender, EventArgs e)
        {
            object row = (sender as BindableObject)?.BindingContext;
            if (row == null || !IsEnabled(row))
                return;

            object item = ItemOf(row);
            if (!MultiSelect)
            {
                Result = new[] { item };
                await Close();
                return;
            }

            // State before the tap, so the check box is set to its inverse and matches the list
            // after the toggle.
            bool isSelected = selected.Contains(item);
            if (isSelected)
                selected.Remove(item);
            else
                selected.Add(item);

            if ((sender as Layout<View>)?.Children.FirstOrDefault() is CheckBox checkBox)
                checkBox.IsChecked = !isSelected;
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // A copy of the list: nothing ticked gives an empty array, which differs from the null
            // of Cancel.
            Result = selected.ToArray();
            await Close();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            Result = null;
            await Close();
        }

        private async System.Threading.Tasks.Task Close()
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            ManualResetEvent?.Set();
        }
    }
}
