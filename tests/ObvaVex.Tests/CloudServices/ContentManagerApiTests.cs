/*
 * Tests the cloud content manager API: an upload and a download of an extra file against a locally
 * run cloud server, and the base64 JSON cookie that signs each request. The cookie is read through
 * reflection from the non-public GetAuthAppCookie.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using ObvaVex.CloudServices;
using ObvaVex.Tests.App;
using Xunit;

namespace ObvaVex.Tests.CloudServices
{
    [Collection("IoC")]
    public class ContentManagerApiTests
    {
        [Fact]
        public void AnExtraFileGoesUpAndComesBackUnderAPathWithQueryCharacters()
        {
            using (var cloud = new CloudStandIn())
            {
                string source = Path.Combine(cloud.Root, "CloudCache.zip");
                CloudStandIn.WriteFile(source, "content");
                // The tenant segment holds '+' and '&', which must survive the round trip instead
                // of being read as query syntax.
                const string path = "personal/BraneTor/tenant-dev+1&co/CloudCache.zip";

                using (HttpResponseMessage upload = ContentManagerApi.ExtraUpload(source, path, cloud.Server.Tenant).Result)
                    Assert.True(upload.IsSuccessStatusCode);
                // The uploaded content lands at the cloud's extra-file location for this path.
                Assert.Equal("content", File.ReadAllText(cloud.Extra(path)));
                using (HttpResponseMessage download = ContentManagerApi.ExtraDownload(path, cloud.Server.Tenant).Result)
                    Assert.Equal("content", download.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void SignsEachRequestWithTheDeviceIdTimeStampAndFunction()
        {
            // GetAuthAppCookie is non-public and static, so it is found and invoked through
            // reflection with the function name.
            MethodInfo getCookie = typeof(ContentManagerApi).GetMethod("GetAuthAppCookie", BindingFlags.NonPublic | BindingFlags.Static);
            string cookie = (string)getCookie.Invoke(null, new object[] { "get_packet_list" });

            // The cookie is base64 of a UTF-8 JSON object with device_id, time_stamp, uniq_id and
            // sig.
            JObject content = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(cookie)));
            string deviceId = (string)content["device_id"];
            string timeStamp = (string)content["time_stamp"];
            Assert.Equal("get_packet_list", (string)content["uniq_id"]);
            Assert.True(Guid.TryParse(deviceId, out _));
            // The timestamp is in Unix seconds and falls within the last five seconds.
            Assert.InRange(long.Parse(timeStamp), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("HMAC_KEY_PLACEHOLDER")))
            {
                // The signature is lowercase hex of HMAC-SHA256 over the device id, timestamp and
                // function name concatenated, keyed with the string above.
                string expected = string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(deviceId + timeStamp + "get_packet_list")).Select(b => b.ToString("x2")));
                Assert.Equal(expected, (string)content["sig"]);
            }

            // The same device signs every request; a request without a function name gets a fresh unique id.
            JObject other = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)getCookie.Invoke(null, new object[] { null }))));
            // A null function name still signs with the same device id.
            Assert.Equal(deviceId, (string)other["device_id"]);
            Assert.True(Guid.TryParse((string)other["uniq_id"], out _));
        }
    }
}
