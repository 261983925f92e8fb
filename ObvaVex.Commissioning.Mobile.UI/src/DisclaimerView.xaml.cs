/*
 * Displays the disclaimer page, where tapping a label flips the checkbox placed first in that
 * label's parent grid. When it appears with no BindingContext, it skips the base InitContentPage
 * appearing logic. Instead it calls Appear on the home view model built by
 * MasterPageViewModel.HomeViewModelFactory, if the factory returns one. With a bound context, the
 * base handling runs as usual.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// A Xamarin.Forms code-behind class to display the DisclaimerView xaml Content.
    /// </summary>
    [XamlFilePath("Views/DisclaimerView.xaml")]
    public partial class DisclaimerView : InitContentPage
    {
        #region Contructor
        /// <summary>
        /// Initialize the Page.
        /// </summary>
        public DisclaimerView()
        {
            // Only loads the XAML. Whether the page sends the user home is decided each time it
            // appears, not here.
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // Invoke the home view model appear (BindingContext can be null anytime because maybe the anytype is switched anytime,
            // and we don't wanna manage and require navigation logic for this circumstance).
            if (BindingContext == null) { MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear(); }
            else { base.OnAppearing(); }
        }

        #endregion

        #region Events
        /// <summary>
        /// Invoked when the inner label tap is recognized.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (((sender as Label)?.Parent as Grid)?.Children[0] as CheckBox).IsChecked = !(((sender as Label)?.Parent as Grid)?.Children[0] as CheckBox).IsChecked;
        }

        #endregion
    }
}
