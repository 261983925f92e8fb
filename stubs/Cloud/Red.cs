// Part of the stand-in for the cloud servers: the Red cloud, over the data it is given (RedData).
// Identity under /red/auth (the app's INI [RED] BaseAuthURL): realms/{realm}/protocol/openid-connect/auth signs a user in
// (the login page asks the browser for the user's name and password, as HTTP Basic) and redirects to redirect_uri with
// a code, or with error=access_denied for a user it does not know; .../token takes the authorization_code (with the
// PKCE code_verifier when the request sent an S256 code_challenge) and refresh_token grants and gives JWTs (HS256, a key of this run) with their expiry.
// API under /red/api (INI [RED] BaseURL), with the access token as Bearer and the tenant in X-Tenant: gateways, a
// gateway's devices, the communities tree, gateway registration, units, invitations, and a device's values (504 while
// the device is offline). Refusals are JSON: timestamp, status, type, errors (field -> [{code, message}]).
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    /// <summary>The Red identity server and API.</summary>
    public class RedCloud
    {
        public const string AuthPath = "/red/auth";
        public const string ApiPath = "/red/api";

        private readonly CloudSettings settings;
        private readonly byte[] key = RandomNumberGenerator.GetBytes(32);
        private readonly ConcurrentDictionary<string, (string user, string client, string redirect, string challenge, DateTime expires)> codes =
            new ConcurrentDictionary<string, (string, string, string, string, DateTime)>();

        public RedCloud(CloudSettings settings)
        {
            this.settings = settings;
            Data = settings.RedFile != null ? Read(File.ReadAllText(settings.RedFile)) : new RedData();
        }

        /// <summary>What the cloud holds; what the app registers is added to it.</summary>
        public RedData Data { get; set; }

        /// <summary>Reads the data from JSON (names in camelCase).</summary>
        public static RedData Read(string json) => JsonSerializer.Deserialize<RedData>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web));

        public void Map(WebApplication app)
        {
            const string oidc = AuthPath + "/realms/{realm}/protocol/openid-connect";
            app.MapGet(oidc + "/auth", (HttpContext context, string realm) => Authorize(context, realm));
            app.MapPost(oidc + "/token", (HttpContext context, string realm) => Token(context, realm));
            app.MapGet(ApiPath + "/gateways", (HttpContext context) => Call(context, user => Results.Json(Gateways(user).Select(ToJson))));
            app.MapPost(ApiPath + "/gateways", async (HttpContext context) => Call(context, await Body(context), CreateGateway));
            app.MapGet(ApiPath + "/gateways/{id}/devices", (HttpContext context, string id) => Call(context, user =>
                Gateways(user).FirstOrDefault(g => g.Id == id) is RedGatewayData gateway ? Results.Json(gateway.Units.Select(ToJson)) : NotFound()));
            app.MapPost(ApiPath + "/gateways/{id}/units", async (HttpContext context, string id) => Call(context, await Body(context), (user, body) => AddUnit(user, id, body)));
            app.MapGet(ApiPath + "/communities/tree", (HttpContext context) => Call(context, user =>
                Results.Json(Data.AllCommunities.Where(c => user.Communities.Contains(c.Id)).Select(ToJson))));
            app.MapPost(ApiPath + "/plants/{plant}/invitations", async (HttpContext context, string plant) => Call(context, await Body(context), (user, body) => Invite(user, plant, body)));
            const string values = ApiPath + "/plants/{plant}/supervisors/{supervisor}/devices/{device}/values";
            app.MapPost(values, async (HttpContext context, string plant, string supervisor, string device) =>
                Call(context, await Body(context), (user, body) => ReadValues(user, plant, supervisor, device, body)));
            app.MapPut(values + "/{channel}", async (HttpContext context, string plant, string supervisor, string device, string channel) =>
                Call(context, await Body(context), (user, body) => WriteValue(user, plant, supervisor, device, channel, body)));
        }

        #region Identity

        private IResult Authorize(HttpContext context, string realm)
        {
            IQueryCollection query = context.Request.Query;
            string client = query["client_id"], redirect = query["redirect_uri"], state = query["state"];
            if (realm != Data.Realm || !Data.Clients.Contains(client) || query["response_type"] != "code" || !Uri.TryCreate(redirect, UriKind.Absolute, out _))
                return Results.Text("invalid request: realm, client, response type or redirect URI", statusCode: StatusCodes.Status400BadRequest);

            string header = context.Request.Headers.Authorization;
            if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal))
            {
                context.Response.Headers.WWWAuthenticate = $"Basic realm=\"{realm}\"";
                return Results.Text("sign in", statusCode: StatusCodes.Status401Unauthorized);
            }
            string[] login = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
            RedUserData user;
            lock (Data)
                user = Data.Users.FirstOrDefault(u => u.Username == login[0] && login.Length == 2 && u.Password == login[1]);
            string separator = redirect.Contains('?') ? "&" : "?";
            string stateParameter = "&state=" + Uri.EscapeDataString(state ?? string.Empty);
            if (user == null)
                return Results.Redirect(redirect + separator + "error=access_denied" + stateParameter);

            string code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            // A code_challenge sent with the plain method, or with no method at all, is not stored
            // here. A token request for that code then needs no code_verifier. Under the PKCE
            // standard, a server would instead compare such a challenge with the verifier as plain
            // text.
            codes[code] = (user.Username, client, redirect, query["code_challenge_method"] == "S256" ? query["code_challenge"].ToString() : null, DateTime.UtcNow.AddMinutes(1));
            return Results.Redirect(redirect + separator + "code=" + code + stateParameter);
        }

        private async Task<IResult> Token(HttpContext context, string realm)
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            string client = form["client_id"];
            if (realm != Data.Realm || !Data.Clients.Contains(client))
                return Results.Json(new { error = "invalid_client" }, statusCode: StatusCodes.Status401Unauthorized);

            string username;
            switch (form["grant_type"].ToString())
            {
                case "authorization_code":
                    if (!codes.TryRemove(form["code"].ToString(), out var issued) || issued.client != client || issued.redirect != form["redirect_uri"] || issued.expires < DateTime.UtcNow ||
                        (issued.challenge != null && issued.challenge != Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())))))
                        return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
                    username = issued.user;
                    break;
                case "refresh_token":
                    JsonObject refresh = ReadToken(form["refresh_token"], "Refresh");
                    if (refresh == null || (string)refresh["azp"] != client)
                        return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
                    username = (string)refresh["sub"];
                    break;
                default:
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: StatusCodes.Status400BadRequest);
            }

            lock (Data)
            {
                RedUserData user = Data.Users.FirstOrDefault(u => u.Username == username);
                if (user == null)
                    return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
                return Results.Json(new
                {
                    access_token = MakeToken(user, client, "Bearer", Data.AccessLifetime),
                    expires_in = Data.AccessLifetime,
                    refresh_token = MakeToken(user, client, "Refresh", Data.RefreshLifetime),
                    refresh_expires_in = Data.RefreshLifetime,
                    token_type = "Bearer",
                });
            }
        }

        private string MakeToken(RedUserData user, string client, string type, int lifetime)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var payload = new JsonObject
            {
                ["exp"] = now + lifetime,
                ["iat"] = now,
                ["jti"] = Guid.NewGuid().ToString(),
                ["typ"] = type,
                ["azp"] = client,
                ["sub"] = user.Username,
            };
            if (type == "Bearer")
            {
                payload["name"] = user.Name;
                payload["preferred_username"] = user.Username;
                payload["email"] = user.Email;
                payload["resource_access"] = new JsonObject(user.Roles.Select(r =>
                    KeyValuePair.Create(r.Key, (JsonNode)new JsonObject { ["roles"] = new JsonArray(r.Value.Select(role => (JsonNode)role).ToArray()) })));
            }
            return CloudAuth.MakeToken(key, payload);
        }

        /// <summary>The claims of a token of this server of <paramref name="type"/> still in time, or null.</summary>
        private JsonObject ReadToken(string token, string type)
        {
            JsonObject claims = CloudAuth.ReadToken(key, token);
            try
            {
                return (string)claims?["typ"] == type && (long)claims["exp"] >= DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidOperationException)
            {
                return null;
            }
        }

        #endregion

        #region API

        private static async Task<JsonObject> Body(HttpContext context)
        {
            try
            {
                return JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private IResult Call(HttpContext context, Func<RedUserData, IResult> work) => Call(context, null, (user, body) => work(user));

        /// <summary>Runs <paramref name="work"/> for the user of the bearer token, when the token and the tenant hold.</summary>
        private IResult Call(HttpContext context, JsonObject body, Func<RedUserData, JsonObject, IResult> work)
        {
            string header = context.Request.Headers.Authorization;
            JsonObject claims = header != null && header.StartsWith("Bearer ", StringComparison.Ordinal) ? ReadToken(header.Substring(7).Trim(), "Bearer") : null;
            lock (Data)
            {
                RedUserData user = claims == null ? null : Data.Users.FirstOrDefault(u => u.Username == (string)claims["sub"]);
                if (user == null || context.Request.Headers["X-Tenant"] != Data.Tenant)
                    return Error(StatusCodes.Status401Unauthorized, "unauthorized");
                return work(user, body ?? new JsonObject());
            }
        }

        /// <summary>A refusal: one error of <c>code</c> for each field named.</summary>
        public static IResult Error(int status, string type, params (string field, string code)[] errors)
        {
            var list = new JsonObject();
            foreach (var group in errors.GroupBy(e => e.field))
                list[group.Key] = new JsonArray(group.Select(e => (JsonNode)new JsonObject { ["code"] = e.code, ["message"] = $"{e.field}: {e.code}" }).ToArray());
            return Results.Json(new JsonObject
            {
                ["timestamp"] = DateTime.UtcNow.ToString("o"),
                ["status"] = status,
                ["type"] = type,
                ["errors"] = list,
            }, statusCode: status);
        }

        private static IResult NotFound() => Error(StatusCodes.Status404NotFound, "not.found", ("id", "api.error.serviceinstance.notfound"));

        private static IResult Invalid(params (string field, string code)[] errors) => Error(StatusCodes.Status400BadRequest, "validation", errors);

        /// <summary>The communities of the user, with their sub-communities.</summary>
        private List<RedCommunityData> Communities(RedUserData user) =>
            Data.AllCommunities.Where(c => user.Communities.Contains(c.Id)).SelectMany(c => c.WithChildren()).Distinct().ToList();

        private IEnumerable<RedGatewayData> Gateways(RedUserData user)
        {
            var plants = new HashSet<string>(Communities(user).SelectMany(c => c.Plants).Select(p => p.Code));
            return Data.Gateways.Where(g => plants.Contains(g.Plant)).ToList();
        }

        private JsonObject ToJson(RedGatewayData gateway)
        {
            RedCommunityData community = Data.CommunityOf(gateway.Plant);
            return new JsonObject
            {
                ["id"] = gateway.Id,
                ["name"] = gateway.Name,
                ["partNumber"] = gateway.PartNumber,
                ["connectionStatus"] = gateway.ConnectionStatus,
                ["plant"] = new JsonObject
                {
                    ["id"] = gateway.Plant,
                    ["description"] = community?.Plants.First(p => p.Code == gateway.Plant).Description,
                    ["community"] = new JsonObject { ["node"] = community?.Id, ["description"] = community?.Name },
                },
                ["devices"] = gateway.Units.Count,
            };
        }

        private static JsonObject ToJson(RedUnitData unit) => new JsonObject
        {
            ["id"] = unit.Id,
            ["description"] = unit.Description,
            ["status"] = unit.Status,
            ["address"] = unit.Address,
            ["modelDescription"] = unit.ModelDescription,
        };

        private static JsonObject ToJson(RedCommunityData community) => new JsonObject
        {
            ["communityId"] = community.Id,
            ["communityName"] = community.Name,
            ["children"] = new JsonArray(community.Children.Select(c => (JsonNode)ToJson(c)).ToArray()),
            ["communityPlants"] = new JsonArray(community.Plants.Select(p => (JsonNode)new JsonObject { ["code"] = p.Code, ["description"] = p.Description }).ToArray()),
        };

        private static string Text(JsonNode node, string name) => node?[name] is JsonValue value && value.TryGetValue(out string text) ? text : null;

        /// <summary>The fields among <paramref name="names"/> that <paramref name="body"/> leaves empty.</summary>
        private static (string, string)[] Missing(JsonNode body, params string[] names) =>
            names.Where(name => string.IsNullOrWhiteSpace(Text(body, name))).Select(name => (name, "validation.mandatory.field")).ToArray();

        private IResult CreateGateway(RedUserData user, JsonObject body)
        {
            JsonNode plant = body["plant"];
            var missing = Missing(body, "partNumber", "serialNumber", "uuid", "ccv", "description")
                .Concat(Missing(plant, "code", "community").Select(m => ("plant." + m.Item1, m.Item2))).ToList();
            bool create = plant?["create"] is JsonValue flag && flag.TryGetValue(out bool value) && value;
            if (create && string.IsNullOrWhiteSpace(Text(plant, "description")))
                missing.Add(("plant.description", "validation.mandatory.field"));
            if (missing.Count > 0)
                return Invalid(missing.ToArray());

            RedCommunityData community = Communities(user).FirstOrDefault(c => c.Id == Text(plant, "community"));
            if (community == null)
                return Invalid(("plant.community", "api.error.user.communities.cannot.be.empty"));
            string code = Text(plant, "code");
            if (create ? Data.CommunityOf(code) != null : !community.Plants.Any(p => p.Code == code))
                return Invalid(("plant", "api.error.plant.communities.incompatible"));
            RedGatewayData stock = Data.Stock.FirstOrDefault(g => g.Uuid == Text(body, "uuid") && g.SerialNumber == Text(body, "serialNumber") && g.PartNumber == Text(body, "partNumber"));
            if (stock == null)
                return Invalid(("serialNumber", "validation.invalid.serial.number"));
            if (stock.Ccv != Text(body, "ccv"))
                return Invalid(("ccv", "cgate.ccv.not.correct"));

            if (create)
                community.Plants.Add(new RedPlantData { Code = code, Description = Text(plant, "description"), Latitude = Text(plant, "latitude"), Longitude = Text(plant, "longitude") });
            Data.Stock.Remove(stock);
            stock.Id = stock.Uuid;
            stock.Name = Text(body, "description");
            stock.ConnectionStatus = "2";
            stock.Plant = code;
            Data.Gateways.Add(stock);
            return Results.Json(ToJson(stock));
        }

        private IResult AddUnit(RedUserData user, string id, JsonObject body)
        {
            RedGatewayData gateway = Gateways(user).FirstOrDefault(g => g.Id == id);
            if (gateway == null)
                return NotFound();
            var errors = Missing(body, "model", "description", "address").ToList();
            if (string.IsNullOrWhiteSpace(Text(body, "port")))
                errors.Add(("port", "validation.invalid.line.port"));
            if (string.IsNullOrWhiteSpace(Text(body, "protocol")))
                errors.Add(("protocol", "validation.invalid.line.proto"));
            if (errors.Count > 0)
                return Invalid(errors.ToArray());
            if (!int.TryParse(Text(body, "address"), out int address))
                return Invalid(("address", "global.error.code.field.format"));
            JsonNode model = Models().FirstOrDefault(m => Text(m, "code") == Text(body, "model"));
            if (model == null)
                return Invalid(("model", "validation.invalid.field.value"));
            if (gateway.Units.Any(u => u.Port == Text(body, "port") && u.Address == address))
                return Invalid(("address", "invalid.line.configuration.exception"));

            var unit = new RedUnitData
            {
                Id = $"{gateway.Id}-{gateway.Units.Count + 1}",
                Description = Text(body, "description"),
                Status = gateway.ConnectionStatus == "1" ? "ONLINE" : "OFFLINE",
                Address = address,
                Model = Text(model, "code"),
                ModelDescription = Text(model, "description"),
                Port = Text(body, "port"),
                Protocol = Text(body, "protocol"),
                Baudrate = Text(body, "baudrate"),
                IpAddress = Text(body, "ipAddress"),
            };
            gateway.Units.Add(unit);
            return Results.Json(ToJson(unit));
        }

        /// <summary>The unit models: the content manager's extra file models/{tenant}/models.json.</summary>
        private IEnumerable<JsonNode> Models()
        {
            string path = settings.ExtraDirectory == null ? null : CloudSettings.Inside(settings.ExtraDirectory, $"models/{Data.Tenant}/models.json");
            if (path == null || !File.Exists(path))
                return Enumerable.Empty<JsonNode>();
            return (JsonNode.Parse(File.ReadAllText(path))?["models"] as JsonArray)?.ToList() ?? new List<JsonNode>();
        }

        private IResult Invite(RedUserData user, string plant, JsonObject body)
        {
            RedCommunityData community = Communities(user).FirstOrDefault(c => c.Plants.Any(p => p.Code == plant));
            if (community == null || community.Id != Text(body, "community"))
                return Invalid(("community", "api.error.plant.communities.incompatible"));
            string email = Text(body, "email");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                return Invalid(("email", "validation.invalid.field.value"));
            Data.Invitations.Add(new JsonObject { ["plant"] = plant, ["community"] = community.Id, ["email"] = email, ["language"] = Text(body, "language") });
            return Results.Json(new JsonObject());
        }

        private RedUnitData Unit(RedUserData user, string plant, string supervisor, string device) =>
            Gateways(user).FirstOrDefault(g => g.Id == supervisor && g.Plant == plant)?.Units.FirstOrDefault(u => u.Id == device);

        private IResult ReadValues(RedUserData user, string plant, string supervisor, string device, JsonObject body)
        {
            RedUnitData unit = Unit(user, plant, supervisor, device);
            if (unit == null)
                return NotFound();
            if (unit.IsOffline)
                return Error(StatusCodes.Status504GatewayTimeout, "device.offline");
            var channels = (body["channels"] as JsonArray)?.Select(c => (string)c) ?? Enumerable.Empty<string>();
            return Results.Json(new JsonArray(channels.Select(c =>
                (JsonNode)new JsonObject { ["code"] = c, ["value"] = unit.Values.TryGetValue(c, out JsonNode value) ? value?.DeepClone() : null }).ToArray()));
        }

        private IResult WriteValue(RedUserData user, string plant, string supervisor, string device, string channel, JsonObject body)
        {
            RedUnitData unit = Unit(user, plant, supervisor, device);
            if (unit == null)
                return NotFound();
            if (unit.IsOffline)
                return Error(StatusCodes.Status504GatewayTimeout, "device.offline");
            if (!unit.Values.ContainsKey(channel) || !body.ContainsKey("value"))
                return Invalid(("channel", "validation.invalid.field.value"));
            unit.Values[channel] = body["value"]?.DeepClone();
            return Results.Json(new JsonObject());
        }

        #endregion
    }
}
