using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views.Popups
{
    /// <summary>
    /// A message without buttons that closes by itself (the popup service removes it after its timeout).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowMessageAsyncView : PopupPage
    {
        public ShowMessageAsyncView()
        {
            InitializeComponent();
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }
    }
}
