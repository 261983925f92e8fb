/*
 * Json.NET converter that stores a DateTime as milliseconds since DateAndTime.MinValue. Reading
 * parses the token's string as a long and adds it to that base; writing subtracts the base and
 * writes a long.
 */
using System;
using ObvaVex.Targeting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters
{
    public class AtviseDateConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(DateTime));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Expects a string token: a numeric JSON token makes this cast throw, and non-numeric
            // text makes the parse throw.
            long val = long.Parse((string)reader.Value);
            DateTime date = DateAndTime.MinValue;
            DateTime convertedDate = date.AddMilliseconds(val);

            return convertedDate;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast to long drops any fractional milliseconds.
            JToken token = JToken.FromObject((long)((DateTime)value).Subtract( DateAndTime.MinValue).TotalMilliseconds);
            token.WriteTo(writer);
        }
    }
}
