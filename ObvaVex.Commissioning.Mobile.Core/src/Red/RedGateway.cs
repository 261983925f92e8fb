using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Red
{
    /// <summary>
    /// A gateway registered in the Red cloud: the plant it belongs to, its connection status ("0" offline, "1" online,
    /// "2" pending) and how many devices are behind it.
    /// </summary>
    public class RedGateway
    {
        /// <summary>The gateway identifier.</summary>
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        /// <summary>"0" offline, "1" online, "2" pending.</summary>
        [JsonProperty("connectionStatus")]
        public string ConnecionStatus { get; set; }

        [JsonProperty("plant")]
        public RedPlant Plant { get; set; }

        /// <summary>The number of devices behind the gateway.</summary>
        [JsonProperty("devices")]
        public int Devices { get; set; }

        public override string ToString() => Name ?? ID;
    }

    /// <summary>
    /// The plant of a Red gateway.
    /// </summary>
    public class RedPlant
    {
        /// <summary>The plant code.</summary>
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("community")]
        public Community Community { get; set; }
    }

    /// <summary>
    /// The community (group of users) a Red plant belongs to.
    /// </summary>
    public class Community
    {
        /// <summary>The community node identifier.</summary>
        [JsonProperty("node")]
        public string Node { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        public override bool Equals(object obj) => obj is Community other && other.Node == Node;

        public override int GetHashCode() => Node?.GetHashCode() ?? 0;
    }
}
