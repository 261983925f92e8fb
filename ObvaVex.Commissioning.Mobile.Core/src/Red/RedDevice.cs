using Newtonsoft.Json;
using ObvaVex.Commissioning.Mobile.Http;

namespace ObvaVex.Commissioning.Mobile.Red
{
    /// <summary>
    /// A device (unit) behind a Red gateway. Status is "ONLINE", "OFFLINE", "LIFETEST", "ALARMS" or null when unknown.
    /// </summary>
    public class RedDevice : IRemoteDevice
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>The field address of the unit.</summary>
        [JsonProperty("address")]
        public int? DeviceAddress { get; set; }

        [JsonProperty("modelDescription")]
        public string DeviceModelDescription { get; set; }

        [JsonProperty("image")]
        public RedDeviceImage DeviceImage { get; set; }

        [JsonIgnore]
        public string Name => Description ?? ID;

        [JsonIgnore]
        public bool IsOffline => Status == "OFFLINE" || Status == "LIFETEST";
    }

    /// <summary>
    /// The picture of a device model.
    /// </summary>
    public class RedDeviceImage
    {
        /// <summary>The image, base64.</summary>
        [JsonProperty("bytes")]
        public string DeviceImageBytes { get; set; }
    }
}
