/*
 * Returns parameters of MobileWorkspace.Current.ActiveProfile as CSV rows. A request with no body
 * and no query string lists every parameter. Otherwise the POST body or the GET query is split
 * into name=value pairs, and each recognized pair appends matching rows in request order. The keys
 * "name", "id" and "all" select a parameter by name, select one by its name-hash id, or append all
 * parameters.
 */
using System;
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
    public class GetVarService : IPriberoCGIResponseService
    {
        private const string VALUE_SEPARATOR = "=";
        private const string NAME = "name";
        private const string ID = "id";
        private const string ALL = "all";

        public void ComposePriberoCGIResponse(HttpListenerContext context)
        {
            var response = new GetVarResponse();
            var responseList = new List<GetVarResult>();

            // Both conditions must hold. A GET with a query, or a POST with a body, takes the
            // pair-parsing path instead.
            if ((context.Request.ContentLength64 == 0 && context.Request.QueryString.Count == 0))
            {
                foreach (var parameter in MobileWorkspace.Current.ActiveProfile.Parameters)
                {
                    responseList.Add(new GetVarResult(parameter));
                }
            }
            else
            {
                var requestBody = string.Empty;
                // The body is decoded with Encoding.Default. A method other than POST or GET
                // leaves requestBody empty, so no pairs match and the CSV has no rows.
                if (context.Request.HttpMethod == "POST")
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.Default))
                    {
                        requestBody = reader.ReadToEnd();
                    }
                }
                if (context.Request.HttpMethod == "GET")
                {
                    // If RawUrl has no '?', Split returns the whole URL as one piece, and that
                    // piece is skipped unless it contains '='.
                    requestBody = context.Request.RawUrl.Split('?').Last();
                }
                foreach (var requestParam in requestBody.Split('&'))
                {
                    // The key is the text before the first '='. The switch compares it
                    // case-sensitively and without URL decoding, so "Name=x" is ignored.
                    if (requestParam.IndexOf(VALUE_SEPARATOR) < 0)
                    {
                        continue;
                    }
                    ProfileParameter parameter = null;
                    switch (requestParam.Substring(0, requestParam.IndexOf(VALUE_SEPARATOR)))
                    {
                        case NAME:
                            // Only the name value is URL-decoded, so "name=Max%20Speed" looks up
                            // "Max Speed". The id and all values are parsed as they arrive.
                            MobileWorkspace.Current.ActiveProfile.TryGetParameter(WebUtility.UrlDecode(requestParam.Substring(requestParam.IndexOf(VALUE_SEPARATOR) + 1)), out parameter);
                            break;
                        case ID:
                            {
                                int id = -1;
                                if (int.TryParse(requestParam.Substring(requestParam.IndexOf(VALUE_SEPARATOR) + 1), out id))
                                {
                                    // Matches against the name-hash id from PriberoCGIUtilities.
                                    // If two names share a hash, the first parameter in profile
                                    // order wins.
                                    parameter = MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(param => 
                                        PriberoCGIUtilities.GetParameterGeneratedId(param) == id);
                                }
                            }
                            break;
                        case ALL:
                            {
                                int all = -1;
                                // Only the value 1 expands to every parameter, and those rows are
                                // appended here directly. "all=0" or "all=yes" adds nothing. Rows
                                // are never deduplicated, so "all=1&name=X" lists X twice.
                                if (int.TryParse(requestParam.Substring(requestParam.IndexOf(VALUE_SEPARATOR) + 1), out all) && all == 1)
                                {
                                    foreach (var paramItem in MobileWorkspace.Current.ActiveProfile.Parameters)
                                    {
                                        responseList.Add(new GetVarResult(paramItem));
                                    }
                                }
                            }
                            break;
                    }

                    if (parameter != null)
                    {
                        responseList.Add(new GetVarResult(parameter));
                    }
                }
            }

            response.result = responseList;

            context.Response.ContentType = WebServicesConstants.CSV_CONTENT_TYPE;
            context.Response.ContentEncoding = Encoding.UTF8;
            response.result.ToCsv(context.Response.OutputStream);
        }
    }
}
