using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Pgdx
{
    /// <summary>
    /// Client of the web server of a PGDX display. The session token that <see cref="Login"/> gives is sent as Bearer. The values are read through a
    /// variables group: the group is activated while the app monitors (the display then keeps its values fresh) and
    /// deactivated after; the session ends with <see cref="Logout"/>.
    /// </summary>
    public static class PgdxApi
    {
        private const string GROUPS = "/api/groups/";
        private const string ACTIVATE = "/activate";
        private const string DEACTIVATE = "/deactivate";
        private const string VARIABLES = "/api/variables";
        private const string LOGOUT = "/api/logout";
        private const string LOGIN = "/api/login";
        private const string MimeTypeJson = "application/json";
        private const int DEFAULT_TIMEOUT = 30000;
        private const int WRITE_TIMEOUT = 3000;

        /// <summary>
        /// Activates a variables group: the display refreshes its variables until it is deactivated.
        /// </summary>
        /// <param name="ip">The display's address</param>
        /// <param name="token">The session token</param>
        /// <param name="group">The group name</param>
        /// <returns>The answer: OK when activated; 409 Conflict when the display is not reached</returns>
        public static Task<HttpResponseMessage> ActivateGroup(string ip, string token, string group)
        {
            return SendAsync(HttpMethod.Post, $"http://{ip}{GROUPS}{Uri.EscapeDataString(group ?? string.Empty)}{ACTIVATE}", token, null, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Deactivates a variables group.
        /// </summary>
        /// <param name="ip">The display's address</param>
        /// <param name="token">The session token</param>
        /// <param name="group">The group name</param>
        /// <returns>The answer: OK when deactivated; 409 Conflict when the display is not reached</returns>
        public static Task<HttpResponseMessage> DeactivateGroup(string ip, string token, string group)
        {
            return SendAsync(HttpMethod.Post, $"http://{ip}{GROUPS}{Uri.EscapeDataString(group ?? string.Empty)}{DEACTIVATE}", token, null, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Opens a session: POST of JSON {username, password}.
        /// </summary>
        /// <param name="ip">The display's address</param>
        /// <param name="username">The user</param>
        /// <param name="password">The user's password</param>
        /// <returns>The answer: JSON {token} when OK; 401 Unauthorized when the credentials are refused; 409 Conflict when the display is not reached</returns>
        public static Task<HttpResponseMessage> Login(string ip, string username, string password)
        {
            return SendAsync(HttpMethod.Post, $"http://{ip}{LOGIN}", null, new { username, password }.ToJson(), WRITE_TIMEOUT);
        }

        /// <summary>
        /// Lists the display's variables: GET.
        /// </summary>
        /// <param name="ip">The display's address</param>
        /// <param name="token">The session token</param>
        /// <returns>The answer: a JSON array of the variables' descriptions [{name, description, dataKind, min, max, readOnly}]
        /// when OK; 409 Conflict when the display is not reached</returns>
        public static Task<HttpResponseMessage> GetVariables(string ip, string token)
        {
            return SendAsync(HttpMethod.Get, $"http://{ip}{VARIABLES}", token, null, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Ends the session on the display.
        /// </summary>
        /// <param name="ip">The display's address</param>
        /// <returns>The answer; 409 Conflict when the display is not reached</returns>
        public static Task<HttpResponseMessage> Logout(string ip)
        {
            return SendAsync(HttpMethod.Post, $"http://{ip}{LOGOUT}", null, null, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Reads variables: POST of JSON {names:[...]}.
        /// </summary>
        /// <param name="ip">The display's address</param>
        /// <param name="token">The session token</param>
        /// <param name="names">The variable names</param>
        /// <returns>The answer: a JSON object {name: value} when OK; 409 Conflict when the display is not reached</returns>
        public static Task<HttpResponseMessage> GetValues(string ip, string token, IEnumerable<string> names)
        {
            return SendAsync(HttpMethod.Post, $"http://{ip}{VARIABLES}", token, new { names }.ToJson(), DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Writes one variable: PUT of JSON {value} (the value as text).
        /// </summary>
        /// <param name="ip">The display's address</param>
        /// <param name="token">The session token</param>
        /// <param name="name">The variable name</param>
        /// <param name="value">The value</param>
        /// <returns>The answer: OK when written; 409 Conflict when the display is not reached</returns>
        public static Task<HttpResponseMessage> SetValue(string ip, string token, string name, object value)
        {
            string text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return SendAsync(HttpMethod.Put, $"http://{ip}{VARIABLES}/{Uri.EscapeDataString(name ?? string.Empty)}", token, new { value = text }.ToJson(), WRITE_TIMEOUT);
        }

        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, string token, string json, int timeout)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(timeout) };
            HttpRequestMessage request = new HttpRequestMessage(method, new Uri(url));
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, MimeTypeJson);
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
