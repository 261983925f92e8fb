/*
 * JSON reply for a parameter edit, with its enum result carried as a name string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
	public class EditParameterResponse
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public EditParameterResponseResult result { get; set; }
	}
}
