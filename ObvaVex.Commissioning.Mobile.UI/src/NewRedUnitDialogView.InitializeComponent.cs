/*
 * Loads NewRedUnitDialogView.xaml. The class carries its own [XamlFilePath], so the XAML is not turned into code at build time
 * and is read when the view is created.
 */
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class NewRedUnitDialogView
    {
        private global::Xamarin.Forms.StackLayout Dialog;

        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(NewRedUnitDialogView));
            Dialog = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Dialog");
        }
    }
}
