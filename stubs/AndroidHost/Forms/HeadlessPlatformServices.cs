// Stand-in for the Xamarin.Forms Android platform (Forms.Init on the activity): a headless platform that runs the
// pages without drawing them. Code posted to the main thread runs on the host's UI thread (HostMainThread), animations
// run to their end at once, and the application's property store is a folder under the host's data directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidHost.Forms
{
    /// <summary>
    /// The platform services Xamarin.Forms asks of its platform (<see cref="Device.PlatformServices"/>).
    /// </summary>
    public class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly string storeDirectory;

        /// <summary>
        /// Creates the services; the application's property store goes into <paramref name="storeDirectory"/>.
        /// </summary>
        public HeadlessPlatformServices(string storeDirectory, OSAppTheme requestedTheme)
        {
            this.storeDirectory = storeDirectory;
            RequestedTheme = requestedTheme;
        }

        /// <summary>The platform the pages believe they run on: the Android head this host stands in for.</summary>
        public string RuntimePlatform => Device.Android;

        /// <summary>Whether the calling thread is not the UI thread.</summary>
        public bool IsInvokeRequired => !HostMainThread.IsCurrent;

        /// <summary>The theme the system asks for.</summary>
        public OSAppTheme RequestedTheme { get; }

        /// <summary>Queues <paramref name="action"/> on the UI thread, as Android's main looper does (from the UI thread too).</summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            HostMainThread.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new ImmediateTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>The Android sizes in device-independent units (Micro 10 ... Title 24).</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            HttpResponseMessage response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(storeDirectory);
        }

        /// <summary>No browser here: the request is written to the host log.</summary>
        public void OpenUriAction(Uri uri)
        {
            HostLog.Write($"open uri {uri}");
        }

        /// <summary>Calls <paramref name="callback"/> on the UI thread every <paramref name="interval"/> until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => HostMainThread.Post(() =>
            {
                bool again;
                try
                {
                    again = callback();
                }
                catch (Exception exception)
                {
                    HostLog.Write($"timer callback failed: {exception.Message}");
                    again = false;
                }
                if (again)
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            HostLog.Write("quit application");
        }

        /// <summary>Nothing is drawn, so a native view has no size of its own.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        /// <summary>
        /// A ticker that runs the animations to their end as soon as they start (at most about three minutes of
        /// frames, so a repeating animation does not hold the caller).
        /// </summary>
        private class ImmediateTicker : Ticker
        {
            private const int FrameMillis = 16;
            private const int MaxFrames = 10000;
            private bool enabled;

            protected override void EnableTimer()
            {
                enabled = true;
                for (int frame = 0; enabled && frame < MaxFrames; frame++)
                    SendSignals(FrameMillis);
            }

            protected override void DisableTimer()
            {
                enabled = false;
            }
        }

        /// <summary>
        /// The application's property store: files in one folder.
        /// </summary>
        private class FolderStorage : IIsolatedStorageFile
        {
            private readonly string root;

            public FolderStorage(string root)
            {
                this.root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path)), TimeSpan.Zero));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }

            /// <summary>The full path of <paramref name="path"/>, which must stay inside the store.</summary>
            private string Full(string path)
            {
                string full = Path.GetFullPath(Path.Combine(root, path ?? string.Empty));
                string rootFull = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!full.StartsWith(rootFull, StringComparison.Ordinal) && full + Path.DirectorySeparatorChar != rootFull)
                    throw new UnauthorizedAccessException($"{path} is outside the application store");
                return full;
            }
        }
    }

    /// <summary>
    /// The system resources (the platform's default styles) that <see cref="Application"/> merges under its own.
    /// </summary>
    public class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            foreach (string key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                dictionary[key] = new Style(typeof(Label));
            return dictionary;
        }
    }

    /// <summary>
    /// The screen of the headless device.
    /// </summary>
    public class HeadlessDeviceInfo : DeviceInfo
    {
        private readonly Size scaledSize;

        /// <summary>Creates a screen of <paramref name="scaledSize"/> device-independent units at <paramref name="scalingFactor"/>.</summary>
        public HeadlessDeviceInfo(Size scaledSize, double scalingFactor)
        {
            this.scaledSize = scaledSize;
            ScalingFactor = scalingFactor;
            CurrentOrientation = scaledSize.Width > scaledSize.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(scaledSize.Width * ScalingFactor, scaledSize.Height * ScalingFactor);

        public override Size ScaledScreenSize => scaledSize;

        public override double ScalingFactor { get; }
    }
}
