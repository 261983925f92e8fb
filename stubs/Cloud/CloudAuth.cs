// Part of the stand-in for the cloud servers: the checks of who calls. The app signs each content manager request with
// the AUTHAPP cookie (base64 JSON: device_id, time_stamp, uniq_id, sig = hex HMAC-SHA256 of the three); a bearer
// token, where one is sent, is a JWT whose expiry is checked (its signature belongs to the portal that issues it).
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Cloud
{
    public static class CloudAuth
    {
        /// <summary>
        /// Why the AUTHAPP cookie of <paramref name="request"/> does not sign <paramref name="function"/>, or null when it
        /// does.
        /// </summary>
        public static string CheckAppCookie(HttpRequest request, string function, CloudSettings settings)
        {
            if (!request.Cookies.TryGetValue("AUTHAPP", out string cookie) || string.IsNullOrEmpty(cookie))
                return "missing AUTHAPP cookie";
            try
            {
                using (JsonDocument document = JsonDocument.Parse(Convert.FromBase64String(cookie)))
                {
                    JsonElement root = document.RootElement;
                    string deviceId = root.GetProperty("device_id").GetString();
                    string timeStamp = root.GetProperty("time_stamp").GetString();
                    string uniqueId = root.GetProperty("uniq_id").GetString();
                    string signature = root.GetProperty("sig").GetString();
                    if (uniqueId != function)
                        return "AUTHAPP cookie signs another function";
                    long seconds = long.Parse(timeStamp);
                    if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds) > settings.CookieLifetime.TotalSeconds)
                        return "AUTHAPP cookie expired";
                    byte[] expected = HMACSHA256.HashData(Encoding.UTF8.GetBytes(settings.HmacKey), Encoding.UTF8.GetBytes(deviceId + timeStamp + uniqueId));
                    if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Convert.ToHexStringLower(expected)), Encoding.ASCII.GetBytes(signature ?? "")))
                        return "AUTHAPP signature does not match";
                    return null;
                }
            }
            catch (Exception exception) when (exception is FormatException || exception is JsonException || exception is InvalidOperationException || exception is KeyNotFoundException)
            {
                return "malformed AUTHAPP cookie";
            }
        }

        /// <summary>A JWT of <paramref name="claims"/>, signed HS256 with <paramref name="key"/> (the portal's and Red's tokens).</summary>
        public static string MakeToken(byte[] key, JsonObject claims)
        {
            string unsigned = Base64Url.EncodeToString(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "."
                + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims.ToJsonString()));
            return unsigned + "." + Base64Url.EncodeToString(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(unsigned)));
        }

        /// <summary>The claims of <paramref name="token"/> when <paramref name="key"/> signed it, else null.</summary>
        public static JsonObject ReadToken(byte[] key, string token)
        {
            string[] parts = token?.Split('.');
            if (parts?.Length != 3)
                return null;
            try
            {
                byte[] signature = HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
                if (!CryptographicOperations.FixedTimeEquals(signature, Base64Url.DecodeFromChars(parts[2])))
                    return null;
                return JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject;
            }
            catch (Exception exception) when (exception is FormatException || exception is JsonException)
            {
                return null;
            }
        }

        /// <summary>Why the bearer token of <paramref name="request"/> is refused, or null when none is sent or it is in time.</summary>
        public static string CheckBearer(HttpRequest request)
        {
            string header = request.Headers.Authorization;
            if (string.IsNullOrEmpty(header))
                return null;
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
                return "not a bearer token";
            string[] parts = header.Substring(7).Trim().Split('.');
            if (parts.Length != 3)
                return "malformed token";
            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                using (JsonDocument document = JsonDocument.Parse(Convert.FromBase64String(payload)))
                {
                    if (!document.RootElement.TryGetProperty("exp", out JsonElement expiry) || expiry.GetInt64() < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                        return "token expired";
                    return null;
                }
            }
            catch (Exception exception) when (exception is FormatException || exception is JsonException || exception is InvalidOperationException)
            {
                return "malformed token";
            }
        }
    }
}
