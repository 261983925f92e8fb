/*
 * Builds and sends the HTTP requests for the second CPCO REST interface, and defines the JSON
 * shapes its replies deserialize into. Each request method creates its own HttpClient and builds
 * an http address from the device ip and a /rest path. Apart from GetNonce and PostLogin, each one
 * adds an X-Authorization header built by CalculateNonceAuthenticationValue from the username,
 * password, realm, nonce and qop of the current CpcoWebManager_v2. That value follows the HTTP
 * Digest scheme with qop: ToMD5 does the hashing, GetRandomHexNumber makes the client nonce and a
 * process-wide counter supplies nc. Exceptions raised while sending come back as a 409 Conflict
 * response, which callers treat like any other non-OK status.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    /// <summary>
    /// All members are static, and the only state shared between calls is the random generator and
    /// the request counter.
    /// </summary>
    public class CpcoWebApi_v2
    {
        /// <summary>
        /// Common envelope of v2 replies: payload holds the typed body and error holds a device
        /// code. CpcoWebManager_v2 treats a null or zero error as success.
        /// </summary>
        public class CpcoV2_Response<T>
        {
            public T payload { get; set; }
            public int? error { get; set; }
        }

        /// <summary>
        /// Same three values that CalculateNonceAuthenticationValue reads from CpcoWebManager_v2
        /// when it signs requests.
        /// </summary>
        public class NoncePayload
        {
            public string nonce { get; set; }
            public string realm { get; set; }
            public string QOP { get; set; }
        }

        public class LoginPayload
        {
            public string token { get; set; }
            public string username { get; set; }
            public int expiredAt { get; set; } 
        }

        /// <summary>
        /// Reply to the POST on variables.cgi. CpcoWebManager_v2.ReadSections matches each entry to
        /// a section by exact name and keeps its value string.
        /// </summary>
        public class PostVarsPayload
        {
            public PostVar[] variables { get; set; }
        }

        public class PostVar
        {
            public string name { get; set; }
            public string description { get; set; }
            public string type { get; set; }
            public string access { get; set; }
            public string value { get; set; }
        }

        /// <summary>
        /// Reply to the PUT on variables.cgi. CpcoWebManager_v2.WriteSection reports every entry
        /// listed here as a failed variable.
        /// </summary>
        public class PutVarsPayload
        {
            public PutVars[] variables { get; set; }
        }

        public class PutVars
        {
            public string name { get; set; }
            public string error { get; set; }
        }

        /// <summary>
        /// Nests SystemInfo one level deeper, under its own payload member.
        /// </summary>
        public class SystemInfoPayload
        {
            public SystemInfo payload { get; set; }
        }

        public class SystemInfo
        {
            public string time { get; set; }
            public string timezone { get; set; }
            public string deviceUID { get; set; }
            public string projectGuid { get; set; }
            public string projectVersion { get; set; }
            public string bootVersion{ get; set; }
            public string osVersion { get; set; }
            public int core { get; set; }
        }


        public class AlarmActivePayload
        {
            public AlarmActive[] alarms { get; set; }
        }

        public class AlarmActive
        {
            public int id { get; set; }
            public string name { get; set; }
            public string desc { get; set; }
        }


        public class AlarmHistoryPayload
        {
            public AlarmHistory[] alarms { get; set; }
        }

        public class AlarmHistory
        {
            public int id { get; set; }
            public DateTime timestamp { get; set; }
            public int status { get; set; }
        }

        public class LogsDataPayload
        {
            public string Geolocation { get; set; }
            public string TimeZone { get; set; }
            public string TimeZoneName { get; set; }
            public DateTime DeviceTime { get; set; }
            public DateTime RetrievingTime { get; set; }
            public int TimeAdjustment { get; set; }
            public string DeviceUID { get; set; }
            public string ProjectGuid { get; set; }
            public string ProjectVersion { get; set; }
            public string ModelGeometry { get; set; }
            public LogData[] Logs { get; set; }
        }

        public class LogData
        {
            public string ID { get; set; }
            public string Kind { get; set; }
            public string Name { get; set; }
            public DateTime[] TimeStamps { get; set; }
            public LogVariable[] Variables { get; set; }
        }

        public class LogVariable
        {
            public string Name { get; set; }
            public object[] Values { get; set; }
        }


        private const string MimeTypeJson = "application/json";

        /// <summary>
        /// Scheme registered in the CredentialCache of GetNonce. The X-Authorization headers write
        /// the same word as a literal.
        /// </summary>
        private const string AUTHENTICATION_HEADER_SCHEME = "Digest";

        /// <summary>
        /// Shared cryptographic generator that GetRandomHexNumber uses for each client nonce.
        /// </summary>
        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        /// <summary>
        /// Nonce count shared by every signed request in the process. It is raised atomically in
        /// CalculateNonceAuthenticationValue so that concurrent requests get distinct values, and
        /// nothing in this class resets it.
        /// </summary>
        private static int requestCount = 0;

        public static async Task<HttpResponseMessage> GetSystemInfo(string ip)
        {
            // A new client per call, disposed by the using below once the response arrives, with a
            // 30 s timeout.
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            HttpMethod method = new HttpMethod("GET");
            Uri requestUri = new Uri($"http://{ip}/rest/system/info.cgi");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri);
            // The path given to the digest must equal the request path, because it is hashed into
            // HA2 and also sent as uri. Change both together.
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/system/info.cgi")}");
            try
            {
                // ResponseContentRead buffers the whole body before returning, so the caller can
                // still read it after the client has been disposed.
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                // Any exception, including cancellation on timeout, becomes a 409 Conflict, so
                // callers only need to check the status code.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> GetParametersMetadata(string ip, IEnumerable<string> names)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            HttpMethod method = new HttpMethod("POST");
            Uri requestUri = new Uri($"http://{ip}/rest/variables.cgi");
            // Sends only the wanted names, and the reply lists one PostVar per variable the device
            // returns.
            string json = JsonUtils.ToJson(new { names = names });
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri) { Content = new StringContent(json, Encoding.UTF8, MimeTypeJson) };
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/variables.cgi")}");
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> SetParameterValue(string ip, string name, object value)
        {
            // Writes use a 3 s timeout instead of the 30 s used by the reads.
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(3000) };
            HttpMethod method = new HttpMethod("PUT");
            Uri requestUri = new Uri($"http://{ip}/rest/variables.cgi");
            // value.ToString() runs before the try, so a null value throws to the caller instead
            // of becoming a Conflict response. The device always receives the value as text.
            string json = JsonUtils.ToJson(new { variables = new[] { new { name = name, value = value.ToString() } } });
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri) { Content = new StringContent(json, Encoding.UTF8, MimeTypeJson) };
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/variables.cgi")}");
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> PostActiveAlarms(string ip)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            // Reading the active alarms uses POST with no body.
            HttpMethod method = new HttpMethod("POST");
            Uri requestUri = new Uri($"http://{ip}/rest/alarms/active.cgi");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri);
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/alarms/active.cgi")}");
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> PostHistoryAlarms(string ip)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            HttpMethod method = new HttpMethod("POST");
            Uri requestUri = new Uri($"http://{ip}/rest/alarms/history.cgi");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri);
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/alarms/history.cgi")}");
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> GetInfoAlarms(string ip)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            HttpMethod method = new HttpMethod("GET");
            Uri requestUri = new Uri($"http://{ip}/rest/alarms/info.cgi");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri);
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/alarms/info.cgi")}");
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> DeleteHistoryAlarms(string ip)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            // Same path as PostHistoryAlarms, but with DELETE.
            HttpMethod method = new HttpMethod("DELETE");
            Uri requestUri = new Uri($"http://{ip}/rest/alarms/history.cgi");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri);
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/alarms/history.cgi")}");
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> GetResetHistoryAlarms(string ip)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            HttpMethod method = new HttpMethod("GET");
            Uri requestUri = new Uri($"http://{ip}/rest/alarms/reset.cgi");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri);
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/alarms/reset.cgi")}");
            try
            {
                using (client) return await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> PostLogs(string ip, string id = null, string start = null, string stop = null)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(30000) };
            HttpMethod method = new HttpMethod("POST");
            Uri requestUri = new Uri($"http://{ip}/rest/logs/data.cgi");
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri);
            // Without an id the request carries no body. With one, start and stop are sent
            // alongside even when null, and the id goes out under the key ids.
            if (id != null)
            {
                request.Content = new StringContent(JsonUtils.ToJson(new { ids = id, start = start, stop = stop }), Encoding.UTF8, MimeTypeJson);
            }
            request.Headers.Add("X-Authorization", $"Digest {CalculateNonceAuthenticationValue(method.Method, "/rest/logs/data.cgi")}");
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
        /// Produces the lowercase hex MD5 of the UTF-8 bytes, always 32 characters, two per hash
        /// byte.
        /// </summary>
        public static string ToMD5(string valueDecrypted)
        {
            var sb = new StringBuilder();
            using (var md5 = System.Security.Cryptography.MD5.Create())
                foreach (var item in md5.ComputeHash(Encoding.UTF8.GetBytes(valueDecrypted)))
                    sb.Append(string.Format("{0:x2}", item));
            return sb.ToString();
        }

        /// <summary>
        /// Each random byte gives two hex digits, and an odd count adds one digit from a further
        /// byte modulo 16. For example, 8 gives 4 bytes and 8 digits, while 5 gives 2 bytes (4
        /// digits) plus one, so 5 digits.
        /// </summary>
        public static string GetRandomHexNumber(int maxDigits)
        {
            byte[] randomByteNumber = new byte[maxDigits / 2];
            random.GetBytes(randomByteNumber);

            string random64NumberHexFormatted = string.Concat(randomByteNumber.Select(x => x.ToString("x2")).ToArray());

            if (maxDigits % 2 == 0)
            { return random64NumberHexFormatted; }

            byte[] lastDigit = new byte[1];
            random.GetBytes(lastDigit);
            return random64NumberHexFormatted + (lastDigit[0] % 16).ToString("x");
        }

        /// <summary>
        /// Returns the parameter list of the Digest header. If the current HttpManager is not a
        /// CpcoWebManager_v2 it returns an empty string, and callers then send the bare word Digest
        /// with a trailing space.
        /// </summary>
        public static string CalculateNonceAuthenticationValue(string method, string uri)
        {
            String authenticationValue = string.Empty;
            if (MobileWorkspace.Current.HttpManager is CpcoWebManager_v2 cpcoManager)
            {
                // HA1 binds user, realm and password, and HA2 binds method and path.
                string HA1 = ToMD5($"{cpcoManager.username}:{cpcoManager.realm}:{cpcoManager.password}");
                string HA2 = ToMD5($"{method}:{uri}");

                // An 8-digit client nonce, drawn fresh for every request.
                string cnoncevalue = GetRandomHexNumber(8);
                // nc is the counter written as 8 decimal digits, so the first signed request in
                // the process sends 00000001 and the next 00000002.
                string nccount = Interlocked.Increment(ref requestCount).ToString("D8");
                // The response hash covers HA1, the server nonce, nc, cnonce, qop and HA2, so the
                // device can recompute it from the header fields plus its own copy of the
                // password.
                string response = ToMD5($"{HA1}:{cpcoManager.nonce}:{nccount}:{cnoncevalue}:{cpcoManager.qop}:{HA2}");

                // Lists every input to the response hash except the password, in the same roles as
                // in the hashed string.
                authenticationValue = $"username=\"{cpcoManager.username}\",realm=\"{cpcoManager.realm}\",nonce=\"{cpcoManager.nonce}\",uri=\"{uri}\",qop=\"{cpcoManager.qop}\",nc=\"{nccount}\",cnonce=\"{cnoncevalue}\",response=\"{response}\"";
            }

            return authenticationValue;
        }

        public static async Task<HttpResponseMessage> GetNonce(string ip, string domain, string username, string password)
        {
            Uri requestUri = new Uri($"http://{ip}/rest/nonce.cgi");
            // The handler answers the device's Digest challenge itself using these credentials,
            // which are registered for this exact URI only.
            CredentialCache credentials = new CredentialCache
            {
                { requestUri, AUTHENTICATION_HEADER_SCHEME, new NetworkCredential(username, password, domain) }
            };
            // Short 3 s timeout. The credentials reach the server only through the handler's
            // challenge handling, not through an explicit header.
            HttpClient client = new HttpClient(new HttpClientHandler() { Credentials = credentials }) { Timeout = TimeSpan.FromMilliseconds(3000) };
            try
            {
                using (client) return await client.GetAsync(requestUri);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        public static async Task<HttpResponseMessage> PostLogin(string ip, string username, string password)
        {
            HttpClient client = new HttpClient(new HttpClientHandler()) { Timeout = TimeSpan.FromMilliseconds(3000) };
            HttpMethod method = new HttpMethod("POST");
            Uri requestUri = new Uri($"http://{ip}/rest/login.cgi");
            // Sent without X-Authorization: the username and password travel in the JSON body
            // instead.
            HttpRequestMessage request = new HttpRequestMessage(method, requestUri) { Content = new StringContent(JsonUtils.ToJson(new { username = username, password = password }), Encoding.UTF8, MimeTypeJson) };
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
