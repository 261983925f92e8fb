/*
 * Diagnostics page that builds its XAML layout when constructed and, each time it appears, checks
 * for a binding context; without one it calls HomeViewModelFactory on MasterPageViewModel and, if
 * that returns a view model, calls Appear on it.
 */
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Developer Info View class.
    /// </summary>
    public partial class DeveloperInfoView : InitContentPage
    {

        #region Construtors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperInfoView"/> class.
        /// </summary>
        public DeveloperInfoView()
        {
            // Loads the elements declared in the page's XAML, so it must run before the page is
            // shown.
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Invoked whenever the <see cref="T:Xamarin.Forms.Page" /> is displayed.
        /// </summary>
        protected override void OnAppearing()
        {
            //Asserts the binding context is ready,
            //otherwise goes back to the Home page.
            if (BindingContext == null)
            {
                //Opens the home view
                MasterPageViewModel.
                    HomeViewModelFactory.Invoke()?.Appear();

                // Returning skips base.OnAppearing, so the InitContentPage appearing logic never
                // runs without a binding context; if the factory returns null, nothing happens.
                return;
            }

            //Invokes the base method
            base.OnAppearing();
        }

        #endregion
    }
}
