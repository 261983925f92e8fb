/*
 * A remote plant deserialized from JSON with descriptions, a time zone and optional coordinates,
 * implementing IRemotePlant.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    using Newtonsoft.Json;
    using ObvaVex.Commissioning.Mobile.Http;

    public class WelsaliaPlant : IRemotePlant
    {
        public Dictionary<string, string> Descriptions { get; }

        public string TimeZone { get; }

        public double ? Latitude { get; }

        public double ? Longitude { get; }

        public string ID { get; }

        /// <summary>
        /// It falls back to ID when there are no descriptions, as WelsaliaDevice does.
        /// </summary>
        public string Name => Descriptions?.FirstOrDefault().Value ?? ID;

        [JsonConstructor]
        public WelsaliaPlant(Dictionary<string, string> descr, string timezone, double? latitude, double? longitude, string id)
        {
            ID = id;
            Descriptions = descr;
            TimeZone = timezone;
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
