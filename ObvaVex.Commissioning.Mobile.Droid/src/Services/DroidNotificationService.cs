/*
 * Posts local notifications in pairs: the item itself and a group-summary notification. The
 * summary is tagged with the channel name and uses channelId as its id. Both notifications open
 * the activity class of the given context. On Android O and later the channel is created first and
 * both builders bind to it; older versions use the deprecated builder without a channel. The
 * instance methods forward to the static Native methods using the current activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using ObvaVex.Commissioning.Mobile.Droid.Services.Broadcast;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using IoC = ObvaVex.IoC;
using ObvaVex.Commissioning.Mobile.Services.Events;
using ObvaVex.Core.Logging;
using System.Collections.Generic;
using ObvaVex.Core;
using Xamarin.Essentials;
using System.Reactive.Subjects;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidNotificationService : INotificationService
    {
        /// <summary>
        /// args must not be null, because both keys are looked up with ContainsKey.
        /// </summary>
        public void Notify(string title, string description, int id, int channelId, string channelName, string channelShortDescription, Dictionary<string, string> args)
        {
            NativeNotify( Platform.CurrentActivity, title, description, id, channelId, channelName, channelShortDescription, args);
        }

        public static void NativeNotify(Context context, string title, string description, int id, int channelId, string channelName, string channelShortDescription, Dictionary<string, string> args)
        {
            // Both intents target context.GetType(), so tapping either notification opens that
            // same activity class.
            Intent openPageIntent = new Intent(context, context.GetType());
            Intent channelIntent = new Intent(context, context.GetType());
            // With a landing page, both intents get the "ShowPageAction" action and the page
            // extra. The notification id extra goes only to the item's intent.
            if (args.ContainsKey("NotificationLandingPageKey"))
            {
                openPageIntent.SetAction("ShowPageAction");
                openPageIntent.PutExtra("com.pribero.rootpage", args["NotificationLandingPageKey"]);

                channelIntent.SetAction("ShowPageAction");
                channelIntent.PutExtra("com.pribero.rootpage", args["NotificationLandingPageKey"]);
            }
            if (args.ContainsKey("NotificationIDKey"))
            {
                openPageIntent.PutExtra("NotificationIDKey", args["NotificationIDKey"]);
            }
            // The request codes id and channelId keep the two PendingIntents apart. A later
            // notification with the same id reuses the existing PendingIntent, since matching
            // ignores extras.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, id, openPageIntent, PendingIntentFlags.Immutable);
            PendingIntent channelPendingIntent = PendingIntent.GetActivity(context, channelId, channelIntent, PendingIntentFlags.Immutable);
            var manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            Notification.Builder notificationBuilder, channelNotificationBuilder;
            Notification notification, channelInofNotification;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                if (manager != null)
                {
                    // The channel is created on every call. Creating an existing channel again
                    // does not reset it.
                    manager.CreateNotificationChannel(NotificationHelper.CreateNotificationChannel(channelName));
                }
                // channelName serves as both the channel id and the group key below.
                notificationBuilder = new Notification.Builder(context, channelName);
                channelNotificationBuilder = new Notification.Builder(context, channelName);
            }
            else
#pragma warning disable CS0618
            {
                notificationBuilder = new Notification.Builder(context);
                channelNotificationBuilder = new Notification.Builder(context);
            }
#pragma warning restore CS0618

            notification = notificationBuilder.SetContentIntent(pendingIntent)
               .SetSmallIcon(Resource.Drawable.ic_notification)
               .SetContentTitle(title)
               .SetContentText(description)
               .SetAutoCancel(true)
               .SetOngoing(false)
               .SetGroup(channelName)
               .Build();

            // The summary shares the item's group and is flagged as the summary, so items with the
            // same channelName are bundled under it.
            channelInofNotification = channelNotificationBuilder.SetContentIntent(channelPendingIntent)
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .SetSubText(channelShortDescription)
                .SetAutoCancel(true)
                .SetOngoing(false)
                .SetGroup(channelName)
                .SetGroupSummary(true)
                .Build();

            manager?.Notify(id, notification);

            // The summary is keyed by tag channelName and id channelId, while the item has no tag.
            // The two never collide, even when id equals channelId.
            manager?.Notify(channelName, channelId, channelInofNotification);
        }

        public void Cancel(int id)
        {
            NativeCancel(Platform.CurrentActivity, id);
        }

        /// <summary>
        /// Cancels only the untagged notification with this id, so the tagged group summary stays
        /// posted.
        /// </summary>
        public static void NativeCancel(Context context, int id)
        {
            var manager = context.GetSystemService(Context.NotificationService) as NotificationManager;
            manager.Cancel(id);
        }
    }
}
