/*
 * Hosts a camera QR scanner page. Each time the page appears, it re-checks camera permission if
 * asked to, rebuilds the ZXing scanner view inside ScanGrid and hooks up its result event. A scan
 * or a manual-entry tap is reported by setting the view model's Result tuple, whose flag is true
 * for a scan and false for manual entry. Tapping grant access sets CheckPermissionGranted and
 * opens the app settings, so the next OnAppearing asks for permission once more. OnDisappearing
 * stops scanning and unhooks the handler.
 */
using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.Utils;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Scanner view
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrScannerView : InitContentPage
    {
        /// <summary>
        /// The view model from BindingContext
        /// </summary>
        private QrScannerViewModel ViewModel => BindingContext as QrScannerViewModel;

        /// <summary>
        /// Zxing scanner view 
        /// </summary>
        private ZXingScannerView zXingScannerView { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public QrScannerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event when the view appears
        /// </summary>
        protected override async void OnAppearing()
        {
            // Without a binding context the page has no state to show, so the home view model is
            // brought up instead and base.OnAppearing is skipped.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
            }
            else
            {
                // Check camera permission again when entering page
                if (ViewModel != null && !ViewModel.IsPermissionGranted && ViewModel.CheckPermissionGranted)
                {
                    // This check runs only once per trip to the settings, because the flag set by
                    // the grant-access tap is cleared right after it.
                    ViewModel.IsPermissionGranted = await ScanUtils.CheckAndRequestCameraPermission();
                    ViewModel.CheckPermissionGranted = false;
                }

                // A scanner left from an earlier appearance is removed first, so the grid never
                // holds two, and if permission is now missing no scanner stays on screen.
                View zxingScanView = ScanGrid.Children.FirstOrDefault(c => c is ZXingScannerView);

                if (zxingScanView != null)
                    ScanGrid.Children.Remove(zxingScanView);

                if (ViewModel.IsPermissionGranted)
                {
                    // Create scan view
                    zXingScannerView = new ZXingScannerView()
                    {
                        IsScanning = ViewModel.IsPermissionGranted
                    };

                    // Add event handler to respond to scan results
                    zXingScannerView.OnScanResult += Handle_OnScanResult;

                    // Add to grid
                    ScanGrid.Children.Add(zXingScannerView);
                }

                base.OnAppearing();
            }
        }

        /// <summary>
        /// Evento when the user leave the view
        /// </summary>
        protected override void OnDisappearing()
        {
            if (zXingScannerView != null && zXingScannerView.IsScanning)
            {
                zXingScannerView.IsScanning = false;
                zXingScannerView.OnScanResult -= Handle_OnScanResult;
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Scan result found event
        /// </summary>
        public void Handle_OnScanResult(Result result)
        {
            if (ViewModel != null)
            {
                // Stops decoding further frames, so one scan sets Result only once while the page
                // stays open.
                zXingScannerView.IsAnalyzing = false;
                ViewModel.Result = (result?.Text, true);
            }
        }

        /// <summary>
        /// Manual entry event
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // Null text with a false flag tells the view model that the user chose manual
                // entry rather than a scan.
                ViewModel.Result = (null, false);
            }
        }

        /// <summary>
        /// Grant access event
        /// </summary>
        private void GrantAccessGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.DispatcherService.ExecuteOnUiThread(() =>
                {
                    ViewModel.CheckPermissionGranted = true;
                    AppInfo.ShowSettingsUI();
                });
            }

        }
    }
}
