// Stand-in for Xamarin.Essentials' Android layer: the phone's position and the place there, from the host's location
// setting; with none set the phone has no position and no place is known.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>The phone's position.</summary>
    public static class Geolocation
    {
        /// <summary>The last position known: the host's, taken now; null when it has none.</summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());

        /// <summary>A new fix: the host's position; null when it has none.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Current());
        }

        private static Location Current()
        {
            string[] setting = Phone.Location;
            if (setting == null || string.IsNullOrWhiteSpace(setting[0]))
                return null;
            string[] position = setting[0].Split(',');
            return new Location(Phone.Number(position[0]), Phone.Number(position[1]), DateTimeOffset.UtcNow);
        }
    }

    /// <summary>What a new fix must be.</summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    /// <summary>How precise a fix is.</summary>
    public enum GeolocationAccuracy
    {
        Default = 0,
        Medium = 3,
    }

    /// <summary>A position.</summary>
    public class Location
    {
        internal Location(double latitude, double longitude, DateTimeOffset timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = timestamp;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public DateTimeOffset Timestamp { get; }
    }

    /// <summary>The places at positions.</summary>
    public static class Geocoding
    {
        /// <summary>
        /// The places at the position: the host's place when the position is the host's (within about 100 m), else none.
        /// </summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var places = new List<Placemark>();
            string[] setting = Phone.Location;
            if (setting != null && setting.Length >= 7)
            {
                string[] position = setting[0].Split(',');
                if (Math.Abs(Phone.Number(position[0]) - latitude) < 0.001 && Math.Abs(Phone.Number(position[1]) - longitude) < 0.001)
                {
                    places.Add(new Placemark
                    {
                        Thoroughfare = setting[1], SubThoroughfare = setting[2], PostalCode = setting[3],
                        Locality = setting[4], SubAdminArea = setting[5], CountryName = setting[6],
                    });
                }
            }
            return Task.FromResult<IEnumerable<Placemark>>(places);
        }
    }

    /// <summary>A place: its address.</summary>
    public class Placemark
    {
        public string Thoroughfare { get; internal set; }

        public string SubThoroughfare { get; internal set; }

        public string PostalCode { get; internal set; }

        public string Locality { get; internal set; }

        public string SubAdminArea { get; internal set; }

        public string CountryName { get; internal set; }
    }
}
