using System.Threading.Tasks;

namespace ObvaVex.Services
{
    /// <summary>Tells where the device is.</summary>
    public interface IGeolocationService
    {
        /// <summary>
        /// The position of the device, or <see cref="GeolocationPosition.Unknown"/> when it cannot be had within
        /// <paramref name="timeoutMilliseconds"/> (no permission, no fix, no location service).
        /// </summary>
        Task<GeolocationPosition> TryGetPositionAsync(int timeoutMilliseconds = 10000);
    }
}
