// Stands in for the web side of a device (a CPCO controller's web server, v1 or v2, or a PGDX display): HTTP on
// loopback over the device's memory, announced over mDNS (Makaretu.Dns.Multicast) with the device's TXT records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Makaretu.Dns;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebDevice
{
    /// <summary>
    /// Serves one device's web API over its memory (16-bit registers, high byte first, as its Modbus side keeps them):
    /// <list type="bullet">
    /// <item>CPCO v1 (service _cpco-web._tcp): GET /rest/parameters {name: value}; PUT /rest/parameters/{name} {value}.</item>
    /// <item>CPCO v2 (service _cpco-web2._tcp), replies {payload, error}: GET /rest/nonce.cgi behind HTTP digest gives the
    /// nonce; POST /rest/login.cgi {username, password}; the rest needs the header X-Authorization: Digest ... computed
    /// over that nonce: variables.cgi (POST read {names}, PUT write {variables:[{name, value}]}), system/info.cgi,
    /// alarms/active.cgi, alarms/history.cgi (POST, DELETE), alarms/info.cgi, alarms/reset.cgi, logs/data.cgi.</item>
    /// <item>PGDX (service _pgdx._tcp): POST /api/login {username, password} gives {token}, sent after as Bearer;
    /// GET /api/variables lists the variables, POST reads {names} as {name: value}, PUT /api/variables/{name} {value}
    /// writes; POST /api/groups/{group}/activate and /deactivate; POST /api/logout ends the sessions.</item>
    /// </list>
    /// </summary>
    public class WebDeviceServer : IDisposable
    {
        public const string CpcoV1Service = "_cpco-web._tcp", CpcoV2Service = "_cpco-web2._tcp", PgdxService = "_pgdx._tcp";

        /// <summary>Seconds between two samples of the variables in the device's log.</summary>
        public const int LogPeriodSeconds = 60;

        private readonly object sync = new object();
        private readonly HttpListener listener = new HttpListener();
        private readonly string nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly HashSet<string> activeGroups = new HashSet<string>();
        private readonly List<(int id, DateTime timestamp, int status)> alarmHistory = new List<(int, DateTime, int)>();
        private readonly List<(DateTime time, object[] values)> log = new List<(DateTime, object[])>();
        private MulticastService multicast;
        private ServiceDiscovery discovery;

        public WebDeviceSettings Settings { get; }

        /// <summary>The device's memory.</summary>
        public byte[] Memory { get; }

        public int Port { get; private set; }

        /// <summary>The variables groups a PGDX client has activated.</summary>
        public IReadOnlyCollection<string> ActiveGroups { get { lock (sync) return activeGroups.ToArray(); } }

        public WebDeviceServer(WebDeviceSettings settings)
        {
            Settings = settings;
            Memory = new byte[settings.MemorySize];
        }

        public static string ServiceType(WebDeviceKind kind) =>
            kind == WebDeviceKind.CpcoV1 ? CpcoV1Service : kind == WebDeviceKind.CpcoV2 ? CpcoV2Service : PgdxService;

        /// <summary>The TXT records it announces.</summary>
        public IEnumerable<string> Txt() => new[]
        {
            $"Uuid={Settings.Uuid:X16}", $"HWCode={Settings.HWCode}", $"MachineType={Settings.MachineType}", $"FWRelease={Settings.FirmwareRelease}",
            $"OemId={Settings.OemId}", $"MachineCode={Settings.MachineCode}", $"ProjectGuid={Settings.ProjectGuid}",
            $"ProjectVersion={Settings.ProjectVersion}", "OV_MachineCode=", "OV_OemId=",
        };

        public void Start()
        {
            Port = Settings.Port;
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Parse(Settings.Host), 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener.Prefixes.Add($"http://{Settings.Host}:{Port}/");
            listener.Start();
            Sample();
            _ = Task.Run(Serve);
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    await Task.Delay(LogPeriodSeconds * 1000);
                    Sample();
                }
            });
            if (!Settings.Announce)
                return;
            multicast = new MulticastService(nics => NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)) { UseIpv6 = false };
            discovery = new ServiceDiscovery(multicast);
            var profile = new ServiceProfile(Settings.Name, ServiceType(Settings.Kind), (ushort)Port, new[] { IPAddress.Parse(Settings.Host) });
            foreach (string txt in Txt())
                profile.AddProperty(txt.Substring(0, txt.IndexOf('=')), txt.Substring(txt.IndexOf('=') + 1));
            discovery.Advertise(profile);
            multicast.Start();
            discovery.Announce(profile);
        }

        public void Dispose()
        {
            discovery?.Dispose();
            multicast?.Dispose();
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }

        /// <summary>The value of <paramref name="variable"/> as text (invariant culture).</summary>
        public string Read(WebVariable variable)
        {
            lock (Memory)
            {
                int at = variable.Register * 2;
                switch (variable.Type)
                {
                    case "REAL":
                        return BitConverter.Int32BitsToSingle(Memory[at] << 24 | Memory[at + 1] << 16 | Memory[at + 2] << 8 | Memory[at + 3]).ToString(CultureInfo.InvariantCulture);
                    case "BOOL":
                        return (Memory[at] | Memory[at + 1]) != 0 ? "1" : "0";
                    default:
                        return ((short)(Memory[at] << 8 | Memory[at + 1])).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>Writes <paramref name="text"/> into <paramref name="variable"/>; the reason when it is refused.</summary>
        public string Write(WebVariable variable, string text)
        {
            if (variable.ReadOnly)
                return "read only";
            text = text?.Trim() ?? string.Empty;
            int bits;
            if (variable.Type == "REAL")
            {
                if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float real) || OutOfRange(variable, real))
                    return "invalid value";
                bits = BitConverter.SingleToInt32Bits(real);
            }
            else if (variable.Type == "BOOL")
            {
                if (text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase))
                    bits = 1;
                else if (text == "0" || text.Equals("false", StringComparison.OrdinalIgnoreCase))
                    bits = 0;
                else
                    return "invalid value";
            }
            else if (!short.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out short integer) || OutOfRange(variable, integer))
                return "invalid value";
            else
                bits = integer;

            bool wasActive = variable.Alarm && Read(variable) != "0";
            lock (Memory)
            {
                int at = variable.Register * 2;
                if (variable.Type == "REAL")
                {
                    Memory[at++] = (byte)(bits >> 24);
                    Memory[at++] = (byte)(bits >> 16);
                }
                Memory[at] = (byte)(bits >> 8);
                Memory[at + 1] = (byte)bits;
            }
            if (variable.Alarm && wasActive != (bits != 0))
                lock (sync)
                    alarmHistory.Add((AlarmId(variable), DateTime.UtcNow, bits != 0 ? 1 : 0));
            return null;
        }

        private static bool OutOfRange(WebVariable variable, double value) =>
            variable.Min != null && value < double.Parse(variable.Min, CultureInfo.InvariantCulture) ||
            variable.Max != null && value > double.Parse(variable.Max, CultureInfo.InvariantCulture);

        private int AlarmId(WebVariable variable) => Settings.Variables.IndexOf(variable) + 1;

        private WebVariable Find(string name) => Settings.Variables.FirstOrDefault(v => v.Name == name);

        private void Sample()
        {
            object[] values = Settings.Variables.Select(v => (object)Read(v)).ToArray();
            lock (sync)
                log.Add((DateTime.UtcNow, values));
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject json = null;
            try
            {
                json = body.Length > 0 ? JObject.Parse(body) : new JObject();
            }
            catch (JsonException)
            {
                Reply(context, 400, null);
                return;
            }
            string path = request.Url.AbsolutePath;
            try
            {
                switch (Settings.Kind)
                {
                    case WebDeviceKind.CpcoV1: AnswerCpcoV1(context, path, json); break;
                    case WebDeviceKind.CpcoV2: AnswerCpcoV2(context, path, json); break;
                    default: AnswerPgdx(context, path, json); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException)
            {
                Reply(context, 400, null);
            }
        }

        private void AnswerCpcoV1(HttpListenerContext context, string path, JObject json)
        {
            string method = context.Request.HttpMethod;
            if (method == "GET" && path == "/rest/parameters")
                Reply(context, 200, Settings.Variables.ToDictionary(v => v.Name, Read));
            else if (method == "PUT" && path.StartsWith("/rest/parameters/"))
            {
                WebVariable variable = Find(Uri.UnescapeDataString(path.Substring("/rest/parameters/".Length)));
                string error = variable == null ? "unknown" : Write(variable, (string)json["value"]);
                Reply(context, variable == null ? 404 : error == null ? 200 : 400, error == null ? null : new { error });
            }
            else
                Reply(context, 404, null);
        }

        private void AnswerCpcoV2(HttpListenerContext context, string path, JObject json)
        {
            string method = context.Request.HttpMethod;
            if (path == "/rest/nonce.cgi")
            {
                if (DigestValid(context.Request.Headers["Authorization"], method))
                    Reply(context, 200, new { payload = new { nonce, realm = Settings.Realm, QOP = "auth" }, error = 0 });
                else
                {
                    context.Response.AddHeader("WWW-Authenticate", $"Digest realm=\"{Settings.Realm}\", nonce=\"{nonce}\", qop=\"auth\", algorithm=MD5");
                    Reply(context, 401, null);
                }
                return;
            }
            if (path == "/rest/login.cgi" && method == "POST")
            {
                bool valid = (string)json["username"] == Settings.User && (string)json["password"] == Settings.Password;
                string token = valid ? NewToken() : null;
                Reply(context, valid ? 200 : 401, new
                {
                    payload = valid ? new { token, username = Settings.User, expiredAt = (int)DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds() } : null,
                    error = valid ? 0 : 401,
                });
                return;
            }
            if (!DigestValid(context.Request.Headers["X-Authorization"], method))
            {
                Reply(context, 401, new { payload = (object)null, error = 401 });
                return;
            }
            switch ($"{method} {path}")
            {
                case "POST /rest/variables.cgi":
                    var names = json["names"]?.ToObject<string[]>() ?? new string[0];
                    Reply(context, 200, new
                    {
                        payload = new
                        {
                            variables = names.Select(Find).Where(v => v != null).Select(v => new
                            {
                                name = v.Name, description = v.Description, type = v.Type, access = v.ReadOnly ? "R" : "RW", value = Read(v),
                            }),
                        },
                        error = 0,
                    });
                    break;
                case "PUT /rest/variables.cgi":
                    var refused = new List<object>();
                    foreach (JToken item in json["variables"] ?? new JArray())
                    {
                        WebVariable variable = Find((string)item["name"]);
                        string error = variable == null ? "unknown" : Write(variable, (string)item["value"]);
                        if (error != null)
                            refused.Add(new { name = (string)item["name"], error });
                    }
                    Reply(context, 200, new { payload = new { variables = refused }, error = 0 });
                    break;
                case "GET /rest/system/info.cgi":
                    Reply(context, 200, new
                    {
                        payload = new
                        {
                            payload = new
                            {
                                time = DateTime.UtcNow.ToString("o"), timezone = "UTC", deviceUID = Settings.Uuid.ToString(CultureInfo.InvariantCulture),
                                projectGuid = Settings.ProjectGuid.ToString(), projectVersion = Settings.ProjectVersion, bootVersion = Settings.FirmwareRelease,
                                osVersion = Settings.FirmwareRelease, core = Settings.HWCode,
                            },
                        },
                        error = 0,
                    });
                    break;
                case "POST /rest/alarms/active.cgi":
                    Reply(context, 200, new { payload = new { alarms = Alarms().Where(a => Read(a) != "0").Select(AlarmInfo) }, error = 0 });
                    break;
                case "GET /rest/alarms/info.cgi":
                    Reply(context, 200, new { payload = new { alarms = Alarms().Select(AlarmInfo) }, error = 0 });
                    break;
                case "POST /rest/alarms/history.cgi":
                    lock (sync)
                        Reply(context, 200, new { payload = new { alarms = alarmHistory.Select(a => new { a.id, a.timestamp, a.status }).ToArray() }, error = 0 });
                    break;
                case "DELETE /rest/alarms/history.cgi":
                    lock (sync)
                        alarmHistory.Clear();
                    Reply(context, 200, new { payload = new { }, error = 0 });
                    break;
                case "GET /rest/alarms/reset.cgi":
                    foreach (WebVariable alarm in Alarms().Where(a => !a.ReadOnly))
                        Write(alarm, "0");
                    Reply(context, 200, new { payload = new { }, error = 0 });
                    break;
                case "POST /rest/logs/data.cgi":
                    Reply(context, 200, new { payload = Logs(json), error = 0 });
                    break;
                default:
                    Reply(context, 404, new { payload = (object)null, error = 404 });
                    break;
            }
        }

        private IEnumerable<WebVariable> Alarms() => Settings.Variables.Where(v => v.Alarm);

        private object AlarmInfo(WebVariable alarm) => new { id = AlarmId(alarm), name = alarm.Name, desc = alarm.Description };

        /// <summary>The device's log (one, id 1): the samples of every variable, between start and stop when given.</summary>
        private object Logs(JObject json)
        {
            DateTime start = json["start"]?.Type == JTokenType.String ? DateTime.Parse((string)json["start"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) : DateTime.MinValue;
            DateTime stop = json["stop"]?.Type == JTokenType.String ? DateTime.Parse((string)json["stop"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) : DateTime.MaxValue;
            string ids = (string)json["ids"];
            List<(DateTime time, object[] values)> samples;
            lock (sync)
                samples = log.Where(s => s.time >= start && s.time <= stop).ToList();
            bool wanted = ids == null || ids.Split(',').Contains("1");
            return new
            {
                Geolocation = string.Empty, TimeZone = "+00:00", TimeZoneName = "UTC", DeviceTime = DateTime.UtcNow, RetrievingTime = DateTime.UtcNow,
                TimeAdjustment = 0, DeviceUID = Settings.Uuid.ToString(CultureInfo.InvariantCulture), ProjectGuid = Settings.ProjectGuid.ToString(),
                ProjectVersion = Settings.ProjectVersion, ModelGeometry = string.Empty,
                Logs = wanted ? new[]
                {
                    new
                    {
                        ID = "1", Kind = "Periodic", Name = "Variables", TimeStamps = samples.Select(s => s.time).ToArray(),
                        Variables = Settings.Variables.Select((v, i) => new { v.Name, Values = samples.Select(s => s.values[i]).ToArray() }).ToArray(),
                    },
                } : new object[0],
            };
        }

        /// <summary>
        /// Whether <paramref name="header"/> ("Digest username=..., realm, nonce, uri, qop, nc, cnonce, response") answers
        /// this device's nonce with its user's password (MD5: HA1 = user:realm:password, HA2 = method:uri).
        /// </summary>
        private bool DigestValid(string header, string method)
        {
            if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return false;
            var fields = Regex.Matches(header.Substring(7), "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))")
                .ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
            string Field(string name) => fields.TryGetValue(name, out string value) ? value : string.Empty;
            if (Field("username") != Settings.User || Field("nonce") != nonce)
                return false;
            string ha1 = Md5($"{Settings.User}:{Settings.Realm}:{Settings.Password}");
            string ha2 = Md5($"{method}:{Field("uri")}");
            return Field("response") == Md5($"{ha1}:{nonce}:{Field("nc")}:{Field("cnonce")}:{Field("qop")}:{ha2}");
        }

        private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        private string NewToken()
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (sync)
                tokens.Add(token);
            return token;
        }

        private void AnswerPgdx(HttpListenerContext context, string path, JObject json)
        {
            string method = context.Request.HttpMethod;
            if (method == "POST" && path == "/api/login")
            {
                bool valid = (string)json["username"] == Settings.User && (string)json["password"] == Settings.Password;
                Reply(context, valid ? 200 : 401, valid ? new { token = NewToken() } : null);
                return;
            }
            if (method == "POST" && path == "/api/logout")
            {
                lock (sync)
                {
                    tokens.Clear();
                    activeGroups.Clear();
                }
                Reply(context, 200, null);
                return;
            }
            string authorization = context.Request.Headers["Authorization"] ?? string.Empty;
            bool signedIn;
            lock (sync)
                signedIn = authorization.StartsWith("Bearer ") && tokens.Contains(authorization.Substring(7));
            if (!signedIn)
            {
                Reply(context, 401, null);
                return;
            }
            Match group = Regex.Match(path, "^/api/groups/([^/]+)/(activate|deactivate)$");
            if (method == "POST" && group.Success)
            {
                lock (sync)
                {
                    string name = Uri.UnescapeDataString(group.Groups[1].Value);
                    if (group.Groups[2].Value == "activate")
                        activeGroups.Add(name);
                    else
                        activeGroups.Remove(name);
                }
                Reply(context, 200, null);
            }
            else if (method == "GET" && path == "/api/variables")
                Reply(context, 200, Settings.Variables.Select(v => new { name = v.Name, description = v.Description, dataKind = v.Type, min = v.Min, max = v.Max, readOnly = v.ReadOnly }));
            else if (method == "POST" && path == "/api/variables")
                Reply(context, 200, (json["names"]?.ToObject<string[]>() ?? new string[0]).Select(Find).Where(v => v != null).ToDictionary(v => v.Name, Read));
            else if (method == "PUT" && path.StartsWith("/api/variables/"))
            {
                WebVariable variable = Find(Uri.UnescapeDataString(path.Substring("/api/variables/".Length)));
                string error = variable == null ? "unknown" : Write(variable, (string)json["value"]);
                Reply(context, variable == null ? 404 : error == null ? 200 : 400, error == null ? null : new { error });
            }
            else
                Reply(context, 404, null);
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            try
            {
                context.Response.StatusCode = status;
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
                // The client went away.
            }
        }
    }
}
