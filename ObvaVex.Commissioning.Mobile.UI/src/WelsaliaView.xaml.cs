/*
 * Welsalia page that, when it appears without a binding context, makes the home view model appear
 * instead of running base appearance logic.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Welsalia page.
    /// </summary>
    public partial class WelsaliaView : InitContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WelsaliaView"/> class.
        /// </summary>
        public WelsaliaView()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            if (BindingContext == null)
            {
                // The null-conditional call does nothing if the factory returns null, and the
                // early return skips base.OnAppearing.
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                return;
            }
            base.OnAppearing();
        }
    }
}
