/*
 * Applies a batch write in which address i is paired with value i, and returns one result per
 * address in order. For a known parameter, a BOOL value is first converted by AtviseValueConverter
 * and then written as text through the workspace. Any exception sets error 1 and a message on that
 * address's result, and the loop carries on with the rest.
 */
using System.Collections.Generic;
using System.Net;

using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;

using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.ViewModels;

using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class WriteService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
			WriteRequestDAL req = new WriteRequestDAL();

			// Get data in a Atvise compatible format
			WriteRequest re = req.ReadAtviseRequestData(request);
			WriteResponse resp = new WriteResponse();
			List<WriteResult> resultValues = new List<WriteResult>();

			// Build response
			if (re.address != null)
			{
				for (int i = 0; i < re.address.Length; ++i)
				{
					var parameterName = AtviseUtilities.GetParameterTrimmedName(re.address[i]);

					WriteResult resultValue = new WriteResult();
					resultValues.Add(resultValue);
					 
					try
					{
						// If the value list is shorter than the address list, or null, this
						// throws, and that address gets error 1.
						object value = re.value[i];
						// For an unknown parameter nothing is written, and error stays at its
						// initial value.
						if (MobileWorkspace.Current.ActiveProfile.TryGetParameter(parameterName, out ProfileParameter parameter))
						{
							// Checks for exact equality with BOOL, whereas ReadService uses
							// MatchWith.
							if (parameter.DataKind == DataKind.BOOL)
							{
								value = AtviseValueConverter.ConvertAtviseBoolValue(value);
							}

							// A null value throws at ToString and is reported as error 1.
							MobileWorkspace.Current.SetParameterValue(parameter, value.ToString());
	                        resultValue.error = 0;
                        }
                    }
                    catch
					{
						resultValue.error = 1;
						resultValue.errorstring = "Unable to write variable value";
					}
				}
			}

			//Set response data
			resp.result = resultValues.ToArray();
			return resp;
		}
	}
}
