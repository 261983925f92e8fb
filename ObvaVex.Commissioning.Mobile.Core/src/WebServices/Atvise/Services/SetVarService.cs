using System.Net;

using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class SetVarService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
			SetVarRequestDAL req = new SetVarRequestDAL();

			// Get data in a Atvise compatible format
			SetVarRequest re = req.ReadAtviseRequestData(request);

			// Set response data
			var resp = new SetVarResponse
			{
				result = SetVar(re)
			};

			// Set response data
			return resp;
		}

		protected bool SetVar(SetVarRequest request)
		{
			if (string.IsNullOrWhiteSpace(request.varName))
				return false;

			MobileWorkspace.Current.AtviseVars[request.varName] = request.varValue;

			return true;
		}
    }
}
