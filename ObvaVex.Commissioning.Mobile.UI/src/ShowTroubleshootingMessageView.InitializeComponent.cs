/*
 * Loads ShowTroubleshootingMessageView.xaml. The class carries its own [XamlFilePath], so the XAML is not turned into code at build time
 * and is read when the view is created.
 */
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class ShowTroubleshootingMessageView
    {
        private global::Xamarin.Forms.StackLayout Dialog;
        private global::Xamarin.Forms.Grid buttonsGrid;

        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(ShowTroubleshootingMessageView));
            Dialog = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Dialog");
            buttonsGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "buttonsGrid");
        }
    }
}
