using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ObvaVex.Utils
{
    /// <summary>
    /// JSON text of objects (through Newtonsoft.Json), as the REST clients send it.
    /// </summary>
    public static class JsonUtils
    {
        /// <summary>
        /// The JSON text of <paramref name="value"/> (property names as declared, nulls included, not indented).
        /// </summary>
        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None);
        }

        /// <summary>The indented JSON text of <paramref name="value"/>, made on the thread pool.</summary>
        public static Task<string> Serialize(object value)
        {
            return Task.Run(() => JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
