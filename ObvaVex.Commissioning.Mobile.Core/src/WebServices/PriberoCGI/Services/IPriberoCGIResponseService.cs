/*
 * Contract for a handler that reads an HttpListenerContext and writes the whole response into it.
 */
using System.Net;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.Services
{
    public interface IPriberoCGIResponseService
    {
        void ComposePriberoCGIResponse(HttpListenerContext context);
    }
}
