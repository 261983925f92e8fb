/*
 * Serves a batch read and returns one result per address, in request order. Each result is marked
 * Good with error 0 and the current UTC time, even when the parameter is not in the profile; a
 * missing parameter just gets value 0. Date and time-of-day values are replaced by formatted text,
 * booleans by the typed flag, and a nonempty description is copied. A null address list gives an
 * empty array.
 */
using System;
using System.Collections.Generic;
using System.Net;

using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using ObvaVex.Commissioning.BusinessModels;

using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class ReadService : IAtviseResponseService
	{
		/// <summary>
		/// Gets an Atvise compatible response based od the specified request
		/// </summary>
		public object ComposeAtviseResponse(HttpListenerRequest request) 
		{
			ReadRequestDAL req = new ReadRequestDAL();

            // Get data in a Atvise compatible format
            ReadRequest re = req.ReadAtviseRequestData(request);
			ReadResponse resp = new ReadResponse();
			List<ReadResult> resultValues = new List<ReadResult>();

			// Build response
			if (re.address != null)
			{
				foreach (var address in re.address)
				{
					string parameterName = AtviseUtilities.GetParameterTrimmedName(address);

					ReadResult resultValue = new ReadResult
					{
						status = ReadStatus.Good,
						error = 0,
						timestamp = DateTime.UtcNow
					};
					// Added before it is filled in, so result i always matches address i.
					resultValues.Add(resultValue);
					 
					if (MobileWorkspace.Current.ActiveProfile.TryGetParameter(parameterName, out ProfileParameter parameter))
					{
						resultValue.value = parameter.Value;

						// Formats with the UI culture's short time pattern; under en-US "h:mm tt"
						// this gives e.g. "3:05 PM".
						if (parameter.DataKind.MatchWith(DataKind.DATE) || parameter.DataKind.MatchWith(DataKind.TOD))
						{
							// Force multi-state interpretation of date/tod data (avoid showing 01.01.1900 on client)
							resultValue.value = parameter.ValueUnion.Value.DATE.ToString(System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortTimePattern);
						}

						// Uses the typed flag only when the union holds a value; otherwise Value
						// from above is kept.
						if (parameter.DataKind.MatchWith(DataKind.BOOL))
						{
							if (parameter.ValueUnion.HasValue)
							{
								resultValue.value = parameter.ValueUnion.Value.BOOL;
							}
						}

						// Copies only a nonempty description; otherwise the description field is
						// left unset.
						if (!string.IsNullOrEmpty(parameter.Description) && parameter.Description != null)
						{
							resultValue.description = parameter.Description;
						}
					}
					else
					{
						// An unknown address still reports Good with value 0.
						resultValue.value = 0;
					}
                }
            }

            resp.result = resultValues.ToArray();
			return resp;
		}
	}
}
