/*
 * Builds and sends signed HTTPS requests to a content-management endpoint. The endpoint handles
 * listing, preparing, describing and downloading packets, and uploading and downloading extra
 * files. Every public method creates its own cookie-backed HttpClient and targets one query-string
 * function on the same API path. Each request carries an AUTHAPP cookie from GetAuthAppCookie, and
 * the packet methods also send a bearer token as both a cookie and an Authorization header when
 * one is given. GetAuthAppCookie shares a lazily created device ID and a lock-guarded HMAC
 * instance across all calls. Exceptions raised during the send come back as a 409 Conflict
 * response instead of being thrown, and an optional metrics service is started before each send.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ObvaVex.CloudServices.Extensions.Contracts;

namespace ObvaVex.CloudServices
{
    public static class ContentManagerApi
    {
        public delegate void ProgressDelegate(long bytes, long totalBytes, long totalBytesExpected);
        /// <summary>
        /// Host used by ListPackets, PreparePacket, GetPacketFileInfo and DownloadPacket when their
        /// tenant argument is null; as a public delegate field it is evaluated on each call and can
        /// be reassigned at run time to change that fallback.
        /// </summary>
        public static Func<string> PUBLIC_TENANT = () => "shared.tenant.example";

        /// <summary>
        /// Request body that copies a stream to the network in BufferSize chunks and reports
        /// cumulative progress through OnProgress; the wrapped stream is owned by this content and
        /// disposed with it, and its Length is read for the total, so the stream must support
        /// Length, as the FileStream from ExtraUpload does.
        /// </summary>
        internal class ProgressableStreamContent : HttpContent
        {
            private const int defaultBufferSize = 4096;

            private Stream Content { get; }
            private int BufferSize { get; }
            /// <summary>
            /// Set on first serialization so that a resend either rewinds the stream or fails,
            /// instead of sending from wherever the previous read stopped.
            /// </summary>
            private bool ContentConsumed { get; set; }
            /// <summary>
            /// Receives (bytes sent so far, total bytes); when null no progress is reported.
            /// </summary>
            private Action<double, double> OnProgress { get; set; }

            public ProgressableStreamContent(Stream content, Action<double, double> onProgress = null, int bufferSize = defaultBufferSize)
            {
                if (content == null)
                {
                    throw new ArgumentNullException(nameof(content));
                }
                if (bufferSize <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bufferSize));
                }

                this.Content = content;
                this.BufferSize = bufferSize;
                this.OnProgress = onProgress;
            }

            /// <summary>
            /// PrepareContent runs before the background task so a second send rewinds or throws
            /// right away. Progress is reported before each chunk is written; for example a
            /// 10000-byte file with the 4096 default reports (4096, 10000), (8192, 10000) and
            /// (10000, 10000), and the loop ends when Read returns 0.
            /// </summary>
            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                PrepareContent();

                // The blocking Read and Write calls run on a thread-pool thread through Task.Run.
                return Task.Run(() =>
                {
                    var buffer = new Byte[this.BufferSize];
                    var size = this.Content.Length;
                    long uploaded = 0;

                        while (true)
                        {
                            var length = this.Content.Read(buffer, 0, buffer.Length);

                            if (length <= 0) break;

                            OnProgress?.Invoke(uploaded += length, size);

                            stream.Write(buffer, 0, length);
                        }
                });
            }

            /// <summary>
            /// Reports the stream's full Length with success, so the request carries a
            /// Content-Length header and the Headers.ContentLength that ExtraUpload hands to
            /// StartMetric is the file size.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = Content.Length;
                return true;
            }

            /// <summary>
            /// Disposing the content closes the wrapped stream; ExtraUpload depends on this,
            /// because disposing its request disposes this content and with it the opened file.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Content.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// The first call only marks the content consumed. Later calls rewind a seekable stream
            /// to 0 so the whole body is sent again, and throw for a non-seekable one because its
            /// data cannot be read twice.
            /// </summary>
            private void PrepareContent()
            {
                if (ContentConsumed)
                {
                    if (this.Content.CanSeek)
                    {
                        // If the stream can seek modify the position to 0, otherwise ObjectDisposedException will occur.
                        Content.Position = 0;
                    }
                    else
                    {
                        throw new InvalidOperationException("SR.net_http_content_stream_already_read");
                    }
                }

                ContentConsumed = true;
            }
        }

        private const string HTTP_METHOD_POST = "POST";
        private const string HTTP_METHOD_GET = "GET";

        /// <summary>
        /// Every request goes to this one script path; the operation is chosen by the FUNCTION_KEY
        /// query value.
        /// </summary>
        private const string API_PATH = "/cmportal/api/v2/applica.php";

        private const string FUNCTION_KEY = "fun";

        private const string OEM_KEY = "oem";
        private const string PROJECT_KEY = "proj";
        private const string VERSION_KEY = "version";
        private const string ENVIRONMENT_KEY = "environment";
        private const string MACHINE_KEY = "machine";
        private const string PATH_KEY = "path";
        private const string REVISION_KEY = "packet_revision_id";
        private const string CODENAME_KEY = "codename";
        private const string CATEGORIES_KEY = "categories";
        private const string TAGS_KEY = "tags";

        private const string PACKET_KEY = "packet_download_id";

        /// <summary>
        /// Function names sent as the FUNCTION_KEY value; each public method also passes its own
        /// name to GetAuthAppCookie, where it becomes the signed uniq_id.
        /// </summary>
        private const string FUNCTION_LISTING = "get_packet_list";
        private const string FUNCTION_GET_INFO = "get_packet_files_info";
        private const string FUNCTION_PREPARE = "prepare_packet";
        private const string FUNCTION_DOWNLOAD = "download_packet";
        private const string FUNCTION_EXTRA_UPLOAD = "extra_upload";
        private const string FUNCTION_EXTRA_DOWNLOAD = "extra_download";

        public const string PRODUCTION_ENVIRONMENT = "PROD";

        private const string AUTHENTICATION_HEADER_SCHEME = "Bearer";

        private static string deviceID;

        /// <summary>
        /// A random GUID made on first use and reused in every AUTHAPP cookie for the rest of the
        /// process; it is kept only in memory.
        /// </summary>
        private static string DeviceID
        {
            get => deviceID ?? (deviceID = Guid.NewGuid().ToString());
        }

        private static HMACSHA256 hMACSHA;

        /// <summary>
        /// Serializes ComputeHash on the shared HMACSHA256, because one HMAC instance holds
        /// internal state while hashing and cannot serve two threads at once.
        /// </summary>
        private static readonly object hMACSHALock = new object();

        /// <summary>
        /// Lazily created HMACSHA256 keyed with the UTF-8 bytes of a fixed string; this one
        /// instance signs every AUTHAPP cookie.
        /// </summary>
        private static HMACSHA256 HMACSHA
        {
            get => hMACSHA ?? (hMACSHA = new HMACSHA256(Encoding.UTF8.GetBytes("HMAC_KEY_PLACEHOLDER")));
        }

        #region Public Functions

        /// <summary>
        /// GET for the packet list with a 15-second timeout. Only machine is URL-escaped, with null
        /// becoming empty; oem, project, version and environment are inserted as given and must
        /// already be query-safe. A null token sends only the AUTHAPP cookie; otherwise the token
        /// goes both in the AUTHJWT cookie and in a Bearer header.
        /// </summary>
        public static async Task<HttpResponseMessage> ListPackets(string oem, string project, string version, string machine, string environment, string tenant, string token, IFirebasePerformanceService firebasePerformance = null)
        {
            var cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer
            };
            var client = new HttpClient(handler);

            client.Timeout = TimeSpan.FromMilliseconds(15000);

            var method = new HttpMethod(HTTP_METHOD_GET);
            var url = new Uri($"https://{tenant ?? PUBLIC_TENANT()}{API_PATH}?{FUNCTION_KEY}={FUNCTION_LISTING}&{OEM_KEY}={oem}&{PROJECT_KEY}={project}&{VERSION_KEY}={version}&{MACHINE_KEY}={Uri.EscapeDataString(machine ?? "")}&{ENVIRONMENT_KEY}={environment}");

            var request = new HttpRequestMessage(method, url);

            cookieContainer.Add(url, new Cookie("AUTHAPP", GetAuthAppCookie(FUNCTION_LISTING)));
            if (!(token is null))
            {
                cookieContainer.Add(url, new Cookie("AUTHJWT", token));

                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);
            }

            // With no service passed in, one is resolved from the container; the null-conditional
            // calls below let the request go ahead even if that resolution yields null.
            if (firebasePerformance is null)
            {
                firebasePerformance = IoC.Instance.Resolve<IFirebasePerformanceService>();
            }

            try
            {
                // A GET has no content, so the request size given to StartMetric is 0.
                firebasePerformance?.StartMetric(url.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // ResponseContentRead buffers the whole body before returning, so the 15-second
                // timeout covers the body download too.
                var result = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebasePerformance?.SendMetric((int)result.StatusCode, result.Content?.Headers.ContentLength ?? 0);
                return result;
            }
            catch (Exception)
            {
                firebasePerformance?.StopMetric();
                // Any failure during the send, a timeout included, is returned as a 409 Conflict
                // response, so callers cannot tell it apart from a real 409 by status alone.
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// Asks the server to prepare a revision's packet, passing categories and tags as
        /// comma-joined lists; e.g. categories ["a","b"] and no tags give categories=a,b&amp;tags=.
        /// None of these values is escaped. A null categories or tags makes string.Join throw
        /// before the try block, so that exception reaches the caller. No timeout is set, so the
        /// HttpClient default applies.
        /// </summary>
        public static async Task<HttpResponseMessage> PreparePacket(int revisionID, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string apptype, IFirebasePerformanceService firebasePerformance = null)
        {
            var cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer
            };
            var client = new HttpClient(handler);

            var method = new HttpMethod(HTTP_METHOD_GET);
            var url = new Uri(string.Format("https://{0}{1}?{2}={3}&{4}={5}&{6}={7}&{8}={9}&{10}={11}",
                                             tenant ?? PUBLIC_TENANT(), API_PATH,
                                             FUNCTION_KEY, FUNCTION_PREPARE,
                                             REVISION_KEY, revisionID,
                                             CODENAME_KEY, apptype,
                                             CATEGORIES_KEY, string.Join(",", categories),
                                             TAGS_KEY, string.Join(",", tags))
                             );

            var request = new HttpRequestMessage(method, url);

            cookieContainer.Add(url, new Cookie("AUTHAPP", GetAuthAppCookie(FUNCTION_PREPARE)));
            if (!(token is null))
            {
                cookieContainer.Add(url, new Cookie("AUTHJWT", token));

                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);
            }

            if (firebasePerformance is null)
            {
                firebasePerformance = IoC.Instance.Resolve<IFirebasePerformanceService>();
            }

            try
            {
                firebasePerformance?.StartMetric(url.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var result = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebasePerformance?.SendMetric((int)result.StatusCode, result.Content?.Headers.ContentLength ?? 0);
                return result;
            }
            catch (Exception)
            {
                firebasePerformance?.StopMetric();
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// Same request shape, cookies and error handling as PreparePacket, but calls
        /// get_packet_files_info to ask for the revision's file information.
        /// </summary>
        public static async Task<HttpResponseMessage> GetPacketFileInfo(int revisionID, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string apptype, IFirebasePerformanceService firebasePerformance = null)
        {
            var cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer
            };
            var client = new HttpClient(handler);

            var method = new HttpMethod(HTTP_METHOD_GET);
            var url = new Uri(string.Format("https://{0}{1}?{2}={3}&{4}={5}&{6}={7}&{8}={9}&{10}={11}",
                                             tenant ?? PUBLIC_TENANT(), API_PATH,
                                             FUNCTION_KEY, FUNCTION_GET_INFO,
                                             REVISION_KEY, revisionID,
                                             CODENAME_KEY, apptype,
                                             CATEGORIES_KEY, string.Join(",", categories),
                                             TAGS_KEY, string.Join(",", tags))
                             );

            var request = new HttpRequestMessage(method, url);

            cookieContainer.Add(url, new Cookie("AUTHAPP", GetAuthAppCookie(FUNCTION_GET_INFO)));
            if (!(token is null))
            {
                cookieContainer.Add(url, new Cookie("AUTHJWT", token));

                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);
            }

            if (firebasePerformance is null)
            {
                firebasePerformance = IoC.Instance.Resolve<IFirebasePerformanceService>();
            }

            try
            {
                firebasePerformance?.StartMetric(url.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var result = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebasePerformance?.SendMetric((int)result.StatusCode, result.Content?.Headers.ContentLength ?? 0);
                return result;
            }
            catch (Exception)
            {
                firebasePerformance?.StopMetric();
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// GET for a prepared packet by its download ID, which is inserted into the query
        /// unescaped.
        /// </summary>
        public static async Task<HttpResponseMessage> DownloadPacket(string packetID, string tenant, string token, IFirebasePerformanceService firebasePerformance = null)
        {
            var cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer
            };
            var client = new HttpClient(handler);

            var method = new HttpMethod(HTTP_METHOD_GET);
            var url = new Uri($"https://{tenant ?? PUBLIC_TENANT()}{API_PATH}?{FUNCTION_KEY}={FUNCTION_DOWNLOAD}&{PACKET_KEY}={packetID}");

            var request = new HttpRequestMessage(method, url);

            cookieContainer.Add(url, new Cookie("AUTHAPP", GetAuthAppCookie(FUNCTION_DOWNLOAD)));
            if (!(token is null))
            {
                cookieContainer.Add(url, new Cookie("AUTHJWT", token));

                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(AUTHENTICATION_HEADER_SCHEME, token);
            }

            if (firebasePerformance is null)
            {
                firebasePerformance = IoC.Instance.Resolve<IFirebasePerformanceService>();
            }

            try
            {
                firebasePerformance?.StartMetric(url.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                // ResponseHeadersRead returns as soon as headers arrive and leaves the body
                // unread; the caller then owns the response and its open body, which it can stream
                // with DownloadAsync.
                var result = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                return result;
            }
            catch (Exception)
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        /// <summary>
        /// POSTs a local file to the destination path on the given host, always with overwrite=1.
        /// There is no fallback to PUBLIC_TENANT and no token, so only the AUTHAPP cookie
        /// authenticates the call. onProgress receives (bytes sent, file size) from
        /// ProgressableStreamContent.
        /// </summary>
        public static async Task<HttpResponseMessage> ExtraUpload(string source, string destination, string publicTenant, Action<double, double> onProgress = null, IFirebasePerformanceService firebasePerformance = null)
        {
            var cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer
            };

            var client = new HttpClient(handler);

            var method = new HttpMethod(HTTP_METHOD_POST);
            var url = new Uri($"https://{publicTenant}{API_PATH}?{FUNCTION_KEY}={FUNCTION_EXTRA_UPLOAD}&{PATH_KEY}={Uri.EscapeDataString(destination ?? "")}&overwrite=1");

            // Opened outside the try, so a missing or locked file throws to the caller instead of
            // becoming a 409.
            var stream = File.Open(source, FileMode.Open, FileAccess.Read);

            var request = new HttpRequestMessage(method, url)
            {
                Content = new ProgressableStreamContent(stream, onProgress)
            };

            cookieContainer.Add(url, new Cookie("AUTHAPP", GetAuthAppCookie(FUNCTION_EXTRA_UPLOAD)));

            try
            {
                firebasePerformance?.StartMetric(url.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var result = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebasePerformance?.SendMetric((int)result.StatusCode, result.Content?.Headers.ContentLength ?? 0);
                return result;
            }
            catch (Exception)
            {
                firebasePerformance?.StopMetric();
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
            finally
            {
                // Disposing the request disposes its ProgressableStreamContent and so closes the
                // file, on success and failure alike; the returned response is left to the caller.
                request.Dispose();
            }
        }

        /// <summary>
        /// POSTs with no body to fetch the file at path from the given host. timeout is in
        /// milliseconds, and null keeps the HttpClient default. As in ExtraUpload, only the AUTHAPP
        /// cookie is sent.
        /// </summary>
        public static async Task<HttpResponseMessage> ExtraDownload(string path, string publicTenant, double? timeout = null, IFirebasePerformanceService firebasePerformance = null)
        {
            var cookieContainer = new CookieContainer();

            var handler = new HttpClientHandler
            {
                CookieContainer = cookieContainer
            };

            var client = new HttpClient(handler);

            if (!(timeout is null))
            {
                client.Timeout = TimeSpan.FromMilliseconds(timeout.Value);
            }

            var method = new HttpMethod(HTTP_METHOD_POST);
            var url = new Uri($"https://{publicTenant}{API_PATH}?{FUNCTION_KEY}={FUNCTION_EXTRA_DOWNLOAD}&{PATH_KEY}={Uri.EscapeDataString(path ?? "")}");

            var request = new HttpRequestMessage(method, url);

            cookieContainer.Add(url, new Cookie("AUTHAPP", GetAuthAppCookie(FUNCTION_EXTRA_DOWNLOAD)));

            try
            {
                firebasePerformance?.StartMetric(url.AbsoluteUri, method.Method, request.Content?.Headers.ContentLength ?? 0);
                var result = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                firebasePerformance?.SendMetric((int)result.StatusCode, result.Content?.Headers.ContentLength ?? 0);
                return result;
            }
            catch (Exception)
            {
                firebasePerformance?.StopMetric();
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Signs deviceID, timestamp and uniqID joined with no separators and hex-encodes the
        /// 32-byte HMAC as 64 lowercase characters. The four values go into a JSON object, which is
        /// returned Base64-encoded. For example, with timestamp "100" and message
        /// "get_packet_list", the signed text is the device ID followed by "100get_packet_list". A
        /// null message is replaced by a random GUID.
        /// </summary>
        private static string GetAuthAppCookie(string message = null)
        {
            var deviceID = DeviceID;
            var timestamp = GetUnixTimestamp();
            var uniqID = message ?? Guid.NewGuid().ToString();

            byte[] hash;
            lock (hMACSHALock)
            {
                hash = HMACSHA.ComputeHash(Encoding.UTF8.GetBytes(deviceID + timestamp + uniqID));
            }

            var sig = string.Concat(hash.Select(b => b.ToString($"x2")));

            string jTemp = JsonConvert.SerializeObject(new
            {
                device_id = deviceID,
                time_stamp = timestamp,
                uniq_id = uniqID,
                sig = sig
            });

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(jTemp));
        }

        /// <summary>
        /// Whole seconds since the Unix epoch as a decimal string; the cast truncates, so 90.7
        /// elapsed seconds gives "90".
        /// </summary>
        private static string GetUnixTimestamp()
        {
            return ((Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }

        #endregion
    }
}
