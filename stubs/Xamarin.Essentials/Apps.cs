// Stand-in for Xamarin.Essentials' Android layer: what the phone opens in other apps (a browser, a document viewer,
// the system's settings) and the permissions it grants. There are no other apps here: what is opened is written to
// host.log and kept in the Opened folder of the data directory (the links in links.txt, a copy of each document);
// every permission the app asks for is granted, as the host's permissions service grants Bluetooth's.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>Opens web pages in the browser.</summary>
    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        /// <summary>Opens <paramref name="uri"/>: it is added to Opened/links.txt.</summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            File.AppendAllText(Path.Combine(Phone.Folder("Opened"), "links.txt"), uri.AbsoluteUri + Environment.NewLine);
            Phone.Log($"browser ({launchMode}): {uri.AbsoluteUri}");
            return Task.CompletedTask;
        }
    }

    /// <summary>Where a web page opens.</summary>
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1,
    }

    /// <summary>Opens files in the app the system chooses.</summary>
    public static class Launcher
    {
        /// <summary>Opens the request's file: a copy goes into the Opened folder.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            string path = request?.File?.FullPath ?? throw new ArgumentNullException(nameof(request));
            File.Copy(path, Path.Combine(Phone.Folder("Opened"), Path.GetFileName(path)), true);
            Phone.Log($"open file {path}");
            return Task.CompletedTask;
        }
    }

    /// <summary>A file to open.</summary>
    public class OpenFileRequest
    {
        public ReadOnlyFile File { internal get; set; }
    }

    /// <summary>The app's page in the system's settings.</summary>
    public static class AppInfo
    {
        public static void ShowSettingsUI() => Phone.Log("app settings shown");
    }

    /// <summary>The permissions the app asks the user for.</summary>
    public static class Permissions
    {
        /// <summary>Asks for <typeparamref name="TPermission"/>: the user grants it.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>()
        {
            Phone.Log($"permission {typeof(TPermission).Name} granted");
            return Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera
        {
        }

        public class LocationWhenInUse
        {
        }
    }

    /// <summary>The answer to a permission request.</summary>
    public enum PermissionStatus
    {
        Unknown = 0,
        Granted = 3,
    }
}
