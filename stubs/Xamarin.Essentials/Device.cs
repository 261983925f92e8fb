// Stand-in for Xamarin.Essentials' Android layer: the device (an Android phone, or a tablet when the host says so),
// its display and its network connections (this machine's network stands for the phone's Wi-Fi; there is no
// cellular network).
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    /// <summary>What the device is.</summary>
    public static class DeviceInfo
    {
        /// <summary>The operating system: Android.</summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>The kind of device: a tablet if the host runs as one, else a phone.</summary>
        public static DeviceIdiom Idiom => Phone.Tablet ? DeviceIdiom.Tablet : DeviceIdiom.Phone;
    }

    /// <summary>An operating system.</summary>
    public readonly struct DevicePlatform
    {
        private readonly string name;

        private DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.name == right.name;

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left.name != right.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && other == this;

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;
    }

    /// <summary>A kind of device.</summary>
    public readonly struct DeviceIdiom
    {
        private readonly string name;

        private DeviceIdiom(string name) => this.name = name;

        internal static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        internal static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public override string ToString() => name ?? string.Empty;
    }

    /// <summary>The device's screen.</summary>
    public static class DeviceDisplay
    {
        /// <summary>The screen as it is now: its orientation is the one of the host's screen (Xamarin.Forms' device info).</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Forms.Device.Info.CurrentOrientation.IsLandscape() ? DisplayOrientation.Landscape : DisplayOrientation.Portrait);
    }

    /// <summary>The state of a screen.</summary>
    public readonly struct DisplayInfo
    {
        internal DisplayInfo(DisplayOrientation orientation) => Orientation = orientation;

        public DisplayOrientation Orientation { get; }
    }

    /// <summary>How a screen is held.</summary>
    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2,
    }

    /// <summary>The network connections of the device.</summary>
    public static class Connectivity
    {
        /// <summary>The kinds of connection available: Wi-Fi when this machine has a network interface up besides loopback.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            NetworkInterface.GetAllNetworkInterfaces().Any(item => item.OperationalStatus == OperationalStatus.Up
                && item.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? new[] { ConnectionProfile.WiFi }
                : new ConnectionProfile[0];
    }

    /// <summary>A kind of network connection.</summary>
    public enum ConnectionProfile
    {
        Unknown = 0,
        Cellular = 2,
        WiFi = 4,
    }
}
