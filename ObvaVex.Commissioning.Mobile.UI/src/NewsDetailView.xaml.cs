/*
 * Shows one news item and records how long it stayed open. The item guid and start time are
 * captured on appear and sent with an analytics event on disappear. Tapping opens the item's
 * action link in the browser, and the image height is capped at its width.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsDetailView : OptionMenuContentPage
    {
        /// <summary>
        /// Blocks a second tap while the browser open is still being awaited.
        /// </summary>
        bool isPerformingAction = false;
        private DateTime Time { get; set; }
        private string Guid { get; set; }

        public NewsDetailViewModel ViewModel => BindingContext as NewsDetailViewModel;

        public NewsDetailView()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (BindingContext is null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            base.OnAppearing();

            // Start time and guid are stored here so the disappear handler can report them.
            Time = DateTime.UtcNow;
            Guid = ViewModel?.Item?.Guid;
        }
        protected override void OnDisappearing()
        {
            TimeSpan timeOpened = DateTime.UtcNow - Time;
            IFirebaseAnalyticsService firebaseAnalytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();

            // The cast truncates the seconds, so 12.9 seconds open is logged as 12.
            firebaseAnalytics?.PutLong("pribero_NewsDetail_duration", (long)timeOpened.TotalSeconds);
            firebaseAnalytics?.PutString("pribero_NewsDetail_guid", Guid);
            firebaseAnalytics?.LogEvent("Action_NewsDetail");

            base.OnDisappearing();
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!this.isPerformingAction)
            {
                this.isPerformingAction = true;

                if (ViewModel?.Item?.Action != null)
                {
                    await Xamarin.Essentials.Browser.OpenAsync(ViewModel.Item.Action);
                }

                this.isPerformingAction = false;
            }
        }

        /// <summary>
        /// Limits tall images to a square: a 300-wide, 450-high view gets a HeightRequest of 300.
        /// Images wider than they are tall are left unchanged.
        /// </summary>
        void CachedImage_SizeChanged(object sender, EventArgs e)
        {
            if (sender is View view && view.Height > view.Width)
                view.HeightRequest = view.Width;
        }
    }
}
