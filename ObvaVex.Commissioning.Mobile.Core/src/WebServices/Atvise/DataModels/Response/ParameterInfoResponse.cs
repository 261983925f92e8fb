/*
 * Reply model with an enum result, written by name through StringEnumConverter, and an
 * accompanying value string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class ParameterInfoResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ParameterInfoResponseResult result{get;set;}
        public string value { get; set; }
    }
}
