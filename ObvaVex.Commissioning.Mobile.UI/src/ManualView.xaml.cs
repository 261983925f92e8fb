/*
 * Code-behind for the page that shows a single manual; it loads its layout and checks its binding
 * context when it appears.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Shows the page for a specific manual
    /// </summary>
    [XamlFilePath("Views/ManualView.xaml")]
    public partial class ManualView : InitContentPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ManualView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the view is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            // A page with no binding context has no manual to show, so the home view model is
            // brought up instead and the base handling is skipped.
            if (BindingContext == null)
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
            else
                base.OnAppearing();
        }
    }
}
