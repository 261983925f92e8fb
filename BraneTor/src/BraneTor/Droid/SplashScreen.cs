using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using ObvaVex.Commissioning.Mobile.Core.Shell;

namespace BraneTor.Droid
{
    /// <summary>
    /// Provides a splash screen for BraneTor.
    /// </summary>
    [Activity(
        Label       = "BraneTor",
        MainLauncher = true,
        LaunchMode  = LaunchMode.SingleTop,
        ResizeableActivity = false,
        NoHistory   = true,
        Icon        = "@drawable/app_icon",
        Theme       = "@style/ApplicationSplashTheme",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait
        )]
    public class SplashScreen : ObvaVex.Commissioning.Mobile.Droid.SplashScreenBase
    {
        /// <summary>
        /// Sets the startup screen resource as the content view for the app
        /// </summary>
        protected override void SetCustomContentView()
        {
            SetContentView(Resource.Layout.splash_screen);
        }

        /// <summary>
        /// Starts up the app and redirects to Main page 
        /// </summary>
        protected override void StartCustomActivity()
        {
            StartActivity(new Intent(this, typeof(MainActivity)));
        }
    }
}
