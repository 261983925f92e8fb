/*
 * Builds notification channels with default importance and public lock-screen visibility. The
 * one-argument overload uses the channel id as the visible name as well. The channel is only
 * returned here, not registered.
 */
using Android.App;

namespace ObvaVex.Commissioning.Mobile.Droid.Helpers
{
    public class NotificationHelper
    {
        public static NotificationChannel CreateNotificationChannel(string channelId)
        {
            return CreateNotificationChannel(channelId, channelId);
        }

        public static NotificationChannel CreateNotificationChannel(string channelId, string channelName)
        {
            var notificationChannel = new NotificationChannel(channelId, channelName, NotificationImportance.Default)
            {
                LightColor = 17170459,
                LockscreenVisibility = NotificationVisibility.Public
            };

            return notificationChannel;
        }
    }
}
