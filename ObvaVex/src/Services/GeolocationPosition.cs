namespace ObvaVex.Services
{
    /// <summary>A position on earth; <see cref="Unknown"/> when none could be had.</summary>
    public class GeolocationPosition
    {
        /// <summary>The position that stands for "not known".</summary>
        public static readonly GeolocationPosition Unknown = new GeolocationPosition(null, null);

        public GeolocationPosition(double? latitude, double? longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double? Latitude { get; }

        public double? Longitude { get; }
    }
}
