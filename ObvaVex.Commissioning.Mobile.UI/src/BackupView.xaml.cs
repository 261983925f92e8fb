/*
 * Runs the selected backup entry's click action, using a flag to skip selections while an earlier
 * action is still running. If no binding context is set when the page appears, it calls Appear on
 * the home view model from the master page factory instead.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using System;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// The backup view.
    /// </summary>
    public partial class BackupView : InitContentPage
    {
        #region Private fields

        /// <summary>
        /// Set only while an entry's OnClick runs, inside the action passed to DoAction.
        /// </summary>
        private bool isPerformingAction;

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Create the backup view.
        /// </summary>
        public BackupView()
        {
            InitializeComponent();
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // With no binding context, base OnAppearing is never called.
            if (BindingContext is null)
            {
                var vm = MasterPageViewModel.HomeViewModelFactory.Invoke();
                // The factory may return null, and then nothing is refreshed.
                vm?.Appear();
            }
            else
                base.OnAppearing();
        }

        #endregion

        #region Event handling

        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            var bc = (sender as VisualElement)?.BindingContext;
            // The selection is ignored if the sender is not a visual element or its context is not
            // a SettingAdapter.
            if (bc is SettingsViewModel.SettingAdapter a)
            {
                ObvaVex.Utils.TaskUtils.DoAction(()=>
                {
                    if (!isPerformingAction)
                    {
                        isPerformingAction = true;
                        try
                        {
                            a?.OnClick(a);
                        }
                        finally
                        {
                            isPerformingAction = false;
                        }
                    }
                }, nameof(ListView_ItemSelected));
            }
        }

        #endregion
    }
}
