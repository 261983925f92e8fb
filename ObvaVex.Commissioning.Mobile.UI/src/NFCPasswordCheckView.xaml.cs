/*
 * Password entry page for NFC access: the entry field gets focus when the page shows, and when it
 * leaves the field loses focus and its behaviors are removed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.Resources;
using System.Net.Http;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NFCPasswordCheckView : InitContentPage
    {
        public NFCPasswordCheckView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (BindingContext is null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            base.OnAppearing();
            // Focusing on appear brings up the keyboard straight away.
            passwordEntry?.Focus();
        }

        protected override void OnDisappearing()
        {
            passwordEntry?.Unfocus();
            // Clearing detaches the entry's behaviors, so they no longer act on the field once the
            // page has gone.
            passwordEntry?.Behaviors?.Clear();

            base.OnDisappearing();
        }
    }
}
