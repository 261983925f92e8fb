using System;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Services;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// <see cref="IGeolocationService"/> over Xamarin.Essentials: the last known position when it is recent, else a new fix.
    /// </summary>
    public class MobileGeolocationService : IGeolocationService
    {
        private static readonly TimeSpan MaximumAge = TimeSpan.FromMinutes(5);

        /// <inheritdoc/>
        public async Task<GeolocationPosition> TryGetPositionAsync(int timeoutMilliseconds = 10000)
        {
            try
            {
                Location location = await Geolocation.GetLastKnownLocationAsync().ConfigureAwait(false);
                if (location == null || DateTimeOffset.UtcNow - location.Timestamp > MaximumAge)
                {
                    using (var cancellation = new CancellationTokenSource(Math.Max(1, timeoutMilliseconds)))
                    {
                        var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromMilliseconds(Math.Max(1, timeoutMilliseconds)));
                        location = await Geolocation.GetLocationAsync(request, cancellation.Token).ConfigureAwait(false) ?? location;
                    }
                }

                return location != null ? new GeolocationPosition(location.Latitude, location.Longitude) : GeolocationPosition.Unknown;
            }
            catch (Exception)
            {
                // no permission, no location service, no fix in time, or not on a device
                return GeolocationPosition.Unknown;
            }
        }
    }
}
