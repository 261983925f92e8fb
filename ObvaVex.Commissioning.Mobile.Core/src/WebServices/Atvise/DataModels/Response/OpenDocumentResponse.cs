/*
 * Reply model with an enum result, written by name through StringEnumConverter, and an
 * accompanying value string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class OpenDocumentResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public OpenDocumentResponseResult result { get; set; }
        public string value { get; set; }
    }
}
