/*
 * Loads SyncPacketsView.xaml. The class carries its own [XamlFilePath], so the XAML is not turned into code at build time
 * and is read when the view is created.
 */
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class SyncPacketsView
    {


        private void InitializeComponent()
        {
            this.LoadFromXaml(typeof(SyncPacketsView));

        }
    }
}
