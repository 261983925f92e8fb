/*
 * Json.NET converter for values of any type. Objects and arrays are returned as loaded JTokens,
 * null stays null, and scalars whose text is "0" or "1" become false or true. Any other scalar
 * passes through unchanged, and writing serializes through JToken.FromObject.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters
{
    public class AtviseValueConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts every type, so it applies to any property it is attached to.
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                return JToken.Load(reader);

            return reader.Value == null ? null : ConvertAtviseBoolValue(reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JToken.FromObject(value).WriteTo(writer);
        }

        /// <summary>
        /// Converts a string 0 -> false and 1 -> true.
        /// </summary>
        /// <param name="data">String data to convert.</param>
        /// <returns>Object converted to correct bool value.</returns>
        public static object ConvertAtviseBoolValue(object data)
        {
            // The test compares text, so both the integer 0 and the string "0" become false, while
            // "2" or "yes" are returned unchanged.
            if (data.ToString() == "0")
                return false;

            if (data.ToString() == "1")
                return true;

            return data;
        }
    }
}
