using ObvaVex.Utils;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    /// <summary>
    /// Client of the first version of the controller's own web server (no authentication): the values of all the
    /// parameters as one JSON object {name: value}, and the write of one parameter.
    /// </summary>
    public static class CpcoWebApi
    {
        private const string PARAMETERS = "/rest/parameters";
        private const string MimeTypeJson = "application/json";

        /// <summary>
        /// GET of the values of all the parameters.
        /// </summary>
        /// <param name="ip">The controller's address</param>
        /// <returns>The answer: a JSON object {name: value} when OK; 409 Conflict when the controller is not reached</returns>
        public static async Task<HttpResponseMessage> GetParametersMetadata(string ip)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri($"http://{ip}{PARAMETERS}"));
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// PUT of the value of one parameter, as JSON {value}.
        /// </summary>
        /// <param name="ip">The controller's address</param>
        /// <param name="name">The parameter name</param>
        /// <param name="value">The value (sent as text)</param>
        /// <returns>The answer: OK when written; 409 Conflict when the controller is not reached</returns>
        public static async Task<HttpResponseMessage> SetParameterValue(string ip, string name, object value)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(3000) };
            Uri requestUri = new Uri($"http://{ip}{PARAMETERS}/{Uri.EscapeDataString(name ?? string.Empty)}");
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, requestUri)
            {
                Content = new StringContent(new { value = value?.ToString() }.ToJson(), Encoding.UTF8, MimeTypeJson)
            };
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }
    }
}
