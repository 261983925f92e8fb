// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
// The environment variable OBVAVEX_BLE_DEVICES lists the peripherals: "Name=host:port" entries joined by ';',
// e.g. "Controller1=127.0.0.1:4122;Controller2=127.0.0.1:4123". An entry may end in "/hex": the manufacturer data
// that the device advertises (e.g. "Controller1=127.0.0.1:4122/D2040102"); without it none is advertised.
// Unset or empty: the scan finds no device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Plugin.BluetoothLE.StandIn
{
    /// <summary>
    /// The adapter. Its devices are the entries of <see cref="DevicesVariable"/>, read again at each scan round and
    /// look-up; a device keeps its state (name, password) for the life of the process.
    /// </summary>
    internal sealed class StandInAdapter : IAdapter
    {
        /// <summary>The environment variable that lists the devices.</summary>
        internal const string DevicesVariable = "OBVAVEX_BLE_DEVICES";

        /// <summary>How often each device advertises while a scan runs.</summary>
        private static readonly TimeSpan AdvertisingInterval = TimeSpan.FromSeconds(1);

        private readonly Dictionary<string, StandInDevice> devices = new Dictionary<string, StandInDevice>(StringComparer.Ordinal);

        /// <inheritdoc/>
        public IObservable<IScanResult> Scan()
        {
            return Observable.Create<IScanResult>(async (observer, cancellationToken) =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    foreach (var device in GetDevices())
                        observer.OnNext(new StandInScanResult(device));

                    try
                    {
                        await Task.Delay(AdvertisingInterval, cancellationToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            });
        }

        /// <inheritdoc/>
        public IObservable<IDevice> GetKnownDevice(Guid deviceId)
        {
            return Observable.Defer(() =>
            {
                var device = GetDevices().FirstOrDefault(d => d.Uuid == deviceId);
                return device == null ? Observable.Empty<IDevice>() : Observable.Return<IDevice>(device);
            });
        }

        /// <summary>
        /// Reads the setting and returns its devices in order, creating those not seen before.
        /// </summary>
        /// <exception cref="FormatException">An entry is not "Name=host:port" or "Name=host:port/hex".</exception>
        private IReadOnlyList<StandInDevice> GetDevices()
        {
            var result = new List<StandInDevice>();
            var setting = Environment.GetEnvironmentVariable(DevicesVariable);
            if (string.IsNullOrWhiteSpace(setting))
                return result;

            lock (devices)
            {
                foreach (var entry in setting.Split(';'))
                {
                    if (entry.Trim().Length == 0)
                        continue;

                    ParseEntry(entry, out var name, out var host, out var port, out var manufacturerData);
                    if (!devices.TryGetValue(name, out var device))
                        devices[name] = device = new StandInDevice(name);
                    device.SetEndpoint(host, port, manufacturerData);
                    if (!result.Contains(device))
                        result.Add(device);
                }
            }

            return result;
        }

        private static void ParseEntry(string entry, out string name, out string host, out int port, out byte[] manufacturerData)
        {
            FormatException invalid() => new FormatException(
                $"{DevicesVariable}: invalid entry '{entry}' (expected Name=host:port or Name=host:port/hex).");

            int equals = entry.IndexOf('=');
            if (equals <= 0)
                throw invalid();
            name = entry.Substring(0, equals).Trim();
            var address = entry.Substring(equals + 1).Trim();

            manufacturerData = null;
            int slash = address.IndexOf('/');
            if (slash >= 0)
            {
                var hex = address.Substring(slash + 1).Trim();
                address = address.Substring(0, slash).Trim();
                if (hex.Length == 0 || hex.Length % 2 != 0)
                    throw invalid();
                manufacturerData = new byte[hex.Length / 2];
                for (int i = 0; i < manufacturerData.Length; i++)
                {
                    if (!byte.TryParse(hex.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out manufacturerData[i]))
                        throw invalid();
                }
            }

            int colon = address.LastIndexOf(':');
            if (name.Length == 0 || colon <= 0)
                throw invalid();
            host = address.Substring(0, colon).Trim().TrimStart('[').TrimEnd(']');
            if (host.Length == 0
                || !int.TryParse(address.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out port)
                || port < 1 || port > 65535)
                throw invalid();
        }
    }
}
