using System.Net;
using System.Xml.Serialization;

using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class OpenDisplayService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
			OpenDisplayDAL req = new OpenDisplayDAL();

			// Get data in a Atvise compatible format
			OpenDisplayRequest re = req.ReadAtviseRequestData(request);

			AtviseManager mng = ObvaVex.IoC.Instance.Resolve<AtviseManager>();
			mng.NotifyOpenDisplayRequested(re);
			mng.AddDisplayToStack(re.displayName);

			OpenDisplayResponse resp = new OpenDisplayResponse();
			resp.result = NavigateToResponseResult.shown;

			// Set response data
			return resp;
		}
	}
}
