/*
 * Opens the app store listing for the running app by starting a view intent with a market URI from
 * the current foreground activity.
 */
using Android.Content;
using Android.OS;
using ObvaVex.Commissioning.Contracts;
using Xamarin.Essentials;
using Android.Net;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidStoreService : IStoreService
    {
        public DroidStoreService()
        { }

        public void NavigateToStore()
        {
            var currentActivity = Xamarin.Essentials.Platform.CurrentActivity;
            // The activity's own package name fills the id parameter, so the listing shown is this
            // app's.
            currentActivity.StartActivity(new Intent(Intent.ActionView, Uri.Parse("market://details?id=" + currentActivity.PackageName)));
        }
    }
}
