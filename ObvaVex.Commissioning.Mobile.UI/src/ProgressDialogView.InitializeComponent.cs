/*
 * Loads ProgressDialogView.xaml. The class carries its own [XamlFilePath], so the XAML is not turned into code at build time
 * and is read when the view is created.
 */
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class ProgressDialogView
    {
        private global::Xamarin.Forms.StackLayout Dialog;
        private global::Xamarin.Forms.ProgressBar ProgressBar;

        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(ProgressDialogView));
            Dialog = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Dialog");
            ProgressBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ProgressBar>(this, "ProgressBar");
        }
    }
}
