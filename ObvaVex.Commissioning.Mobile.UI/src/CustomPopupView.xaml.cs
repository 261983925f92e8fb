/*
 * Abstract base for popup pages that sends the hardware back button to the view model's cancel
 * command instead of letting the platform pop the page.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Popup view.
    /// </summary>
    public abstract partial class CustomPopupView : InitContentPage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPopupView"/>.
        /// </summary>
        public CustomPopupView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override bool OnBackButtonPressed()
        {
            var viewModel = BindingContext as CustomPopupViewModel;
            if (viewModel?.OnCancel != null && viewModel.OnCancel.CanExecute(null))
            {
                viewModel.OnCancel.Execute(null);
            }
            // Returning true always consumes the back press, so the page never closes this way;
            // any closing is left to OnCancel.
            return true;
        }

        #endregion
    }
}
