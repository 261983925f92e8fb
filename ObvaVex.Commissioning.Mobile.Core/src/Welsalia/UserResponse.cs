/*
 * A JSON-bound user record holding identity, languages, a profile number, groups and per-profile
 * string lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class UserResponse
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Langs { get; set; }
        public int Profile { get; set; }
        public string[] Group { get; set; }
        /// <summary>
        /// Typed as object, so Json.NET keeps whatever JSON shape arrives, such as a JObject, an
        /// array or a primitive.
        /// </summary>
        public object Groupview { get; set; }
        public Dictionary<string, string[]> Profiles { get; set; }

        /// <summary>
        /// Json.NET matches these constructor parameters to JSON fields by name, and the public
        /// setters still allow later changes.
        /// </summary>
        [JsonConstructor]
        public UserResponse(string id, string name, string surname, string langs,
            int profile, string[] group, object groupview,
            Dictionary<string, string[]> profiles)
        {
            this.Id = id;
            this.Name = name;
            this.Surname = surname;
            this.Langs = langs;
            this.Profile = profile;
            this.Group = group;
            this.Groupview = groupview;
            this.Profiles = profiles;
        }
    }
}
