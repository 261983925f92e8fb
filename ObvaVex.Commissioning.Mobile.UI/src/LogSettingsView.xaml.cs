/*
 * Code-behind for the log settings page. Tapping a row flips the switch of that log entry. If the
 * page is shown without a binding context, the home view model is brought up in its place.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Shows the page for the log settings
    /// </summary>
    [XamlFilePath("Views/LogSettingsView.xaml")]
    public partial class LogSettingsView : InitContentPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LogSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the view is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            // With no binding context there are no settings to show, so the home view model
            // appears instead and the base appearing logic is skipped; nothing happens if the
            // factory returns null.
            if (BindingContext == null)
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
            else
                base.OnAppearing();
        }

        /// <summary>
        /// Set only while a toggle is in progress, so a tap that arrives during a toggle is
        /// ignored.
        /// </summary>
        bool isPerformingAction;
        /// <summary>
        /// Handles a user click over the item.
        /// </summary>
        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            var viewElement = sender as VisualElement;
            var viewModel = viewElement?.BindingContext;
            // The sender's binding context is the tapped row's item; rows bound to anything other
            // than a LogAdapter do nothing.
            if (viewModel is LogSettingsViewModel.LogAdapter adapter)
                TaskUtils.DoAction(() =>
                {
                    // Disabled entries never change; for an enabled entry a tap turns a switch
                    // that is on off and one that is off on.
                    if (!isPerformingAction && adapter.IsEnabled)
                    {
                        isPerformingAction = true;
                        try
                        {
                            adapter.IsSwitchToggled = !adapter.IsSwitchToggled;
                        }
                        finally
                        {
                            isPerformingAction = false;
                        }
                    }
                },nameof(ListView_ItemSelected));
        }
    }
}
