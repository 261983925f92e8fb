/*
 * Applies set-variable requests to the active profile of MobileWorkspace.Current. Name=value pairs
 * are read from a POST body or a GET query string, URL-decoded and written to the matching
 * parameters. The reply has one CSV row per parameter found. A value that the parameter rejects is
 * rolled back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.Services
{
    public class SetVarService : IPriberoCGIResponseService
    {
        private const string ERROR = "Error";
        private const string VALUE_SEPARATOR = "=";

        public void ComposePriberoCGIResponse(HttpListenerContext context)
        {
            var response = new SetVarResponse();
            var responseList = new List<SetVarResult>();

            var requestBody = string.Empty;
            // Any other HTTP method leaves the body empty. An empty body splits into one empty
            // pair with no '=', which is skipped, so the CSV has no rows.
            if (context.Request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    requestBody = reader.ReadToEnd();
                }
            }
            if (context.Request.HttpMethod == "GET")
            {
                requestBody = context.Request.RawUrl.Split('?').Last();
            }
            foreach (var requestParam in requestBody.Split('&'))
            {
                SetVarResult result;
                // Only the first '=' splits a pair, so "a=b=c" sets a to "b=c".
                var separatorIndex = requestParam.IndexOf(VALUE_SEPARATOR);
                if (separatorIndex < 0)
                {
                    continue;
                }
                var name = WebUtility.UrlDecode(requestParam.Substring(0, separatorIndex));
                var value = WebUtility.UrlDecode(requestParam.Substring(separatorIndex + 1));
                // A name that is not found but parses as an integer is matched on generated id,
                // e.g. "12=5" targets the parameter whose generated id is 12. Pairs that match
                // nothing add no row.
                if (!MobileWorkspace.Current.ActiveProfile.TryGetParameter(name, out ProfileParameter parameter))
                {
                    int id = -1;
                    if (int.TryParse(name, out id))
                    {
                        parameter = MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(param =>
                            PriberoCGIUtilities.GetParameterGeneratedId(param) == id);
                    }
                }
                if (parameter != null)
                {
                    var setValueSuccess = 1;
                    if (!parameter.ReadOnly)
                    {
                        string parameterValue = parameter.Value;
                        parameter.Value = value;
                        // The value is assigned first and then checked by the parameter's own
                        // validation. On an error the old value is restored and the row's status
                        // becomes Error. Read-only parameters are left unchanged and still get a
                        // row.
                        if (!string.IsNullOrWhiteSpace(parameter.GetPropertyError(nameof(parameter.Value))))
                        {
                            parameter.Value = parameterValue;
                            setValueSuccess = 0;
                        }
                        else
                        {
                            parameter.UpdateWatchValue();
                        }
                    }

                    result = new SetVarResult(parameter);
                    if (setValueSuccess == 0)
                    {
                        result.status = ERROR;
                    }

                    responseList.Add(result);
                }
            }

            response.result = responseList;

            context.Response.ContentType = WebServicesConstants.CSV_CONTENT_TYPE;
            context.Response.ContentEncoding = Encoding.UTF8;
            response.result.ToCsv(context.Response.OutputStream);
        }
    }
}
