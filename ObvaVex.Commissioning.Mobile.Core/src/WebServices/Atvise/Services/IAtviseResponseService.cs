using System.Net;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public interface IAtviseResponseService
    {
        /// <summary>
        /// Composes the response to http request of atvise
        /// </summary>
        object ComposeAtviseResponse(HttpListenerRequest request);
    }
}
