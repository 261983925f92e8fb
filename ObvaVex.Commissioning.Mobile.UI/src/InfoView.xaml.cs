using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Shows the application and device information of <see cref="ViewModels.InfoViewModel"/>.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoView : OptionMenuContentPage
    {
        public InfoView()
        {
            InitializeComponent();
        }
    }
}
