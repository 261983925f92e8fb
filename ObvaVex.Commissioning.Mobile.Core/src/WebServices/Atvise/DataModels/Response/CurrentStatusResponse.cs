/*
 * JSON reply whose enum result is read and written as the member's name, not its number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
	public class CurrentStatusResponse
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public CurrentStatusResult result { get; set; }
	}
}
