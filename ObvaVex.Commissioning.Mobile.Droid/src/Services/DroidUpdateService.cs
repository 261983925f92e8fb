/*
 * Starts a firmware update by binding to FWUpdateService and calling it once the binding is made,
 * holding a partial wake lock so the CPU keeps running while the update is in progress.
 */
using Android.App;
using Android.Content;
using Android.OS;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.Contracts;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.UI.Contracts.Dapper;
using ObvaVex.Utils;
using System;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidUpdateService : IUpdateService
    {
        /// <summary>
        /// Gets the Binder used to Bind to the service.
        /// </summary>
        public UpdateServiceBinder Binder { get; set; }

        /// <summary>
        /// Gets true if the service is bound.
        /// </summary>
        public bool IsBound { get; set; }

        public void Update(MobileWorkspace mobileWorkspace, Action<string> onFinish, byte[] file, LoadingOperation operation)
        {
            Activity currentActivity = Xamarin.Essentials.Platform.CurrentActivity;
            PowerManager powerManager = (PowerManager)currentActivity.GetSystemService(Android.Content.Context.PowerService);
            PowerManager.WakeLock wlock = powerManager.NewWakeLock(WakeLockFlags.Partial, "DroidUpdateService");

            Intent UpdateServiceIntent = new Intent(currentActivity, typeof(FWUpdateService));
            var updateServiceConnection = new UpdateServiceConnection(this);
            // The update starts only after the connection reports the service as connected,
            // reaching it through Binder; the wake lock is acquired just before and released in a
            // finally after onFinish runs, even if the callback throws.
            updateServiceConnection.ServiceConnected += delegate
            {
                wlock.Acquire();
                Binder?.Service?.ExecuteUpdateAsync(mobileWorkspace, s =>
                {
                    try
                    {
                        onFinish?.Invoke(s);
                    }
                    finally
                    {
                        wlock.Release();
                    }
                }, file, operation);
            };
            // AutoCreate makes Android create the service if it is not already running, so the
            // connection can be established.
            currentActivity.BindService(UpdateServiceIntent, updateServiceConnection, Bind.AutoCreate);
        }
    }
}
