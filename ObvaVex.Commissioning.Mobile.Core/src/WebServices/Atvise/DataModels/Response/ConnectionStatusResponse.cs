/*
 * JSON reply holding one boolean result for a connection-status query.
 */
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
	public class ConnectionStatusResponse
	{
		public bool result { get; set; }
	}
}
