/*
 * Answers a query for one attribute of one parameter. It trims the name, looks the parameter up in
 * the active profile and returns the attribute chosen by paramInfo as text. The result starts as
 * notFoundInfo and becomes found only when a value string was produced.
 */
using System.Net;

using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using ObvaVex.Commissioning.Mobile.Services;

using ObvaVex.Commissioning.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class ParameterInfoService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
			ParameterInfoDAL req = new ParameterInfoDAL();

			// Get data in a Atvise compatible format
			ParameterInfoRequest re = req.ReadAtviseRequestData(request);

			// Set response data
			ParameterInfoResponse resp = new ParameterInfoResponse();
			resp.result = ParameterInfoResponseResult.notFoundInfo;
			
			string parameterName = AtviseUtilities.GetParameterTrimmedName(re.paramName);
			// The return value is ignored; the ?. accesses below turn a missing parameter into a
			// null value.
			MobileWorkspace.Current.ActiveProfile.TryGetParameter(parameterName, out ProfileParameter parameter);
			
			// An unrecognized paramInfo keyword matches no case, so value stays null and
			// notFoundInfo is returned.
			switch (re.paramInfo)
			{
				case "acronym":
					resp.value = parameter?.Name;
					break;
				case "dataType":
					resp.value = parameter?.DataKind.ToString();
					break;
				case "value":
					resp.value = parameter?.Value;
					break;
				case "isReadOnly":
					resp.value = parameter?.ReadOnly.ToString();
					break;
				case "defValue":
					resp.value = parameter?.DefaultValue;
					break;
				case "uomSymbol":
					resp.value = parameter?.UoMSymbol;
					break;
				case "descr":
					resp.value = parameter?.Description;
					break;
				case "min":
					// Invariant culture keeps the decimal point fixed whatever the UI language,
					// e.g. "0.5", never "0,5".
					resp.value = parameter?.Min?.Value?.ToString(System.Globalization.CultureInfo.InvariantCulture);
					break;
				case "max":
					resp.value = parameter?.Max?.Value?.ToString(System.Globalization.CultureInfo.InvariantCulture);
					break;
				case "isDirty":
					resp.value = parameter?.IsModified.ToString();
					break;
				case "isVisible":
					// Always produces "True" or "False", so this key is reported as found even for
					// an unknown parameter.
					resp.value = (parameter != null).ToString();
					break;
			}
			
			if (resp.value != null)
			{
				resp.result = ParameterInfoResponseResult.found;
			}

			return resp;
		}
	}
}
