using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Red
{
    /// <summary>
    /// The value of one channel of a device, as the Red cloud reads it (null when the device has none).
    /// </summary>
    public class RedValue
    {
        /// <summary>The channel code.</summary>
        public string Code { get; }

        /// <summary>The value (a number, a boolean or a text).</summary>
        public object Value { get; }

        [JsonConstructor]
        public RedValue(string code, object value)
        {
            Code = code;
            Value = value;
        }
    }
}
