/*
 * Reply model for opening a display; it reuses NavigateToResponseResult, written by name through
 * StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class OpenDisplayResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public NavigateToResponseResult result { get; set; }
    }
}
