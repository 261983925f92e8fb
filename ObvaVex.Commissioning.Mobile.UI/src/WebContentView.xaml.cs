/*
 * Abstract page whose whole content is a CustomWebView that loads the view model's URL with its
 * domain and cookies. On the first appearance, or on every appearance when ForceReload is set, it
 * builds a new hidden web view. It shows the loading indicator and reveals the web view when the
 * page content has loaded. With ForceReload, the web view is also torn down when the page
 * disappears. Load errors are counted for the page's lifetime: the first two restart the local
 * servers' listener and rebuild the web view, and the third stops retrying and hides the loading
 * indicator.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.WebServices;
using System;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Class that shows a web page.
    /// </summary>
    public abstract partial class WebContentView : OptionMenuContentPage
    {
        #region Private Fields

        private LocalServersManager localServersManager;
        private bool allowZoom;

        #endregion

        #region Properties

        /// <summary>
        /// Instance of the <see cref="LocalServersManager"/> class to communicate with the local servers.
        /// </summary>
        protected LocalServersManager LocalServersManager
        {
            get
            {
                // Resolved from the IoC container on first use and cached in the field after that.
                return localServersManager ?? (localServersManager = IoC.Instance.Resolve<LocalServersManager>());
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="CustomWebView"/>'s instance in charge of browsing the web page.
        /// </summary>
        public CustomWebView Browser
        {
            get
            {
                // Returns null whenever Content is not a CustomWebView, including after
                // RemoveWebView sets it to null.
                return Content as CustomWebView;
            }
            private set
            {
                Content = value;
            }
        }

        private WebContentViewModel ViewModel => BindingContext as WebContentViewModel;

        /// <summary>
        /// Gets or sets if the web page can be zoomed.
        /// </summary>
        public bool AllowZoom
        {
            get
            {
                return allowZoom;
            }
            set
            {
                allowZoom = value;
                // The value is copied into each web view when it is created, so a change takes
                // effect on the next AddWebView, not on the current browser.
                OnPropertyChanged(nameof(AllowZoom));
            }
        }

        /// <summary>
        /// Only ever incremented, so the three-error limit in OnError counts errors across every
        /// load this page makes.
        /// </summary>
        private int ErrorCount { get; set; }
        private bool FirstLoadExecuted { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WebContentView"/> class.
        /// </summary>
        public WebContentView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Without ForceReload the web view built on first appearance is kept and reused on
            // later appearances.
            if (ViewModel.ForceReload || !FirstLoadExecuted)
            {
                AddWebView();
                FirstLoadExecuted = true;
            }
        }

        /// <inheritdoc />
        protected override void OnDisappearing()
        {
            if (ViewModel != null && ViewModel.ForceReload)
            {
                RemoveWebView();
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Adds the web view with the remote web page.
        /// </summary>
        protected void AddWebView()
        {
            if (ViewModel == null)
            {
                return;
            }

            // The loading indicator is shown only before the first attempt; during retries it is
            // still showing, because the error path hides it only once the limit is reached.
            if (ErrorCount == 0)
            {
                ViewModel.ShowLoading();
            }

            // Assigning Browser replaces the page Content. The view starts invisible so a partly
            // loaded page is not shown.
            Browser = new CustomWebView()
            {
                Uri = ViewModel.WebContentUrl,
                Domain = ViewModel.Domain,
                Cookies = ViewModel.Cookies,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                IsVisible = false,
                AllowZoom = AllowZoom,
                IsDebuggable = ViewModel.IsDebuggable
            };

            Browser.Error += Browser_Error;
            Browser.PageContentLoaded += onPageContentLoaded;

            // Both handlers are detached from the failing view before OnError builds its
            // replacement, so the old view raises nothing more into this page.
            void Browser_Error(object sender, string error)
            {
                if (Browser != null)
                {
                    Browser.Error -= Browser_Error;
                    Browser.PageContentLoaded -= onPageContentLoaded;
                }
                ViewModel?.OnError();

                // OnError returns true only when it has stopped retrying; otherwise a new web view
                // is already loading and the indicator stays up.
                if (OnError())
                {
                    ViewModel?.HideLoading();
                }
            }

            // Only this handler is detached here; the error handler stays attached to the visible
            // view.
            void onPageContentLoaded(object loadedSender, EventArgs eventArgs)
            {
                ViewModel?.HideLoading();
                if (Browser != null)
                {
                    Browser.PageContentLoaded -= onPageContentLoaded;
                    Browser.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Removes the web view.
        /// </summary>
        public void RemoveWebView()
        {
            if (Browser != null)
            {
                // Clears the browser's state and disables and hides it before dropping it as the
                // page content.
                Browser.CleanUp();
                Browser.BatchCommit();
                Browser.Uri = null;
                Browser.IsEnabled = false;
                Browser.IsVisible = false;
                Browser = null;
            }
        }

        /// <summary>
        /// Handles webview errors
        /// </summary>
        /// <returns>True if the number of errors are not extended 3 time, otherwise false.</returns>
        public bool OnError()
        {
            // Trace: the first error makes the count 1 and the second makes it 2, and each
            // rebuilds the web view; the third makes it 3 and returns true without rebuilding, so
            // at most three loads are tried.
            ErrorCount++;

            if (ErrorCount >= 3)
            {
                return true;
            }

            RemoveWebView();
            // The local servers' listener is restarted before the web view is recreated, so the
            // new view's requests reach a fresh listener.
            LocalServersManager.StopListen();
            LocalServersManager.StartListen();
            AddWebView();

            return false;
        }

        #endregion
    }
}
