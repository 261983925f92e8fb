/*
 * Connects BaseHttpManager to the v2 CPCO REST interface and holds the digest state for one device
 * session. CpcoWebApi_v2.CalculateNonceAuthenticationValue reads the public username, password,
 * realm, nonce and qop fields through MobileWorkspace.Current.HttpManager. Requests are therefore
 * signed only while this instance is the current manager. Reads send the wanted names and map the
 * reply back onto the sections, and writes send one variable and check both the envelope error and
 * the per-variable errors.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    public class CpcoWebManager_v2 : BaseHttpManager
    {
        public readonly string ip;
        /// <summary>
        /// These fields are writable, unlike ip, and changing them changes the header of every
        /// later signed request.
        /// </summary>
        public string username;
        public string password;
        public string realm;
        public string nonce;
        public string qop;

        /// <summary>
        /// Batches reported to BaseHttpManager are capped at 50 reads and 50 writes.
        /// </summary>
        protected override int MaxReadCount => 50;

        protected override int MaxWriteCount => 50;

        protected override int MinPollingDelay => 3000;

        public CpcoWebManager_v2(string ip, string username, string password, string realm, string nonce, string qop)
        {
            this.ip = ip;
            this.username = username;
            this.password = password;
            this.realm = realm;
            this.nonce = nonce;
            this.qop = qop;
        }

        public override async Task<(bool result, string message)> ReadSection(HttpSection section)
        {
            return await ReadSections(new[] { section });
        }

        public override async Task<(bool result, string message)> ReadSections(IEnumerable<HttpSection> sections)
        {
            // Requests only the names of the given sections. There is no try here, so exceptions
            // reach the caller.
            using (HttpResponseMessage response = await CpcoWebApi_v2.GetParametersMetadata(ip, sections.Select(s => s.Name).ToList()))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return (false, $"{(int)response.StatusCode}:{response.StatusCode}");
                }
                string textResponse = await response.Content.ReadAsStringAsync();
                var myJObject = JsonConvert.DeserializeObject<CpcoWebApi_v2.CpcoV2_Response<CpcoWebApi_v2.PostVarsPayload>>(textResponse);
                // A missing or zero error means success. Any other code fails the whole read:
                // error 3, for example, gives the ApplicaStrings.Error text followed by :3.
                if (myJObject.error.HasValue && myJObject.error != 0)
                {
                    return (false, $"{ApplicaStrings.Error}:{myJObject.error}");
                }
                foreach (HttpSection section in sections)
                {
                    // Uses an exact, case-sensitive name match. A name the device omits, or a
                    // blank value, sets the section to null.
                    object variableValue = myJObject.payload.variables.FirstOrDefault(var => var.name == section.Name)?.value;
                    section.Value = string.IsNullOrWhiteSpace(variableValue?.ToString()) ? null : variableValue;
                }
                return (true, null);
            }
        }

        public override async Task<(bool result, string message)> WriteSection(HttpSection section)
        {
            using (HttpResponseMessage response = await CpcoWebApi_v2.SetParameterValue(ip, section.Name, section.Value))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return (false, $"{(int)response.StatusCode}:{response.StatusCode}");
                }
                string textResponse = await response.Content.ReadAsStringAsync();
                var myJObject = JsonConvert.DeserializeObject<CpcoWebApi_v2.CpcoV2_Response<CpcoWebApi_v2.PutVarsPayload>>(textResponse);
                if (myJObject.error.HasValue && myJObject.error != 0)
                {
                    return (false, $"{ApplicaStrings.Error}:{myJObject.error}");
                }
                // An empty or missing variables list means the write succeeded. Each listed entry
                // is a failure, and the entries are joined as Error:{[Name] = reason, ...}, where
                // the doubled braces produce literal braces.
                if (myJObject.payload.variables != null && myJObject.payload.variables.Any())
                {
                    return (false, $"{ApplicaStrings.Error}:{{{string.Join(", ", myJObject.payload.variables.Select(var => $"[{var.name}] = {var.error}"))}}}");
                }
                return (true, null);
            }
        }
    }
}
