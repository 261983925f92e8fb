/*
 * Reads the installed app's version name and build number from the package manager, using the
 * application context so no activity is needed.
 */
using Android.Content;
using AndroidX.Core.Content.PM;

namespace ObvaVex.Commissioning.Mobile.Droid
{
    class DroidAppVersion
    {
        public static string GetVersion()
        {
            var context = Android.App.Application.Context;
            var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            return info.VersionName;
        }

        public static long GetBuild()
        {
            var context = Android.App.Application.Context;
            var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            // API 28 and later expose a long version code; older releases only have the int
            // VersionCode.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 28)
                return PackageInfoCompat.GetLongVersionCode(info);

            return info.VersionCode;
        }
    }
}
