/*
 * Answers every request routed to it, whatever its method or query, with the fixed body "[]" sent
 * as UTF-8 and labeled as text/csv.
 */
using System.IO;
using System.Net;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.Services
{
    public class GetLogIDsService : IPriberoCGIResponseService
    {
        private const string ACTION = "action";

        private const string GET_ACTIVE = "getActive";
        private const string GET_HISTORY = "getHistory";
        private const string GET_ALL = "getAll";

        private const string RESET_ALARM = "resetAlarm";
        private const string WIPE_HISTORY = "wipeHistory";

        public void ComposePriberoCGIResponse(HttpListenerContext context)
        {
            string responseString = "[]";
            Encoding encoding = Encoding.UTF8;
            context.Response.ContentType = "text/csv";
            context.Response.ContentEncoding = encoding;
            // Disposing the writer flushes the body and closes the response output stream.
            using (StreamWriter writer = new StreamWriter(context.Response.OutputStream, encoding))
            {
                writer.Write(responseString);
            }
        }
    }
}
