/*
 * Serves the base HTTP manager's reads and writes of a device's variables through a PGDX display's
 * web server, with the session token and address fixed at construction. A read sends the names of
 * all the given sections in one POST and fills each section's Value from the returned JSON object.
 * A write sends one section's value in its own PUT. Failures come back as (false, message) instead
 * of exceptions.
 */
using ObvaVex.Commissioning.Mobile.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Pgdx
{
    /// <summary>
    /// Monitors a device through the web server of a PGDX display (<see cref="PgdxApi"/>): reads the monitored variables
    /// in one request per cycle and writes them one by one.
    /// </summary>
    public class PgdxManager : BaseHttpManager
    {
        readonly string token;
        readonly string ip;

        /// <summary>
        /// Limits handed to the base manager: 50 sections per read, no write limit, and a minimum
        /// polling delay of 2000.
        /// </summary>
        protected override int MaxReadCount => 50;

        protected override int MaxWriteCount => int.MaxValue;

        protected override int MinPollingDelay => 2000;

        /// <param name="token">The session token of the display</param>
        /// <param name="ip">The display's address</param>
        public PgdxManager(string token, string ip)
        {
            this.token = token;
            this.ip = ip;
        }

        public override Task<(bool result, string message)> ReadSection(HttpSection section)
        {
            // A single read takes the batch path with a one-item array.
            return ReadSections(new[] { section });
        }

        public override async Task<(bool result, string message)> ReadSections(IEnumerable<HttpSection> sections)
        {
            try
            {
                // Materialized once because the sections are enumerated twice, once for the
                // request's names and once for filling the values.
                var list = sections.ToList();
                using (HttpResponseMessage response = await PgdxApi.GetValues(ip, token, list.Select(s => s.Name)))
                {
                    // A display that cannot be reached arrives here as 409, giving the message
                    // "409:Conflict".
                    if (response.StatusCode != HttpStatusCode.OK)
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");

                    string textResponse = await response.Content.ReadAsStringAsync();
                    // A body of JSON null gives an empty dictionary, so every section's Value ends
                    // up null.
                    var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(textResponse) ?? new Dictionary<string, object>();
                    foreach (HttpSection section in list)
                    {
                        values.TryGetValue(section.Name, out object value);
                        // A name missing from the answer and a value whose text is empty or blank
                        // both become null; e.g. {"A": " "} sets A's Value to null.
                        section.Value = string.IsNullOrWhiteSpace(value?.ToString()) ? null : value;
                    }
                    return (true, null);
                }
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        public override async Task<(bool result, string message)> WriteSection(HttpSection section)
        {
            try
            {
                using (HttpResponseMessage response = await PgdxApi.SetValue(ip, token, section.Name, section.Value))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");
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
