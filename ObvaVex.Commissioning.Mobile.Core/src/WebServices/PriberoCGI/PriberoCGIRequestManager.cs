/*
 * Routes each HttpListener request to one of four response services by looking for a fixed
 * substring in the URL path. The checks run in the order setvar, getvar, alarms, getlogids, and
 * the first match wins. Each request gets a new service instance, so no state is shared between
 * requests. It returns true once the service has written the response, and false when no substring
 * matched, in which case the request is left untouched.
 */
using System.Net;
using ObvaVex.Components.Entities;
using ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Contracts;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI
{
    public class PriberoCGIRequestManager : DisposableEntity, IRequestManager
    {
        public bool ManageRequest(HttpListenerContext context)
        {
            IPriberoCGIResponseService responseService = null;

            // Contains is an ordinal, case-sensitive substring test, so a path such as
            // "/a/setvar.csv/getvar.csv" goes to SetVarService and "GETVAR.CSV" matches nothing.
            if (context.Request.Url.AbsolutePath.Contains("setvar.csv"))
            {
                responseService = new SetVarService();
            }
            else if (context.Request.Url.AbsolutePath.Contains("getvar.csv"))
            {
                responseService = new GetVarService();
            }
            else if (context.Request.Url.AbsolutePath.Contains("alarms.cgi"))
            {
                responseService = new AlarmsCGIService();
            }
            else if (context.Request.Url.AbsolutePath.Contains("getlogids.csv"))
            {
                responseService = new GetLogIDsService();
            }

            if (responseService != null)
            {
                responseService.ComposePriberoCGIResponse(context);
                return true;
            }

            return false;
        }
    }
}
