/*
 * Reply model serialized with Newtonsoft.Json. The result is written as the enum member's name
 * through StringEnumConverter, the date goes through AtviseDateConverter, and status is a plain
 * string.
 */
using System;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class GetLastCommunicationStatusResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public CurrentStatusResult result { get; set; }

        [JsonConverter(typeof(AtviseDateConverter))]
        public DateTime date { get; set; }

        public string status { get; set; }
    }
}
