/*
 * JSON reply for a multistate parameter edit, with its enum result carried as a name string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
	public class EditMultistateParameterResponse
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public EditMultistateParameterResponseResult result { get; set; }
	}
}
