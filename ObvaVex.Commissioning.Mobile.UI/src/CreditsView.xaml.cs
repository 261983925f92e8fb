/*
 * Shows the credits list and runs a credit's own OnClick action when its row is selected.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.Resources;
using Xamarin.Forms;
using System;
using ObvaVex.Commissioning.Mobile.Services;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Represents the credits view.
    /// </summary>
    public partial class CreditsView : InitContentPage
	{
		#region [ Constructors ]

		/// <summary>
		/// Initializes a new instance of the <see cref="CreditsView"/> class.
		/// </summary>
		public CreditsView()
		{
			InitializeComponent();
        }

        #endregion

        #region [ View Overrides ]
        protected override void OnAppearing()
        {
            // With no view model, the page asks the home view model factory for a view model,
            // calls Appear on it and returns without running base.OnAppearing.
            if (this.BindingContext == null)
            {
                var func = MasterPageViewModel.HomeViewModelFactory;
                func.Invoke()?.Appear();
                return;
            }

            base.OnAppearing();
        }
        #endregion

        #region [ Event Handlers ]

        async void ListView_ItemSelected(object sender, EventArgs e)
        {
            // Rows whose sender or binding context is not a CreditAdapter are ignored; otherwise
            // the page awaits that credit's click action.
            CreditsViewModel.CreditAdapter element = (sender as VisualElement)?.BindingContext as CreditsViewModel.CreditAdapter;
            if (element != null)
            {
                await element?.OnClick();
            }
        }
        #endregion
    }
}
