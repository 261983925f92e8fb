/*
 * Acknowledges a subscription by checking each address against the active profile. It returns one
 * result per address, in request order: error 0 for a known trimmed name and 301 for an unknown
 * one. Nothing is stored for later updates. A null address list gives an empty result array.
 */
using System.Collections.Generic;
using System.Net;

using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;

using ObvaVex.Commissioning.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class SubscribedataService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
			SubscribedataRequestDAL req = new SubscribedataRequestDAL();

			// Get data in a Atvise compatible format
			SubscribedataRequest re = req.ReadAtviseRequestData(request);
			SubscribedataResponse resp = new SubscribedataResponse();
			List<SubscribedataResponseResult> resultValues = new List<SubscribedataResponseResult>();

			//Build response
			if (re.address != null)
			{
				for (int i = 0; i < re.address.Length; ++i)
				{
					var parameterName = AtviseUtilities.GetParameterTrimmedName(re.address[i]);

					SubscribedataResponseResult resultValue = new SubscribedataResponseResult();
					// Added before its error is set, so result i always matches address i.
					resultValues.Add(resultValue);

					if (MobileWorkspace.Current.ActiveProfile.TryGetParameter(parameterName, out ProfileParameter parameter))
					{
						resultValue.error = 0;
					}
					else resultValue.error = 301;
				}
			}

			//Set response data
			resp.result = resultValues.ToArray();
			return resp;
		}
	}
}
