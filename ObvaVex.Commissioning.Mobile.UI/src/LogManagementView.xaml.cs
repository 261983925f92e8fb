using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Shows the device logs of <see cref="LogManagementViewModel"/>: events, periodic graphs and live trend.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogManagementView : OptionMenuContentPage
    {
        private LogManagementViewModel ViewModel => BindingContext as LogManagementViewModel;

        public LogManagementView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The back button while a log is shown full screen: leaves full screen.
        /// </summary>
        /// <returns>Whether the press was used (the log was full screen).</returns>
        public bool OnBackButtonPressedFullScreen()
        {
            if (ViewModel?.IsFullScreen != true)
                return false;

            if (ViewModel.CmdExecuteFullscreenOut?.CanExecute(null) ?? false)
                ViewModel.CmdExecuteFullscreenOut.Execute(null);
            else
                ViewModel.IsFullScreen = false;
            return true;
        }
    }
}
