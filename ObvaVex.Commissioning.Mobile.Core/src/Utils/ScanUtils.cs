using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Utility methods for Scan process.
    /// </summary>
    public static class ScanUtils
    {
        /// <summary>
        /// Performs the scan on a custom page, returns result object on page closing.
        /// </summary>
        /// <param name="buttonText"></param>
        public static async Task<(string result, bool isManualEntry)?> ScanAsync(string buttonText = null)
        {
            var viewModel = IoC.Instance.Resolve<QrScannerViewModel>();
            viewModel.ButtonText = buttonText;
            viewModel.IsPermissionGranted = await CheckAndRequestCameraPermission();
            viewModel.Appear();
            await viewModel.ManualResetEvent.WaitOneAsync();
            var result = viewModel?.Result;
            if (!viewModel?.IsDisposed ?? false) viewModel?.Disappear();
            return result;
        }

        /// <summary>
        /// Checks and requests the camera permission, returns whether it has been granted.
        /// </summary>
        public static async Task<bool> CheckAndRequestCameraPermission() => await IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(async () => await Permissions.RequestAsync<Permissions.Camera>()) switch
        {
             PermissionStatus.Granted => true,
             _ => false
        };
    }
}
