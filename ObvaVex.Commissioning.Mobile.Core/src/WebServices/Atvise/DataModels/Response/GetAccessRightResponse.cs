/*
 * JSON reply holding one boolean result for an access-right query.
 */
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
	public class GetAccessRightResponse
	{
		public bool result { get; set; }
	}
}
