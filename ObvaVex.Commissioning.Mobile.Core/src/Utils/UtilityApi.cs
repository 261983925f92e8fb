/*
 * Downloads a resource with a GET request and turns any send failure into a Conflict response
 * instead of an exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Utility methods for API services
    /// </summary>
    public static class UtilityApi
    {
        /// <summary>
        /// Downloads a file, and returns the content
        /// </summary>
        public static async Task<HttpResponseMessage> DownloadFile(string path)
        {
            var httpMethod = new HttpMethod("GET");
            using (var client = new HttpClient())
            using (var httpRequestMessage = new HttpRequestMessage(httpMethod, new Uri(path)))
            {
                try
                {
                    // ResponseContentRead buffers the whole body before returning, so the content
                    // stays readable after the client is disposed.
                    var result = await client.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead);
                    return result;
                }
                catch
                {
                    // A malformed path throws from the Uri constructor, outside this try, so it
                    // still reaches the caller.
                    return new HttpResponseMessage(HttpStatusCode.Conflict);
                }
            }
        }
    }
}
