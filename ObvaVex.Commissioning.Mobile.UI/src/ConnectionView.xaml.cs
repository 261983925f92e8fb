/*
 * Shows the device connection page, with one footer column per connection option that the app and
 * device support. On appearing it waits, refreshes a token when PageIndex is 4, then pauses or
 * resumes NFC and subscribes to view model and workspace Red events; it removes these
 * subscriptions when it disappears. The view model is given delegates that add or clear a login
 * web view. Redirects caught by that web view are parsed into query parameters and passed back to
 * the view model. A progress bar's width follows the view model's Progress while NFC is selected.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Represents the connection view.
    /// </summary>
    public partial class ConnectionView : InitContentPage
    {
        #region [ Properties ]

        /// <summary>
        /// Gets a reference of the DispatcherService.
        /// </summary>
        protected readonly IDispatcherService DispatcherService = IoC.Instance.Resolve<IDispatcherService>();

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>The connection view model.</value>
        private ConnectionViewModel ViewModel => BindingContext as ConnectionViewModel;

        /// <summary>
        /// Counts the page's appearances and disappearances, so that a delayed start knows the page was left meanwhile.
        /// </summary>
        private int appearances;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionView"/> class.
        /// </summary>
        public ConnectionView()
        {
            // Must run first, since it creates Footer and NFCManager, which the lines below use.
            InitializeComponent();
            //Hide or show the connection options depending on the device capabilities
            Footer.ColumnDefinitions[0].Width = (ApplicationConstants.NfcSupport && NFCManager.IsNfcFeatureAvailable) ? GridLength.Star : 0;
            // A width of 0 hides a column, and Star columns share the remaining width equally; for
            // example, with three options supported, each shown column gets a third of the footer.
            Footer.ColumnDefinitions[1].Width = ApplicationConstants.BleSupport ? GridLength.Star : 0;
            // The Wi-Fi tab lists the controllers and the devices with a web API (CPCO web, PGDX).
            Footer.ColumnDefinitions[2].Width = ApplicationConstants.WifiSupport || ApplicationConstants.CpcoSupport || ApplicationConstants.PgdxSupport ? GridLength.Star : 0;
            Footer.ColumnDefinitions[3].Width = ApplicationConstants.TeraSupport ? GridLength.Star : 0;
            Footer.ColumnDefinitions[4].Width = ApplicationConstants.RedSupport ? GridLength.Star : 0;
        }
        #endregion

        #region [ View Overrides ]

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext == null)
            {
                var func = MasterPageViewModel.HomeViewModelFactory;
                func?.Invoke()?.Appear();
                return;
            }
            // Everything after this await runs 900 ms later. The subscriptions below are made only
            // then, and they are all removed again in OnDisappearing.
            int appearance = ++this.appearances;
            await Task.Delay(900);
            // A page left meanwhile, or shown again, subscribes nothing here.
            if (this.ViewModel == null || appearance != this.appearances)
                return;
            await (this.ViewModel.PageIndex == 4 ? this.ViewModel.RefreshToken(showsLoading: false) : Task.CompletedTask);
            this.OnAppear();
            this.ViewModel?.OnAppear();
            // NFC scanning stays paused unless NFC is the selected option; the progress bar is
            // shown only for NFC.
            this.NFCManager.IsPaused = !this.ViewModel.IsNFCSelected;
            this.ProgressContainer.IsVisible = this.ViewModel?.IsNFCSelected ?? false;
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            MobileWorkspace.Current.RedConnected += this.ViewModel.OnRedConnected;
            MobileWorkspace.Current.RedDisconnected += this.ViewModel.OnRedDisconnected;
            this.UpdateProgress();
        }
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Redraws the progress bar on every Progress change.
            if (e.PropertyName == nameof(this.ViewModel.Progress))
            {
                this.UpdateProgress();
            }
            // A tab selected starts what it shows, as the page appearing on it does; the tab left keeps no login web view.
            if (e.PropertyName == nameof(this.ViewModel.PageIndex) && this.ViewModel != null)
            {
                this.ViewModel.UnloadRedLoginWebView?.Invoke();
                _ = this.ViewModel.PageIndex == 4 ? this.ViewModel.RefreshToken(showsLoading: false) : Task.CompletedTask;
                this.ViewModel.OnAppear();
            }
            if (e.PropertyName == nameof(this.ViewModel.IsNFCSelected) && this.ViewModel != null)
            {
                //Use workspace notification service to execute this on UI Thread
                this.ViewModel.DispatcherService.ExecuteOnUiThread(() =>
                {
                    this.ProgressContainer.IsVisible = this.ViewModel.IsNFCSelected;
                });
            }
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (this.ViewModel != null)
            {
                // The view model calls these delegates to add or remove the login web view. They
                // marshal to the UI thread because they may be called from any thread. Each load
                // adds one web view that loads the view model's URL and reports redirects to
                // RedAuthRedirect.
                this.ViewModel.LoadRedLoginWebView = () =>
                {
                    //Use workspace notification service to execute this on UI Thread
                    IDispatcherService ns = IoC.Instance.Resolve<IDispatcherService>();
                    ns?.ExecuteOnUiThread(() =>
                    {
                        var customWebView = new CustomWebView { Uri = this.ViewModel?.URL, HandledRedirects = new List<string> { this.ViewModel?.RedAuthRedirect } };
                        customWebView.RedirectIntercepted += this.CustomWebView_RedirectIntercepted;
                        this.redWebViewContainer.Children.Add(customWebView);
                    });
                };
                this.ViewModel.UnloadRedLoginWebView = () =>
                {
                    //Use workspace notification service to execute this on UI Thread
                    IDispatcherService ns = IoC.Instance.Resolve<IDispatcherService>();
                    ns?.ExecuteOnUiThread(() =>
                    {
                        this.redWebViewContainer.Children.Clear();
                    });
                };
            }
        }
        protected override void OnDisappearing()
        {
            this.appearances++;
            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                // Removes any login web view before the page leaves, so none is left in the
                // container on the next visit.
                this.ViewModel.UnloadRedLoginWebView?.Invoke();
                MobileWorkspace.Current.RedConnected -= this.ViewModel.OnRedConnected;
                MobileWorkspace.Current.RedDisconnected -= this.ViewModel.OnRedDisconnected;
            }
            base.OnDisappearing();
        }
        #endregion

        #region [ Methods ]

        private void UpdateProgress()
        {
            this.ViewModel?.DispatcherService?.ExecuteOnUiThreadAsync(() =>
            {
                // The bar's width is the container width scaled by Progress; for example, a
                // container 300 wide at Progress 0.5 gives a bar 150 wide.
                this.Progress.WidthRequest = this.ProgressContainer.Width * this.ViewModel.Progress;
            });
        }
        #endregion

        #region [ Event Handlers ]
        void TapGestureRecognizer_BLE_Tapped(object sender, EventArgs e)
        {
            BindableObject element = sender as BindableObject;
            if (element != null)
            {
                // The tapped element's binding context is the device passed to the selection
                // command; a sender that is not a BindableObject is ignored.
                this.ViewModel.CmdSelectBLEDevice?.Execute(element.BindingContext);
            }
        }

        void TapGestureRecognizer_WIFI_Tapped(object sender, EventArgs e)
        {
            BindableObject element = sender as BindableObject;
            if (element != null)
            {
                this.ViewModel.CmdSelectWIFIDevice?.Execute(element.BindingContext);
            }
        }
        void CustomWebView_RedirectIntercepted(object sender, string e)
        {
            // Handled on a thread-pool task so the web view's event returns at once.
            Task.Run(async () =>
            {
                try
                {
                    Dictionary<string, string> redirectedUri = e?.Split(new string[] { "?" }, StringSplitOptions.None)?.Last()?.ParseQueryString();
                    await (this.ViewModel?.OnRedRedirectDetected(redirectedUri));
                }
                catch
                {
                    // If parsing or the first call throws, the view model is called again with
                    // null so it can react to a failed login.
                    await (this.ViewModel?.OnRedRedirectDetected(null));
                }
            });
        }
        #endregion
    }
}
