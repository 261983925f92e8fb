/*
 * One formatted read result. value and timestamp are serialized through AtviseValueConverter and
 * AtviseDateConverter instead of Newtonsoft.Json's defaults, while uom, status and error sit
 * alongside them with no converter attribute.
 */
using System;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class ReadFormattedResult
    {
        [JsonConverter(typeof(AtviseValueConverter))]
        public object value { get; set; }

        public string uom { get; set; }

        [JsonConverter(typeof(AtviseDateConverter))]
        public DateTime timestamp { get; set; }

        public ReadStatus status { get; set; }
        public int error { get; set; }
    }
}
