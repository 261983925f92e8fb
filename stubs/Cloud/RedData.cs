// Part of the stand-in for the cloud servers: what the Red cloud holds (CloudSettings.RedFile, JSON with these names in
// camelCase): the identity realm, its clients and users, the tenant, the communities with their plants, the gateways
// with their units and the units' channel values, and the gateways built but not yet registered (with their check
// code). What the app registers is added to it, in memory.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Cloud
{
    /// <summary>The Red cloud's data.</summary>
    public class RedData
    {
        public string Realm { get; set; }
        public List<string> Clients { get; set; } = new List<string>();
        public string Tenant { get; set; }

        /// <summary>Lifetime of an access token, seconds.</summary>
        public int AccessLifetime { get; set; } = 300;

        /// <summary>Lifetime of a refresh token, seconds.</summary>
        public int RefreshLifetime { get; set; } = 1800;

        public List<RedUserData> Users { get; set; } = new List<RedUserData>();
        public List<RedCommunityData> Communities { get; set; } = new List<RedCommunityData>();
        public List<RedGatewayData> Gateways { get; set; } = new List<RedGatewayData>();

        /// <summary>Gateways built but not registered: part number, serial number, UUID and check code.</summary>
        public List<RedGatewayData> Stock { get; set; } = new List<RedGatewayData>();

        /// <summary>The invitations sent (plant, community, e-mail, language).</summary>
        public List<JsonObject> Invitations { get; set; } = new List<JsonObject>();

        /// <summary>Every community, the sub-communities too.</summary>
        public IEnumerable<RedCommunityData> AllCommunities => Communities.SelectMany(c => c.WithChildren());

        /// <summary>The community holding the plant <paramref name="code"/>, or null.</summary>
        public RedCommunityData CommunityOf(string code) => AllCommunities.FirstOrDefault(c => c.Plants.Any(p => p.Code == code));
    }

    public class RedUserData
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }

        /// <summary>Roles by client (the token's resource_access).</summary>
        public Dictionary<string, List<string>> Roles { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>The communities the user belongs to (with their sub-communities).</summary>
        public List<string> Communities { get; set; } = new List<string>();
    }

    public class RedCommunityData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<RedCommunityData> Children { get; set; } = new List<RedCommunityData>();
        public List<RedPlantData> Plants { get; set; } = new List<RedPlantData>();

        public IEnumerable<RedCommunityData> WithChildren() => new[] { this }.Concat(Children.SelectMany(c => c.WithChildren()));
    }

    public class RedPlantData
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    public class RedGatewayData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string PartNumber { get; set; }
        public string SerialNumber { get; set; }
        public string Uuid { get; set; }
        public string Ccv { get; set; }

        /// <summary>"0" offline, "1" online, "2" pending.</summary>
        public string ConnectionStatus { get; set; }

        /// <summary>The code of its plant.</summary>
        public string Plant { get; set; }

        public List<RedUnitData> Units { get; set; } = new List<RedUnitData>();
    }

    public class RedUnitData
    {
        public string Id { get; set; }
        public string Description { get; set; }

        /// <summary>ONLINE, OFFLINE, LIFETEST, ALARMS or null.</summary>
        public string Status { get; set; }

        public int? Address { get; set; }
        public string Model { get; set; }
        public string ModelDescription { get; set; }
        public string Port { get; set; }
        public string Protocol { get; set; }
        public string Baudrate { get; set; }
        public string IpAddress { get; set; }

        /// <summary>The values of its channels, by channel code.</summary>
        public Dictionary<string, JsonNode> Values { get; set; } = new Dictionary<string, JsonNode>();

        public bool IsOffline => Status == "OFFLINE" || Status == "LIFETEST";
    }
}
