// Stand-in for the platform service on Android (DroidPlatformService): the folders are those of the host's data
// directory, the version is the app's, the network state comes from this machine's network interfaces, and the
// theme is applied to the app's resources and to the host (the activity's SetCustomThemes).
using System;
using System.Net.NetworkInformation;
using System.Reflection;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace AndroidHost.Services
{
    /// <summary>
    /// The platform the app runs on: the host.
    /// </summary>
    public class HostPlatformService : DefaultPlatformService
    {
        private readonly string applicationDataDirectory = Host.Current?.AppDataDirectory;
        private readonly string documentsDirectory = Host.Current?.DocumentsDirectory;
        private bool listening;

        /// <summary>The app's data folder (the external files directory of the Android head) of the host that made the service.</summary>
        public override string ApplicationDataDirectory => applicationDataDirectory;

        /// <summary>The app's private documents folder (Personal on Android).</summary>
        public override string DocumentsDirectory => documentsDirectory;

        public override string ApplicationReservedDirectory => documentsDirectory;

        /// <summary>The name of the app's assembly.</summary>
        public override string AssemblyName => typeof(BraneTor.UI.App).Assembly.GetName().Name;

        /// <summary>The app's version (the package version name on Android).</summary>
        public override string AssemblyVersion => BraneTorHead.AppVersion;

        public override PlatformOS CurrentPlatformOS => PlatformOS.Android;

        /// <summary>
        /// Starts reporting the network state (the Android head's network receiver): the current state at once, then
        /// each change.
        /// </summary>
        public void ListenNetwork()
        {
            if (listening)
                return;
            listening = true;
            NetworkChange.NetworkAvailabilityChanged += (sender, args) => OnConnectionStatusChanged(args.IsAvailable);
            OnConnectionStatusChanged(NetworkInterface.GetIsNetworkAvailable());
        }

        /// <summary>Applies the theme to the host (status bar colour and the build's own resources).</summary>
        public override void SetNativeDarkTheme(ThemeEnum themeEnum)
        {
            ObvaVex.IoC.Instance.Resolve<IDispatcherService>()?.ExecuteOnUiThread(() =>
            {
                try
                {
                    HostLog.Write($"theme {themeEnum}");
                    Host.Current?.SetCustomThemes(themeEnum);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>Applies the theme to the app's resources.</summary>
        public override void SetDarkTheme(ThemeEnum themeEnum)
        {
            ObvaVex.IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => { ((ObvaVex.Commissioning.Mobile.UI.App)Application.Current).SelectTheme(themeEnum); });
        }
    }
}
