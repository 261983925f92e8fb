/*
 * Loads DateParameterDialogView.xaml. The class carries its own [XamlFilePath], so the XAML is not turned into code at build time
 * and is read when the view is created.
 */
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class DateParameterDialogView
    {
        private global::Xamarin.Forms.StackLayout Dialog;
        private global::Xamarin.Forms.ScrollView DescriptionScroll;
        private global::Xamarin.Forms.Label Description;
        private global::Xamarin.Forms.Grid buttonsGrid;

        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(DateParameterDialogView));
            Dialog = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Dialog");
            DescriptionScroll = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ScrollView>(this, "DescriptionScroll");
            Description = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Description");
            buttonsGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "buttonsGrid");
        }
    }
}
