/*
 * Declares one runtime Android permission, posting notifications, so Xamarin.Essentials permission
 * checks and requests can target it.
 */
using Android;
using static Xamarin.Essentials.Permissions;

namespace ObvaVex.Commissioning.Mobile
{
    public class NotificationPermission : BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
            new[]
        {
            (Manifest.Permission.PostNotifications, true)
        };
    }
}
