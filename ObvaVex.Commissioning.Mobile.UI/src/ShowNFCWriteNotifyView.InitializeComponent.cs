/*
 * Loads ShowNFCWriteNotifyView.xaml. The class carries its own [XamlFilePath], so the XAML is not turned into code at build time
 * and is read when the view is created.
 */
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class ShowNFCWriteNotifyView
    {
        private global::Xamarin.Forms.StackLayout Dialog;

        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(ShowNFCWriteNotifyView));
            Dialog = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Dialog");
        }
    }
}
