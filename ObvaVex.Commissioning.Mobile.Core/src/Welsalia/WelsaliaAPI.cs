/*
 * Wraps the device cloud's REST endpoints as static async calls that return raw
 * HttpResponseMessage objects, plus list helpers that turn some of those responses into typed
 * results. Each request method follows one path: create a fresh HttpClient, compose the URI,
 * attach an optional JSON body and Bearer header, open a performance metric through the service
 * resolved from IoC, send, close the metric, and dispose the client in finally. Device, model, log
 * and token calls hang off the configurable base URLs, while user, plant, list and metric calls
 * use the tenant string as the host name. An exception thrown during the send becomes a
 * synthesized 409 Conflict response instead of propagating. No client or token is kept between
 * calls, so every authorized call receives its token as an argument.
 */
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    /// <summary>
    /// Class defining Welsalia API
    /// </summary>
    public static class WelsaliaAPI
    {
        /// <summary>
        /// Base URL for WELSALIA
        /// </summary>
        public static string BASE_URL_Welsalia => ApplicationSettings.WelsaliaBaseURL ?? "https://appconn.devicecloud.example/appconn";

        /// <summary>
        /// Base URL for TERA
        /// </summary>
        public static string BASE_URL_Tera => ApplicationSettings.TeraBaseURL ?? "https://appconn.devicecloud.example/appconn";

        /// <summary>
        /// Addresses
        /// </summary>
        private const string AUTH_TOKEN = "/auth/token";
        /// <summary>
        /// Path pieces are concatenated directly, so each carries its own leading slash; for device
        /// 42, DEVICES + "/" + id + PLANT appends "/devices/42/plant" to the base URL.
        /// </summary>
        private const string DEVICES = "/devices";
        private const string MODELS = "/models";
        private const string LOGS = "/fieldlogs";
        private const string USERS = "/api/users";
        private const string PLANTS = "/api/tera/plants";
        private const string METRICS = "/metrics";
        /// <summary>
        /// VALUE ends the single-metric path read by GetMetric and written by PatchMetric; VALUES
        /// ends the bulk path used by GetValues.
        /// </summary>
        private const string VALUE = "/value";
        private const string VALUES = "/values";
        private const string PLANT = "/plant";
        /// <summary>
        /// Scheme for every Authorization header built here; the token string follows it unchanged,
        /// giving "Bearer &lt;token&gt;".
        /// </summary>
        private const string AUTHENTICATION_HEADER_SCHEME = "Bearer";

        /// <summary>
        /// Media types
        /// </summary>
        private const string MimeTypeJson = "application/json";
        private const string MimeTypeXml = "application/xml";

        /// <summary>
        /// Default timeout
        /// </summary>
        private const int DEFAULT_TIMEOUT = 60000;

        /// <summary>
        /// POST for WELSALIA token
        /// </summary>
        /// <param name="tenant">The tenant</param>
        /// <param name="name">The username</param>
        /// <param name="password">The passsword</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PostWelsaliaToken(string tenant, string name, string password)
        {
            // A new client per call, disposed in finally, means no connections or headers carry
            // over between calls; DEFAULT_TIMEOUT is 60000 ms, one minute, and an expired timeout
            // surfaces as an exception handled by the catch below.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            // POST with a JSON body; the method object is also passed to the performance metric by
            // name.
            var method = new HttpMethod("POST");
            // Token endpoint on the Welsalia base, e.g. the base address followed by
            // "/auth/token"; a malformed base throws UriFormatException here, before the try, so
            // it reaches the caller.
            var URL = new Uri(BASE_URL_Welsalia + AUTH_TOKEN);

            // The anonymous object is serialized with ToJson, so its property names tenant, name
            // and password become the JSON keys, sent as UTF-8 with the application/json media
            // type.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    tenant = tenant,
                    name = name,
                    password = password
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            };

            // Resolved outside the try, so a failing resolution propagates to the caller; the
            // later ?. calls let the request still go out when the resolved service is null.
            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            // Every exit from this block either closes the metric with SendMetric or StopMetric,
            // so a started metric is not left open.
            try
            {
                // Records the full URI, the verb and the request size; StringContent supplies a
                // Content-Length, while requests without content report 0.
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // ResponseContentRead makes SendAsync complete only after the whole body is
                // buffered, which is what lets callers read Content after this method has disposed
                // its client.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                // HTTP error statuses such as 401 or 500 do not throw from SendAsync; they are
                // recorded here as, for example, 401 and returned like any success.
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                // The caller owns the returned response and its buffered content.
                return response;
            }
            catch
            {
                // Reached on timeouts, connection failures or any other exception from sending;
                // the metric is stopped without a status code.
                firebase?.StopMetric();
                // A caller sees the same 409 whether the server sent it or the send threw, since
                // no exception detail is kept.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                // Runs after the return value is chosen on both paths, so the client is disposed
                // whether the call succeeded or failed.
                client.Dispose();
            }
        }

        /// <summary>
        /// POST for TERA token
        /// </summary>
        /// <param name="tenant">The tenant</param>
        /// <param name="name">The username</param>
        /// <param name="password">The passsword</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PostTeraToken(string tenant, string name, string password)
        {
            // Same construction and one-minute timeout as PostWelsaliaToken.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            var method = new HttpMethod("POST");
            // The only difference from PostWelsaliaToken: the token endpoint is taken from the
            // Tera base URL.
            var URL = new Uri(BASE_URL_Tera + AUTH_TOKEN);

            // Body has the same three keys as the Welsalia token request.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    tenant = tenant,
                    name = name,
                    password = password
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            };

            // Metric bracketing and error mapping match every other request method here.
            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // A wrong-credentials reply comes back as a normal response with its own status,
                // not as an exception.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures turn into 409 here too.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// GET for WELSALIA/TERA user
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="name">The username</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetUser(string token, string tenant, string name)
        {
            // One-minute timeout, as for the token requests.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            var method = new HttpMethod("GET");
            // Tenant is the host and the name is percent-encoded as one path segment; for name "j
            // doe" the path becomes /api/users/j%20doe, and a null name makes EscapeDataString
            // throw before the try.
            var URL = new Uri("https://" + tenant + USERS + "/" + Uri.EscapeDataString(name));

            var request = new HttpRequestMessage(method, URL);
            // The token from a token request goes into a Bearer header; nothing here checks its
            // format or expiry.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                // A GET carries no content, so the recorded request size is 0.
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                // The response size comes from the server's Content-Length header, or 0 when it
                // sends none.
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// HEAD for WELSALIA/TERA device
        /// </summary>
        /// <param name="id">The device identifier</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> HeadDevice(ulong id)
        {
            // One-minute timeout; no Authorization header is set for this request.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            // HEAD asks only for status and headers, so the response normally has no body to read.
            var method = new HttpMethod("HEAD");
            // The ulong id is formatted in decimal, e.g. 42 gives "/devices/42", so it needs no
            // escaping.
            var URL = new Uri($"{BASE_URL_Welsalia}{DEVICES}/{id}");

            var request = new HttpRequestMessage(method, URL);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                // For HEAD the recorded size is whatever Content-Length the server reports, or 0.
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // A failed send reports 409, which callers must not read as an answer about the
                // device.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// GET for WELSALIA/TERA device
        /// </summary>
        /// <param name="id">The device identifier</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetDevice(ulong id)
        {
            // Same settings as HeadDevice; this variant returns the device body.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            var method = new HttpMethod("GET");
            // Same address as HeadDevice and PatchDevice, differing only in verb.
            var URL = new Uri($"{BASE_URL_Welsalia}{DEVICES}/{id}");

            var request = new HttpRequestMessage(method, URL);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // The body is buffered before this returns, so it stays readable after the client
                // is disposed.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures are mapped to 409 as elsewhere.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// POST for WELSALIA device
        /// </summary>
        /// <param name="token">The bearer token</param>
        /// <param name="id">The device identifier</param>
        /// <param name="name">The device name</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PostDevice(string token, ulong id, string name)
        {
            // No Timeout is set on this client, so HttpClient's default of 100 seconds applies.
            var client = new HttpClient();

            var method = new HttpMethod("POST");
            // Posts to the device collection; the device id travels in the body, not in the path.
            var URL = new Uri(BASE_URL_Welsalia + DEVICES);

            // Besides the id and name, the body carries a properties object whose address lines,
            // postcode, landmark and coordinates are fixed literals, so every device created here
            // gets the same properties regardless of the arguments; latitude 90 and longitude 0
            // are numbers, not strings.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    id = id,
                    name = name,
                    properties = new
                    {
                        addressLine1 = "Santa Claus road 1",
                        addressLine2 = "Santa Claus village",
                        addressLine3 = "North Pole",
                        addressLine4 = "Polar Circle",
                        postcode = "55555",
                        nearestLandmark = "Polar Circle",
                        latitude = 90d,
                        longitude = 0d
                    }
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            };
            // Both content and header are set before sending, so their order does not matter.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                // The recorded request size includes the fixed properties block.
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // A send failure yields 409 even though no device may have been created.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// POST to attach device to plant
        /// </summary>
        /// <param name="token">The bearer token</param>
        /// <param name="id">The device identifier</param>
        /// <param name="code">The plant identifier</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PostDevicePlant(string token, ulong id, string code)
        {
            // Default HttpClient timeout applies here as well.
            var client = new HttpClient();

            var method = new HttpMethod("POST");
            // For id 42 the path is "/devices/42/plant" on the Welsalia base; GetDevicePlant reads
            // the same address.
            var URL = new Uri($"{BASE_URL_Welsalia}{DEVICES}/{id}{PLANT}");

            // The plant code goes in the body under "code", so it needs no URL escaping.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    code = code
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            };
            // Requires the Bearer token, like PostDevice.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                // Metric includes the small JSON body length.
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures are reported as 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// GET to retrieve plant device is attached to
        /// </summary>
        /// <param name="token">The bearer token</param>
        /// <param name="id">The device identifier</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetDevicePlant(string token, ulong id)
        {
            // Default client timeout; no body is sent.
            var client = new HttpClient();

            var method = new HttpMethod("GET");
            // Same address PostDevicePlant writes to, read with GET.
            var URL = new Uri($"{BASE_URL_Welsalia}{DEVICES}/{id}{PLANT}");

            var request = new HttpRequestMessage(method, URL);
            // Token sent as a Bearer header.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // Full body buffered so the caller can parse the plant after disposal.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures are reported as 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// PATCH for WELSALIA device
        /// </summary>
        /// <param name="id">The device identifier</param>
        /// <param name="name">The new name</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PatchDevice(ulong id, string name)
        {
            // Default client timeout applies.
            var client = new HttpClient();

            // PATCH with the device's new name; like HeadDevice and GetDevice, this call carries
            // no Authorization header.
            var method = new HttpMethod("PATCH");
            // Same device address as GetDevice, so the id appears both in the path and in the
            // body.
            var URL = new Uri($"{BASE_URL_Welsalia}{DEVICES}/{id}");

            // Body repeats the id alongside the new name as keys id and name.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    id = id,
                    name = name
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            }; ;

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                // Request size includes the JSON body.
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures are reported as 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// HEAD for WELSALIA model
        /// </summary>
        /// <param name="projectGuid">The project GUID</param>
        /// <param name="crc">The project CRC</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> HeadModel(string projectGuid, string crc)
        {
            // One-minute timeout; no Authorization header.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            // HEAD returns status and headers only.
            var method = new HttpMethod("HEAD");
            // The model key is "{projectGuid}:{crc}" without escaping, e.g. GUID G and CRC 1A2B
            // give "/models/G:1A2B"; this is the same string PostModel sends as "code".
            var URL = new Uri($"{BASE_URL_Welsalia}{MODELS}/{projectGuid}:{crc}");

            var request = new HttpRequestMessage(method, URL);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // Result is returned as-is; the status code is the only information a HEAD gives.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // A 409 here means the send failed, not that the model was found.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// POST for WELSALIA model
        /// </summary>
        /// <param name="projectGuid">The project GUID</param>
        /// <param name="crc">The project CRC</param>
        /// <param name="modelBytes">Contains the content of the .mdl file</param>
        /// <param name="langBytes">Contains the content of the lang binary file</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PostModel(string projectGuid, string crc, byte[] modelBytes, byte[] langBytes)
        {
            // No Timeout is set, so the 100-second HttpClient default bounds the upload, which may
            // be large.
            var client = new HttpClient();

            var method = new HttpMethod("POST");
            // Posts to the model collection; the model key travels in the body.
            var URL = new Uri(BASE_URL_Welsalia + MODELS);

            // Same key format HeadModel puts in the path.
            var code = $"{projectGuid}:{crc}";
            // Base64 turns every 3 bytes into 4 characters, so a 300-byte model becomes 400
            // characters; a null array throws here, before the try, so the caller gets the
            // exception rather than a 409.
            var model = Convert.ToBase64String(modelBytes);
            // The language file is encoded the same way, so the body is about four thirds of both
            // files combined.
            var language = Convert.ToBase64String(langBytes);

            // Body keys are code, model and language, all strings.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    code = code,
                    model = model,
                    language = language
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            };

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // Whole response is buffered before returning.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures, including an upload that exceeds the timeout, become 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// POST for WELSALIA Logs
        /// </summary>
        /// <param name="id">The identifier</param>
        /// <param name="logs">The logs text</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PostLogs(ulong id, string logs)
        {
            // Default client timeout applies.
            var client = new HttpClient();

            var method = new HttpMethod("POST");
            // Field logs go to the Welsalia base address plus "/fieldlogs".
            var URL = new Uri(BASE_URL_Welsalia + LOGS);

            // logs is sent unchanged as the body under the application/json media type, with no
            // serialization here; a null string makes StringContent throw before the try.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent(logs, Encoding.UTF8, MimeTypeJson)
            };

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // The response is buffered before return.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures are reported as 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// GET for WELSALIA/TERA plants
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetPlants(string token, string tenant)
        {
            // Default client timeout applies.
            var client = new HttpClient();

            var method = new HttpMethod("GET");
            // size is uint.MaxValue, 4294967295, asking for every plant in one page; the tenant is
            // the host.
            var URL = new Uri($"https://{tenant}{PLANTS}?size={uint.MaxValue}");

            var request = new HttpRequestMessage(method, URL);
            // Token sent as a Bearer header.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // The plant list is buffered fully, which GetWelsaliaPlants relies on after this
                // method has disposed the client.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // GetWelsaliaPlants sees this 409 as a non-OK status and reports a listing
                // failure.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Gets the WELSALIA plants
        /// </summary>
        /// <param name="token">The token for authentication</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="verbose">Defines if verbosity is required</param>
        /// <returns></returns>
        public static async Task<(string error, IEnumerable<IRemotePlant> result)> GetWelsaliaPlants(string token, string tenant, bool verbose)
        {
            // Carries the body from the request block to the parsing block so transport failures
            // and parsing failures get different messages.
            string resultMessage = null;
            try
            {
                // Send failures arrive as a 409 response rather than an exception, so they take
                // the status branch below.
                var response = await GetPlants(token, tenant);
                // Only 200 counts as success; any other status, including other 2xx codes, yields
                // an error and a null result.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (verbose)
                    {
                        // Verbose example: a 401 with reason "Unauthorized" gives a newline,
                        // "401:Unauthorized", a newline, then the localized PlantListingFailed
                        // text.
                        return ($"{Environment.NewLine}{(int)response.StatusCode}:{response.ReasonPhrase}{Environment.NewLine}{ApplicaStrings.PlantListingFailed}", null);
                    }
                    return (ApplicaStrings.PlantListingFailed, null);
                }

                // Reads the already buffered body.
                resultMessage = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // Catches exceptions that escape GetPlants, such as a tenant that forms an invalid
                // URI or a null token path, and errors while reading; this message never includes
                // details.
                return (ApplicaStrings.PlantListingFailed, null);
            }

            try
            {
                // Parses the CustomResponse wrapper as concrete WelsaliaPlant items and returns
                // its Resources as IRemotePlant; a body of "null" gives a null wrapper, so reading
                // Resources throws and lands in the catch.
                var result = JsonConvert.DeserializeObject<CustomResponse<WelsaliaPlant>>(resultMessage).Resources;
                // A null error marks success; a null Resources list is passed through as a null
                // result.
                return (null, result);
            }
            catch (Exception)
            {
                if (verbose)
                {
                    // Verbose mode appends the raw body after a blank line, so the unparsable text
                    // can be inspected.
                    return (ApplicaStrings.PlantListingFailed + Environment.NewLine + Environment.NewLine + resultMessage, null);
                }
                return (ApplicaStrings.PlantListingFailed, null);
            }
        }

        /// <summary>
        /// GET for WELSALIA/TERA devices
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetDevices(string token, string tenant, string plant)
        {
            // Default client timeout applies.
            var client = new HttpClient();

            var method = new HttpMethod("GET");
            // The plant is escaped as one segment, e.g. "P 1" gives
            // "/api/tera/plants/P%201/devices?size=4294967295".
            var URL = new Uri($"https://{tenant}{PLANTS}/{Uri.EscapeDataString(plant)}{DEVICES}?size={uint.MaxValue}");

            var request = new HttpRequestMessage(method, URL);
            // Token sent as a Bearer header.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // Body buffered for GetWelsaliaDevices to read later.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures reach GetWelsaliaDevices as a 409 status.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Gets the WELSALIA devices
        /// </summary>
        /// <param name="token">The token for authentication</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="verbose">Defines if verbosity is required</param>
        /// <returns></returns>
        public static async Task<(string error, IEnumerable<IRemoteDevice> result)> GetWelsaliaDevices(string token, string tenant, string plant, bool verbose)
        {
            // Same two-stage pattern as GetWelsaliaPlants, with device messages.
            string resultMessage = null;
            try
            {
                var response = await GetDevices(token, tenant, plant);
                // Anything but 200 is a failure, so a 409 from a failed send also ends here.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (verbose)
                    {
                        // Verbose form puts status code and reason before DeviceListingFailed,
                        // each on its own line.
                        return ($"{Environment.NewLine}{(int)response.StatusCode}:{response.ReasonPhrase}{Environment.NewLine}{ApplicaStrings.DeviceListingFailed}", null);
                    }
                    return (ApplicaStrings.DeviceListingFailed, null);
                }

                resultMessage = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // Exceptions from building the request or reading the body always get the short
                // message.
                return (ApplicaStrings.DeviceListingFailed, null);
            }

            try
            {
                // Items are parsed as WelsaliaDevice and exposed as IRemoteDevice; a null wrapper
                // throws into the catch.
                var result = JsonConvert.DeserializeObject<CustomResponse<WelsaliaDevice>>(resultMessage).Resources;
                return (null, result);
            }
            catch (Exception)
            {
                if (verbose)
                {
                    // Verbose failure appends the raw body after a blank line.
                    return (ApplicaStrings.DeviceListingFailed + Environment.NewLine + Environment.NewLine + resultMessage, null);
                }
                return (ApplicaStrings.DeviceListingFailed, null);
            }
        }

        /// <summary>
        /// GET for WELSALIA/TERA models
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="device">The device</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetModels(string token, string tenant, string plant, string device)
        {
            // Default client timeout applies.
            var client = new HttpClient();

            var method = new HttpMethod("GET");
            // Plant and device are each escaped as one segment before "/models", and size asks for
            // every model at once.
            var URL = new Uri($"https://{tenant}{PLANTS}/{Uri.EscapeDataString(plant)}{DEVICES}/{Uri.EscapeDataString(device)}{MODELS}?size={uint.MaxValue}");

            var request = new HttpRequestMessage(method, URL);
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // Buffered for GetWelsaliaModels.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures become 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Gets the WELSALIA models
        /// </summary>
        /// <param name="token">The token for authentication</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="device">The device</param>
        /// <param name="verbose">Defines if verbosity is required</param>
        /// <returns></returns>
        public static async Task<(string error, IEnumerable<Model> result)> GetWelsaliaModels(string token, string tenant, string plant, string device, bool verbose)
        {
            // Same two-stage pattern as the plant and device helpers, with model messages.
            string resultMessage = null;
            try
            {
                var response = await GetModels(token, tenant, plant, device);
                // Only 200 is accepted.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (verbose)
                    {
                        // Verbose status line precedes ModelListingFailed.
                        return ($"{Environment.NewLine}{(int)response.StatusCode}:{response.ReasonPhrase}{Environment.NewLine}{ApplicaStrings.ModelListingFailed}", null);
                    }
                    return (ApplicaStrings.ModelListingFailed, null);
                }

                resultMessage = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // Request-building or reading exceptions give the short message.
                return (ApplicaStrings.ModelListingFailed, null);
            }

            try
            {
                // Unlike the other helpers, items are parsed straight into Model with no interface
                // in between.
                var result = JsonConvert.DeserializeObject<CustomResponse<Model>>(resultMessage).Resources;
                return (null, result);
            }
            catch (Exception)
            {
                if (verbose)
                {
                    // Verbose failure appends the raw body after a blank line.
                    return (ApplicaStrings.ModelListingFailed + Environment.NewLine + Environment.NewLine + resultMessage, null);
                }
                return (ApplicaStrings.ModelListingFailed, null);
            }
        }

        /// <summary>
        /// GET for WELSALIA/TERA metrics
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="device">The device</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetMetrics(string token, string tenant, string plant, string device)
        {
            // Default client timeout applies.
            var client = new HttpClient();

            var method = new HttpMethod("GET");
            // Same escaped plant and device path as GetModels, ending in "/metrics" with the
            // unbounded size.
            var URL = new Uri($"https://{tenant}{PLANTS}/{Uri.EscapeDataString(plant)}{DEVICES}/{Uri.EscapeDataString(device)}{METRICS}?size={uint.MaxValue}");

            var request = new HttpRequestMessage(method, URL);
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // Buffered for GetWelsaliaMetrics.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures become 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Gets the WELSALIA metrics
        /// </summary>
        /// <param name="token">The token for authentication</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="device">The device</param>
        /// <param name="verbose">Defines if verbosity is required</param>
        /// <returns></returns>
        public static async Task<(string error, IEnumerable<IRemoteMetric> result)> GetWelsaliaMetrics(string token, string tenant, string plant, string device, bool verbose)
        {
            // Same two-stage pattern, with metric messages.
            string resultMessage = null;
            try
            {
                var response = await GetMetrics(token, tenant, plant, device);
                // Only 200 is accepted.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (verbose)
                    {
                        // Verbose status line precedes MetricListingFailed.
                        return ($"{Environment.NewLine}{(int)response.StatusCode}:{response.ReasonPhrase}{Environment.NewLine}{ApplicaStrings.MetricListingFailed}", null);
                    }
                    return (ApplicaStrings.MetricListingFailed, null);
                }

                resultMessage = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // Request-building or reading exceptions give the short message.
                return (ApplicaStrings.MetricListingFailed, null);
            }

            try
            {
                // Items are parsed as WelsaliaMetric and exposed as IRemoteMetric.
                var result = JsonConvert.DeserializeObject<CustomResponse<WelsaliaMetric>>(resultMessage).Resources;
                return (null, result);
            }
            catch (Exception)
            {
                if (verbose)
                {
                    // Verbose failure appends the raw body after a blank line.
                    return (ApplicaStrings.MetricListingFailed + Environment.NewLine + Environment.NewLine + resultMessage, null);
                }
                return (ApplicaStrings.MetricListingFailed, null);
            }
        }

        /// <summary>
        /// GET for WELSALIA/TERA metric
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="device">The device</param>
        /// <param name="metric">The metric</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetMetric(string token, string tenant, string plant, string device, string metric)
        {
            // One-minute timeout for a single value read.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            var method = new HttpMethod("GET");
            // Plant, device and metric are each escaped as one segment and the path ends in
            // "/value"; PatchMetric writes to this same address.
            var URL = new Uri("https://" + tenant + PLANTS + "/" + Uri.EscapeDataString(plant) + DEVICES + "/" + Uri.EscapeDataString(device) + METRICS + "/" + Uri.EscapeDataString(metric) + VALUE);

            var request = new HttpRequestMessage(method, URL);
            // Token sent as a Bearer header.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // Send failures become 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// PATCH for WELSALIA/TERA metric values
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="device">The device</param>
        /// <param name="metrics">The metric list</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> GetValues(string token, string tenant, string plant, string device, string[] metrics)
        {
            // 450000 ms is 7.5 minutes, far above the one-minute default, since this one request
            // returns values for a whole list of metrics.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(450000),
            };

            // Reads many values at once with PATCH and a body instead of GET with a query.
            var method = new HttpMethod("PATCH");
            // Ends in "/values" on the device path, without a metric segment.
            var URL = new Uri("https://" + tenant + PLANTS + "/" + Uri.EscapeDataString(plant) + DEVICES + "/" + Uri.EscapeDataString(device) + VALUES);

            // Each name becomes an object with a code key, so ["a","b"] gives metrics [{code
            // a},{code b}]; ToArray materializes the list before serialization, an empty array
            // sends an empty list, and a null array throws before the try.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    metrics = metrics.Select(m => new { code = m }).ToArray()
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            }; ;
            // Token sent as a Bearer header.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // The long timeout covers both waiting for and buffering the response.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // A timeout after 7.5 minutes also becomes 409.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// PATCH for WELSALIA/TERA metric
        /// </summary>
        /// <param name="token">The token for authorization</param>
        /// <param name="tenant">The tenant</param>
        /// <param name="plant">The plant</param>
        /// <param name="device">The device</param>
        /// <param name="metric">The metric</param>
        /// <param name="value">The value</param>
        /// <returns></returns>
        public static async Task<HttpResponseMessage> PatchMetric(string token, string tenant, string plant, string device, string metric, object value)
        {
            // One-minute timeout for a single write.
            var client = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(DEFAULT_TIMEOUT),
            };

            // PATCH on the same "/value" address GetMetric reads.
            var method = new HttpMethod("PATCH");
            var URL = new Uri("https://" + tenant + PLANTS + "/" + Uri.EscapeDataString(plant) + DEVICES + "/" + Uri.EscapeDataString(device) + METRICS + "/" + Uri.EscapeDataString(metric) + VALUE);

            // The value object is serialized by ToJson under the key value, so its JSON type
            // follows its runtime type, e.g. 21.5 stays a number.
            var request = new HttpRequestMessage(method, URL)
            {
                Content = new StringContent((new
                {
                    value = value
                }).ToJson(), Encoding.UTF8, MimeTypeJson)
            }; ;
            // Token sent as a Bearer header.
            request.Headers.Authorization = new AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);

            var firebase = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                firebase?.StartMetric(URL.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // A rejected write comes back as a normal response with the server's status.
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebase?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                return response;
            }
            catch
            {
                firebase?.StopMetric();
                // A 409 here may mean the write never reached the server.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                // The client is disposed on every path, as in every other method here.
                client.Dispose();
            }
        }
    }
}
