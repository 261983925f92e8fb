/*
 * Connects BaseHttpManager to the first CPCO web API for one device ip. A read fetches a single
 * flat name-to-value JSON object and fills every requested section from it by key, and a write
 * sends one section through CpcoWebApi.SetParameterValue. A non-OK status or any exception is
 * turned into a (false, message) result instead of being thrown.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    public class CpcoWebManager : BaseHttpManager
    {
        readonly string ip;

        /// <summary>
        /// Read and write counts are set to int.MaxValue, against 50 in CpcoWebManager_v2.
        /// </summary>
        protected override int MaxReadCount => int.MaxValue;

        protected override int MaxWriteCount => int.MaxValue;

        protected override int MinPollingDelay => 3000;

        public CpcoWebManager(string ip)
        {
            this.ip = ip;
        }

        public override async Task<(bool result, string message)> ReadSection(HttpSection section)
        {
            return await ReadSections(new[] { section });
        }

        public override async Task<(bool result, string message)> ReadSections(IEnumerable<HttpSection> sections)
        {
            try
            {
                // One request serves all sections, however many are asked for, and the section
                // names are not sent.
                using (HttpResponseMessage response = await CpcoWebApi.GetParametersMetadata(ip))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");
                    }
                    string textResponse = await response.Content.ReadAsStringAsync();
                    // The reply is read as a flat JSON object keyed by variable name.
                    var myJObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(textResponse);
                    foreach (HttpSection section in sections)
                    {
                        // A missing key gives a default pair whose Value is null, so that section
                        // is cleared. A blank value is also turned into null.
                        object variableValue = myJObject.FirstOrDefault(pair => pair.Key == section.Name).Value;
                        section.Value = string.IsNullOrWhiteSpace(variableValue?.ToString()) ? null : variableValue;
                    }
                    return (true, null);
                }
            }
            catch (Exception e)
            {
                // Unlike CpcoWebManager_v2, exceptions are caught here and their message is
                // returned.
                return (false, e.Message);
            }
        }

        public override async Task<(bool result, string message)> WriteSection(HttpSection section)
        {
            try
            {
                using (HttpResponseMessage response = await CpcoWebApi.SetParameterValue(ip, section.Name, section.Value))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");
                    }
                    return (true, null);
                }
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }
    }
}
