/*
 * Runs the sync setting tapped in the list. The tapped row's setting adapter is taken from its
 * binding context, and the adapter's own click callback is run. A flag makes taps that arrive
 * while a callback is running do nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Nito.AsyncEx;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/SyncPacketsView.xaml")]
    public partial class SyncPacketsView : InitContentPage
    {
        /// <summary>
        /// Set only while an adapter's click callback runs. A tap that finds it set is dropped, not
        /// queued.
        /// </summary>
        private bool isPerformingAction;

        public SyncPacketsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no binding context yet, the factory's home view model is told to appear, and
        /// base.OnAppearing is skipped for this call. A null factory result does nothing.
        /// </summary>
        protected override void OnAppearing()
        {
            // Continue with page creation
            if (BindingContext == null)
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
            else
                base.OnAppearing();
        }

        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            // A sender that is not a VisualElement gives null here, so adapter stays null and no
            // action starts.
            var senderObj = (sender as VisualElement)?.BindingContext;

            // Get the setting adapter from the list view
            var adapter = senderObj as ViewModels.SettingsViewModel.SettingAdapter;

            if (adapter != null)
                TaskUtils.DoAction(() =>
                {
                    if (!isPerformingAction)
                    {
                        // Lock the access to the event
                        isPerformingAction = true;

                        try
                        {
                            // Perform the action
                            adapter?.OnClick.Invoke(adapter);
                        }
                        finally
                        {
                            // Unlock the access to the event
                            isPerformingAction = false;
                        }
                    }
                });

        }
    }
}
