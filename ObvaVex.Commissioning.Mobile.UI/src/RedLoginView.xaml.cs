/*
 * Shows a sign-in web view. When the web view intercepts a redirect, the redirect's query
 * parameters go to the view model's OnRedRedirectDetected, or null goes there if reading them
 * fails.
 */
using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using ObvaVex.Components;
using ObvaVex;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// RedLoginView
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RedLoginView : InitContentPage
    {
        /// <summary>
        /// The viewmodel of RedLoginView
        /// </summary>
        public RedLoginViewModel ViewModel => BindingContext as RedLoginViewModel;

        /// <summary>
        /// Ctor
        /// </summary>
        public RedLoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handler when the view appears
        /// </summary>
        protected override void OnAppearing()
        {
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
            }
            else
            {
                base.OnAppearing();
            }
        }

        /// <summary>
        /// Event handler when the view disapears
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Event Handler for Redirect Intercepted
        /// </summary>
        private void CustomWebView_RedirectIntercepted(object sender, string e)
        {
            // The work runs on a background task, so the web view's event handler returns at once
            // and the view model is awaited there, not on the UI thread.
            Task.Run(async () =>
            {
                try
                {
                    // Takes the text after the last question mark, for example code=1&state=2 from
                    // cb?code=1&state=2; when there is no question mark, the whole string is
                    // parsed.
                    var queryString = e?.Split(new string[] { "?" }, StringSplitOptions.None)?.Last()?.ParseQueryString();

                    await ViewModel?.OnRedRedirectDetected(queryString);
                }
                catch
                {
                    // Any failure while parsing or handling is reported as a null parameter set.
                    await ViewModel?.OnRedRedirectDetected(null);
                }
            });
        }
    }
}
