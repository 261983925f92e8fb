// Part of the stand-in for the cloud servers: the portal that 004's WelsaliaAPI calls (accounts, and the remote plants
// of Welsalia/Tera). Its data is the JSON file CloudSettings.PortalFile, read when first needed:
//   { "users":  [ { "name", "password", "tenant" (optional: any when missing), "surname", "langs",
//                   "profiles": { "contentmanager": [ "developer", ... ] } } ],
//     "plants": [ { "id", "descr": { "en": "..." }, "timezone", ...,
//                   "devices": [ { "id", "descr", "oem_id", "mac_code", "is_offline", ...,
//                                  "models": [ { "id", "code", "ismain", "descr" } ],
//                                  "metrics": [ { "id", "type" (0 int, 1 real, 2 bool, 3 string), "iswriteable", "um",
//                                                 "min", "max", "descr", "value" } ] } ] } ] }
// It signs its own tokens (HS256 JWT with exp); the metric values live in memory, where writes change them.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Cloud
{
    /// <summary>The portal's API over its data.</summary>
    public class Portal
    {
        public const string PlantsPath = "/api/tera/plants";

        /// <summary>Most metrics one values request may name.</summary>
        public const int MaxValues = 50;

        private readonly CloudSettings settings;
        private readonly object sync = new object();
        /// <summary>
        /// The signing key is drawn anew on each run of this stub, so a token issued before a
        /// restart is refused with 401 after it.
        /// </summary>
        private readonly byte[] key = RandomNumberGenerator.GetBytes(32);
        private JsonObject loaded;

        public Portal(CloudSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>The data, read from the file at its first use.</summary>
        private JsonObject data
        {
            get
            {
                // The file is read at most once. When it is missing, loaded stays null and each
                // access yields a new empty object, so the portal then has no users or plants.
                lock (sync)
                    return loaded ?? (loaded = settings.PortalFile != null && File.Exists(settings.PortalFile)
                        ? JsonNode.Parse(File.ReadAllText(settings.PortalFile)) as JsonObject ?? new JsonObject()
                        : null) ?? new JsonObject();
            }
        }

        /// <summary>The names that the app reported for devices (PATCH /devices/{serial}), by serial.</summary>
        public ConcurrentDictionary<string, string> ReportedNames { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>The value the portal holds for a metric of a device (null when there is none).</summary>
        public JsonNode Value(string plant, string device, string code)
        {
            lock (sync)
                return Metric(Device(plant, device), code)?["value"]?.DeepClone();
        }

        public void Map(WebApplication app)
        {
            app.MapPost("/auth/token", Token);
            app.MapMethods("/devices/{serial}", new[] { "PATCH" }, ReportName);
            app.MapGet("/api/users/{name}", (HttpRequest request, string name) => Authorized(request, () => User(name)));
            app.MapGet(PlantsPath, (HttpRequest request) => Authorized(request, () => Page(request, Plants().Select(p => Without(p, "devices")))));
            app.MapGet(PlantsPath + "/{plant}/devices", (HttpRequest request, string plant) => Authorized(request, () =>
                Plant(plant) is JsonObject found
                    ? Page(request, List(found, "devices").Select(d => Without(d, "models", "metrics")))
                    : NotFound("unknown plant")));
            app.MapGet(PlantsPath + "/{plant}/devices/{device}/models", (HttpRequest request, string plant, string device) =>
                Authorized(request, () => Device(plant, device) is JsonObject found ? Page(request, List(found, "models")) : NotFound("unknown device")));
            app.MapGet(PlantsPath + "/{plant}/devices/{device}/metrics", (HttpRequest request, string plant, string device) =>
                Authorized(request, () => Device(plant, device) is JsonObject found ? Page(request, List(found, "metrics").Select(m => Without(m, "value"))) : NotFound("unknown device")));
            app.MapMethods(PlantsPath + "/{plant}/devices/{device}/values", new[] { "PATCH" }, async (HttpRequest request, string plant, string device) =>
            {
                JsonNode body = await Body(request);
                return Authorized(request, () => Values(plant, device, body));
            });
            app.MapMethods(PlantsPath + "/{plant}/devices/{device}/metrics/{code}/value", new[] { "GET", "PATCH" }, async (HttpRequest request, string plant, string device, string code) =>
            {
                JsonNode body = request.Method == "PATCH" ? await Body(request) : null;
                return Authorized(request, () => MetricValue(plant, device, code, request.Method == "PATCH", body));
            });
        }

        private async Task<IResult> Token(HttpRequest request)
        {
            JsonNode body = await Body(request);
            string tenant = Text(body, "tenant"), name = Text(body, "name"), password = Text(body, "password");
            JsonObject user = List(data, "users").FirstOrDefault(u => Text(u, "name") == name);
            // Passwords are compared as plain text from the file. A user with no tenant accepts
            // any non-empty tenant, and a set tenant is compared without regard to case.
            if (tenant == "" || name == "" || password == "" || user == null || Text(user, "password") != password
                || Text(user, "tenant") is var own && own != "" && !own.Equals(tenant, StringComparison.OrdinalIgnoreCase))
                return Results.Json(new { error = "wrong credentials" }, statusCode: StatusCodes.Status401Unauthorized);

            long expiry = DateTimeOffset.UtcNow.Add(settings.TokenLifetime).ToUnixTimeSeconds();
            return Results.Json(new { jwt = CloudAuth.MakeToken(key, new JsonObject { ["sub"] = name, ["tenant"] = tenant, ["exp"] = expiry }) });
        }

        private async Task<IResult> ReportName(HttpRequest request, string serial)
        {
            string name = Text(await Body(request), "name");
            if (name == "")
                return Results.Json(new { error = "no name" }, statusCode: StatusCodes.Status400BadRequest);
            // This stub only records the name by serial for readers of ReportedNames. No device in
            // the plant data changes.
            ReportedNames[serial] = name;
            return Results.Json(new { id = serial, name });
        }

        private IResult User(string name)
        {
            JsonObject user = List(data, "users").FirstOrDefault(u => Text(u, "name") == name);
            if (user == null)
                return NotFound("unknown user");
            var result = (JsonObject)Without(user, "password", "tenant");
            result["id"] = name;
            return Results.Content(result.ToJsonString(), "application/json");
        }

        private IResult Values(string plant, string device, JsonNode body)
        {
            string[] codes = (body?["metrics"] as JsonArray)?.Select(m => Text(m, "code")).ToArray();
            if (codes == null || codes.Length == 0 || codes.Length > MaxValues)
                return Results.Json(new { error = $"name 1 to {MaxValues} metrics" }, statusCode: StatusCodes.Status400BadRequest);
            lock (sync)
            {
                JsonObject found = Device(plant, device);
                if (found == null)
                    return NotFound("unknown device");
                // An offline device answers 504 at once in this stub.
                if (Offline(found))
                    return Results.StatusCode(StatusCodes.Status504GatewayTimeout);
                var metrics = new JsonArray();
                foreach (string code in codes)
                    if (Metric(found, code) is JsonObject metric)
                        metrics.Add(new JsonObject { ["code"] = code, ["value"] = metric["value"]?.DeepClone() });
                return Results.Content(new JsonObject { ["metrics"] = metrics }.ToJsonString(), "application/json");
            }
        }

        private IResult MetricValue(string plant, string device, string code, bool write, JsonNode body)
        {
            lock (sync)
            {
                JsonObject found = Device(plant, device);
                JsonObject metric = Metric(found, code);
                if (metric == null)
                    return NotFound(found == null ? "unknown device" : "unknown metric");
                if (Offline(found))
                    return Results.StatusCode(StatusCodes.Status504GatewayTimeout);
                if (write)
                {
                    if (metric["iswriteable"]?.GetValueKind() == JsonValueKind.False)
                        return Results.Json(new { error = "read-only metric" }, statusCode: StatusCodes.Status403Forbidden);
                    if (!(body is JsonObject written) || !written.ContainsKey("value"))
                        return Results.Json(new { error = "no value" }, statusCode: StatusCodes.Status400BadRequest);
                    // The new value is kept only in memory. Nothing checks it against type, min,
                    // max or um, and the file is not rewritten.
                    metric["value"] = written["value"]?.DeepClone();
                }
                return Results.Content(new JsonObject { ["value"] = metric["value"]?.DeepClone() }.ToJsonString(), "application/json");
            }
        }

        /// <summary>Runs <paramref name="action"/> when the bearer token is one this portal signed and is in time.</summary>
        private IResult Authorized(HttpRequest request, Func<IResult> action)
        {
            string header = request.Headers.Authorization;
            JsonObject claims = header != null && header.StartsWith("Bearer ", StringComparison.Ordinal) ? CloudAuth.ReadToken(key, header.Substring(7).Trim()) : null;
            if (claims == null)
                return Results.Json(new { error = "invalid token" }, statusCode: StatusCodes.Status401Unauthorized);
            // Only the signature, through CloudAuth, and exp are checked here. Sub and tenant are
            // never compared with the user or plant asked for, so any token this portal signed
            // that is still in time opens every route.
            if ((long)claims["exp"] < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return Results.Json(new { error = "token expired" }, statusCode: StatusCodes.Status401Unauthorized);
            return action();
        }

        private static IResult Page(HttpRequest request, System.Collections.Generic.IEnumerable<JsonNode> items)
        {
            JsonNode[] all = items.ToArray();
            // This stub pages by size alone and ignores any other query parameter, so it always
            // answers the first items while size counts all of them. For example, 7 plants with
            // size=3 give three resources and size 7.
            long size = long.TryParse(request.Query["size"], out long asked) && asked > 0 ? asked : all.Length;
            var resources = new JsonArray(all.Take((int)Math.Min(size, all.Length)).Select(i => i.DeepClone()).ToArray());
            return Results.Content(new JsonObject { ["size"] = all.Length, ["resources"] = resources }.ToJsonString(), "application/json");
        }

        private System.Collections.Generic.IEnumerable<JsonObject> Plants() => List(data, "plants");

        private JsonObject Plant(string plant) => Plants().FirstOrDefault(p => Text(p, "id") == plant);

        private JsonObject Device(string plant, string device) =>
            Plant(plant) is JsonObject found ? List(found, "devices").FirstOrDefault(d => Text(d, "id") == device) : null;

        /// <summary>The metric <paramref name="code"/> names: the app writes a metric's code with a leading "@".</summary>
        private static JsonObject Metric(JsonObject device, string code) =>
            device == null ? null : List(device, "metrics").FirstOrDefault(m => Text(m, "id") == code.TrimStart('@'));

        private static bool Offline(JsonObject device) => device["is_offline"]?.GetValueKind() == JsonValueKind.True;

        private static System.Collections.Generic.IEnumerable<JsonObject> List(JsonNode node, string name) =>
            (node?[name] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        private static JsonNode Without(JsonObject node, params string[] names)
        {
            var copy = (JsonObject)node.DeepClone();
            foreach (string name in names)
                copy.Remove(name);
            return copy;
        }

        private static string Text(JsonNode node, string name) =>
            node?[name] is JsonValue value && value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : "";

        private static IResult NotFound(string error) => Results.Json(new { error }, statusCode: StatusCodes.Status404NotFound);

        private static async Task<JsonNode> Body(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body);
            }
            catch (JsonException)
            {
                return null;
            }
        }

    }
}
