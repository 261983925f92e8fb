using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    /// <summary>
    /// Writes retrieved logs (a <see cref="CloudLogsInfo"/>) as JSON for the cloud's log queue: UTF-8 without BOM,
    /// enums by name, nulls left out.
    /// </summary>
    public static class LogSerializer
    {
        private static JsonSerializerSettings CreateSettings(bool indented)
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = indented ? Formatting.Indented : Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
            settings.Converters.Add(new StringEnumConverter());
            return settings;
        }

        /// <summary>Writes <paramref name="logs"/> as JSON to <paramref name="path"/>, replacing the file.</summary>
        public static void ToJson(CloudLogsInfo logs, string path, bool indented)
        {
            string json = JsonConvert.SerializeObject(logs, CreateSettings(indented));
            File.WriteAllText(path, json, new UTF8Encoding(false));
        }
    }
}
