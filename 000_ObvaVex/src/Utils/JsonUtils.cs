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
    }
}
