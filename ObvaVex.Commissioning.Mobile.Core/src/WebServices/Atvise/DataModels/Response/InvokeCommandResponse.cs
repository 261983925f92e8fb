/*
 * Reply model whose result enum is written by name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{

    public class InvokeCommandResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public InvokeCommandResponseResult result { get; set; }
    }
}
