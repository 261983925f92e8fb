/*
 * Keeps the CPU running by pairing a partial wake lock with a bound foreground service, both keyed
 * by a caller-chosen tag. Acquire creates and takes the lock and binds WakeLockService; once
 * bound, the connection stores the binder and the service posts a notification and enters the
 * foreground. Release stops the foreground, frees the lock and unbinds, and a lost connection also
 * calls Release. The static dictionaries are the shared state linking each tag to its lock, binder
 * and binding context.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;

using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidWakeLockService : IWakeLockService
    {
        /// <summary>
        /// Static so every instance sees the same tags; a tag present here means Acquire ran and
        /// Release has not.
        /// </summary>
        public static Dictionary<string, PowerManager.WakeLock> WakeLocks { get; } = new Dictionary<string, PowerManager.WakeLock>();
        public static Dictionary<string, WakeLockServiceBinder> Binders { get; } = new Dictionary<string, WakeLockServiceBinder>();
        /// <summary>
        /// Remembers which context bound each tag, so Release unbinds from that same context even
        /// if the current activity has changed.
        /// </summary>
        private static readonly Dictionary<string, (Context Context, IServiceConnection Connection)> Connections = new Dictionary<string, (Context Context, IServiceConnection Connection)>();

        public void Acquire(string tag)
        {
            // Acquiring a tag already held does nothing, so locks never stack.
            if (WakeLocks.ContainsKey(tag))
                return;

            Activity activity = Platform.CurrentActivity;

            var wakeLockService = (PowerManager)activity.GetSystemService(Context.PowerService);

            var wlock = wakeLockService.NewWakeLock(WakeLockFlags.Partial, tag);
            WakeLocks.Add(tag, wlock);

            var wakeLockIntent = new Intent(activity, typeof(WakeLockService));
            var sConn = new WakeLockServiceConnection(tag);
            Connections[tag] = (activity, sConn);
            sConn.ServiceConnected += (sender, e) =>
            {
                // The connection can arrive after Release, or after a newer Acquire replaced the
                // lock for this tag, so only the lock this call created is touched.
                if (!WakeLocks.TryGetValue(tag, out var current) || current != wlock)
                    return;
                // Wake locks are reference counted by default, so taking it again would need a
                // second Release.
                if (!wlock.IsHeld)
                    wlock.Acquire();
                Binders[tag]?.Service?.ExecuteStart(tag);
            };
            // A lost service ends the whole hold for this tag.
            sConn.ServiceDisconnected += (sender, e) => Release(tag);

            // AutoCreate starts the service if needed; the lock is taken at once without waiting
            // for the connection.
            activity.BindService(wakeLockIntent, sConn, Bind.AutoCreate);
            wlock.Acquire();
        }

        public void Release(string tag)
        {
            if (WakeLocks.ContainsKey(tag))
            {
                if (Binders.TryGetValue(tag, out var binder))
                    binder?.Service?.ExecuteStop();
                WakeLocks[tag].Release();
                WakeLocks.Remove(tag);
                if (Connections.TryGetValue(tag, out var conn))
                {
                    Connections.Remove(tag);
                    conn.Context.UnbindService(conn.Connection);
                }
            }
        }
    }

    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeConnectedDevice)]
    public class WakeLockService : Service
    {
        /// <summary>
        /// Every read of NOTIFICATION_ID adds one, so each StartForeground gets a new id, the first
        /// being 20001.
        /// </summary>
        private static int _n = 20000;

        private static int NOTIFICATION_ID { get => _n += 1; }

        public override IBinder OnBind(Intent intent)
        {
            return new WakeLockServiceBinder(this);
        }

        public void ExecuteStart(string tag)
        {
            Notification notification;

            // API 26 and later need a channel, built from the tag, which the builder then uses as
            // its channel id.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                (GetSystemService(Android.Content.Context.NotificationService) as NotificationManager).CreateNotificationChannel(NotificationHelper.CreateNotificationChannel(tag));

                if ((int)Build.VERSION.SdkInt >= 31)
                {
                    notification = new Notification.Builder(this, tag)
                        .SetContentTitle(ApplicationConstants.AppName)
                        .SetLargeIcon(Android.Graphics.Drawables.Icon.CreateWithResource(this.ApplicationContext, Resource.Attribute.appIcon))
                        .SetOngoing(false)
                        .SetForegroundServiceBehavior(1)
                        .Build();
                }
                else
                {
                    notification = new Notification.Builder(this, tag)
                        .SetContentTitle(ApplicationConstants.AppName)
                        .SetLargeIcon(Android.Graphics.Drawables.Icon.CreateWithResource(this.ApplicationContext, Resource.Attribute.appIcon))
                        .SetOngoing(false)
                        .Build();
                }
            }
            else
            {
                notification = new Notification.Builder(this)
                    .SetContentTitle(ApplicationConstants.AppName)
                    .SetLargeIcon(Android.Graphics.Drawables.Icon.CreateWithResource(this.ApplicationContext, Resource.Attribute.appIcon))
                    .SetOngoing(false)
                    .Build();
            }

            // API 34 and later pass the connected-device type, matching the Service attribute.
            if ((int)Build.VERSION.SdkInt >= 34)
                StartForeground(NOTIFICATION_ID, notification, Android.Content.PM.ForegroundService.TypeConnectedDevice);
            else
                StartForeground(NOTIFICATION_ID, notification);
        }

        /// <summary>
        /// Removes the notification as the service leaves the foreground; it stays bound until
        /// Release unbinds it.
        /// </summary>
        public void ExecuteStop() => StopForeground(StopForegroundFlags.Remove);
    }

    public class WakeLockServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public event EventHandler<EventArgs> ServiceConnected;
        public event EventHandler<EventArgs> ServiceDisconnected;

        private string Tag { get; }

        public WakeLockServiceConnection(string tag) => Tag = tag;

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // The binder is stored before the event fires, so the handler can reach the service
            // through Binders.
            if (service is WakeLockServiceBinder binder)
                DroidWakeLockService.Binders[Tag] = binder;

            if (ServiceConnected != null)
                ServiceConnected.Invoke(this, EventArgs.Empty);
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // The binder is disposed and forgotten before the event, whose handler then calls
            // Release for the tag.
            if (DroidWakeLockService.Binders.ContainsKey(Tag))
            {
                DroidWakeLockService.Binders[Tag]?.Dispose();
                DroidWakeLockService.Binders.Remove(Tag);
            }

            if (ServiceDisconnected != null)
                ServiceDisconnected.Invoke(this, EventArgs.Empty);
        }
    }

    public class WakeLockServiceBinder : Binder
    {
        public WakeLockService Service { get; }

        public WakeLockServiceBinder(WakeLockService service) => Service = service;
    }
}
