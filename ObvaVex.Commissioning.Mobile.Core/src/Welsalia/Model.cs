/*
 * A JSON-bound model record with an id, a code, a main flag and localized descriptions.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    using Newtonsoft.Json;
    using ObvaVex.Commissioning.Mobile.Http;

    public class Model
    {
        /// <summary>
        /// ID alone has a setter, so it can be changed after deserialization while the other
        /// members stay fixed.
        /// </summary>
        public string ID { get; set; }

        public string Code { get; }

        public bool IsMain { get; }

        public Dictionary<string, string> Descriptions { get; }

        /// <summary>
        /// Json.NET binds JSON fields to these constructor parameters by name, so the JSON must use
        /// "ismain" and "descr".
        /// </summary>
        [JsonConstructor]
        public Model(string id, string code, bool ismain, Dictionary<string, string> descr)
        {
            ID = id;
            Code = code;
            IsMain = ismain;
            Descriptions = descr;
        }
    }
}
