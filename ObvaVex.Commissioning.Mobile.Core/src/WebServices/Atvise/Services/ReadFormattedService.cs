/*
 * Serves a formatted read of a single address. It trims the address to a parameter name, looks it
 * up in the active profile and returns its multistate value and unit symbol. The response and the
 * inner result both start out failed: error 1, status Bad, empty strings and the current UTC time.
 * They switch to success only when the parameter exists, so a null address or an unknown name
 * returns those defaults.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class ReadFormattedService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
			ReadFormattedRequestDAL req = new ReadFormattedRequestDAL();

			// Set response data
			var response = new ReadFormattedResponse() { error = 1 };

			// Get data in a Atvise compatible format
			ReadFormattedRequest re = req.ReadAtviseRequestData(request);
			var resultValue = new ReadFormattedResult() { timestamp = DateTime.UtcNow, error = 1, status = ReadStatus.Bad, value = String.Empty, uom = String.Empty };

			if (re.address != null)
            {
                string parameterName = AtviseUtilities.GetParameterTrimmedName(re.address);
                
                if (MobileWorkspace.Current.ActiveProfile.TryGetParameter(parameterName, out ProfileParameter parameter))
                {
                    // Reports the multistate value, whereas ReadService returns the raw Value.
                    resultValue.value = parameter.MultistateValue;
                    resultValue.uom = parameter.UoMSymbol;
                    resultValue.error = 0;
                    resultValue.status = ReadStatus.Good;

                    // Clears the outer error together with the inner one, so the two always agree.
                    response.error = 0;
                }
            }

            response.result = resultValue;
			return response;
		}
	}
}
