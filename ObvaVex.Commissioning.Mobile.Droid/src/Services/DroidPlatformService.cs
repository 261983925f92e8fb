/*
 * Supplies Android-specific platform facts and actions to shared code through the
 * DefaultPlatformService base: storage folders, the app's version name, an internet check, network
 * change forwarding, theme switching and the notification permission prompt. The internet check
 * first asks Xamarin.Essentials whether the device reports internet access, then races DNS lookups
 * of two public hosts against a timeout. The theme methods post their work to the UI thread
 * through the IDispatcherService resolved from IoC. Network receiver callbacks feed
 * OnConnectionStatusChanged in the base class.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using ObvaVex.Commissioning.Mobile.Droid.Receivers;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Android.OS.PowerManager;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// Native Android implementation of <see cref="IPlatformService"/>.
    /// </summary>
    public class DroidPlatformService : DefaultPlatformService, INetworkStateReceiverListener
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="DroidPlatformService"/> class.
        /// </summary>
        public DroidPlatformService()
            : base()
        {

        }
        #endregion

        #region Properties

        public override string ApplicationDataDirectory => global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.ApplicationData);

        public override string DocumentsDirectory => global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Resolves to the same folder as DocumentsDirectory, so files written under either end up
        /// side by side.
        /// </summary>
        public override string ApplicationReservedDirectory => global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Gets the Assembly Version.
        /// </summary>
        public override string AssemblyVersion
        {
            get
            {
                // Any failure while reading the package info yields an empty string instead of an
                // exception, so callers must treat "" as an unknown version.
                try
                {
                    var context = Android.App.Application.Context;
                    return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Operating System target of the platform service.
        /// </summary>
        public override PlatformOS CurrentPlatformOS => PlatformOS.Android;

        #endregion

        #region public methods

        /// <summary>
        /// Returns if the service is connected to Internet.
        /// </summary>
        /// <param name="timeout">Connection timeout. Default is 5 seconds.</param>
        public override async Task<bool> IsConnectedAsync(int timeout = 5000)
        {
            // A device reporting only local, constrained or no access skips the lookups and gets
            // false at once.
            if (Connectivity.NetworkAccess.Equals(NetworkAccess.Internet))
            {
                // One host resolving is enough for a true result, so a single unreachable host
                // does not by itself make the check fail.
                string[] sitesToCheck = { "www.google.com", "www.baidu.com" };
                // Cancels after timeout milliseconds, 5000 by default; the token only stops
                // lookups that have not started yet and drives the timeout task below.
                var pingTimeOut = new CancellationTokenSource(timeout);

                // set a completion source for any successful result
                var dnsTaskResultSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                // create our DNS tasks
                var dnsTasks = new List<Task<bool>>();
                foreach (string site in sitesToCheck)
                {
                    Task<bool> t = null;
                    // Each lookup swallows its own errors, so its task never faults: it ends with
                    // true when the host resolves to at least one address and false otherwise.
                    t = Task.Run(async () =>
                    {
                        try
                        {
                            // This is a process-wide static setting, so it also affects DNS
                            // caching for every other ServicePointManager user in the app.
                            ServicePointManager.DnsRefreshTimeout = 0;
                            var result = await Dns.GetHostEntryAsync(site);
                            if (result?.AddressList != null && result.AddressList.Length > 0)
                            {
                                // Once this lookup's task completes, the continuation sets the
                                // shared completion source to true, letting the wait below return
                                // on the first success instead of waiting for the slower host.
                                t?.ContinueWith(t1 =>
                                {
                                    if (dnsTaskResultSource?.Task != null && dnsTaskResultSource.Task.Status != TaskStatus.RanToCompletion)
                                        dnsTaskResultSource.TrySetResult(true);
                                });
                                return true;
                            }
                        }
                        catch { }
                        return false;
                    }, pingTimeOut.Token);
                    dnsTasks.Add(t);
                }

                // wait for all of them to finish, the dnsTaskResultSource task or the delay, which ever comes first
                try
                {
                    // The wait on the token's handle ends when the timeout fires; only then is the
                    // source released, since a handle disposed earlier would leave that wait pending.
                    Task timeOutTask = pingTimeOut.Token.WaitHandle.ToTask();
                    _ = timeOutTask.ContinueWith(t1 => pingTimeOut.Dispose());
                    // Returns when every lookup is done, when one succeeds or when the timeout
                    // fires, whichever is first; lookups still running are left to finish in the
                    // background. With the default 5000 ms, a host resolving in 200 ms lets the
                    // method return true after about that long.
                    await Task.WhenAny(Task.WhenAll(dnsTasks.ToArray()), dnsTaskResultSource.Task, timeOutTask);
                }
                catch { return false; }

                // check if any of those DNS tasks completed and has a valid result
                bool hasConnection = false;
                foreach (var t in dnsTasks)
                {
                    // Only finished tasks are read, so a lookup still pending at the timeout
                    // counts as no connection; a true from any finished task makes the result
                    // true.
                    if (t.IsCompleted && !t.IsCanceled)
                    {
                        hasConnection |= t.Result;
                        t.Dispose();
                    }
                }
                return hasConnection;
            }
            return false;
        }

        #endregion

        #region INetworkStateReceiverListener

        /// <summary>
        /// Network is available
        /// </summary>
        public void NetworkAvailable() => base.OnConnectionStatusChanged(true);

        /// <summary>
        /// Network is Unavailable
        /// </summary>
        public void NetworkUnavailable() => base.OnConnectionStatusChanged(false);

        #endregion

        #region Themes

        /// <summary>
        /// Acts only when the current activity is a BaseMainActivity; otherwise, or if no
        /// dispatcher is registered, nothing happens, and any exception inside is swallowed.
        /// </summary>
        public override void SetNativeDarkTheme(ThemeEnum themeEnum)
        {
            IoC.Instance.Resolve<IDispatcherService>()?.ExecuteOnUiThread(() =>
            {
                try
                {
                    if (Xamarin.Essentials.Platform.CurrentActivity is BaseMainActivity activity)
                    {
                        activity.Delegate.SetLocalNightMode(themeEnum == ThemeEnum.Dark
                      ? AppCompatDelegate.ModeNightYes
                      : AppCompatDelegate.ModeNightNo);

                        //Status Bar
                        if (activity.Window != null)
                        {
                            // Update the status bar color
                            activity.SetStatusBarColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryBackgroundColor"]).ToAndroid());

                            // Update dark/ligth status bar
                            WindowCompat.SetDecorFitsSystemWindows(activity.Window, true);
                            var windowsInsetsController = new WindowInsetsControllerCompat(activity.Window, activity.Window.DecorView);
                            // Picks the status bar icon style from the PrimaryBackgroundColor
                            // resource: a luminosity of 0.2 (dark bar) clears
                            // AppearanceLightStatusBars so icons draw light, while 0.8 sets it so
                            // icons draw dark.
                            if (((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryBackgroundColor"]).Luminosity < 0.5)
                            {
                                windowsInsetsController.AppearanceLightStatusBars = false;
                            }
                            else
                            {
                                windowsInsetsController.AppearanceLightStatusBars = true;
                            }
                        }

                        // Set new theme
                        activity.SetCustomThemes(themeEnum);
                    }
                }
                catch (Exception) { }
            });
        }

        public override void SetDarkTheme(ThemeEnum themeEnum)
        {
            // Switches the shared Xamarin.Forms theme through the App class on the UI thread;
            // unlike SetNativeDarkTheme it does not touch the activity's night mode or status bar.
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => { ((App)Xamarin.Forms.Application.Current).SelectTheme(themeEnum); });
        }

        #endregion

        public override async Task RequestNotificationPermissions()
        {
            // The runtime notification permission exists only from API level 33, so older versions
            // request nothing.
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                await Permissions.RequestAsync<NotificationPermission>();
            }
        }
    }
}
