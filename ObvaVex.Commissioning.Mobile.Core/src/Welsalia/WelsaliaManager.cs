/*
 * Reads and writes device metrics through the WelsaliaAPI calls for one device, addressed by a
 * fixed token, tenant, plant and device. It overrides the BaseHttpManager section operations, so
 * each HttpSection's Name is sent as the metric code and its Value is filled from, or sent in, the
 * response. Every override returns a (result, message) pair instead of throwing: a status other
 * than 200 OK or any exception becomes false with a text message. The private response classes
 * only shape the JSON that Json.NET deserializes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using Commissioning.BusinessModels;
    using Commissioning.Mobile.Http;

    public class WelsaliaManager : BaseHttpManager
    {
        /// <summary>
        /// Matches the single-metric GET body, where "value" holds an untyped JSON value.
        /// </summary>
        private class MetricsResponse
        {
            public object Value { get; }

            [JsonConstructor]
            public MetricsResponse(object value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Matches the batch read body, an array of metrics, each with a code and a value.
        /// </summary>
        private class ValuesResponse
        {
            public Metric[] Metrics { get; }

            [JsonConstructor]
            public ValuesResponse(Metric[] metrics)
            {
                Metrics = metrics;
            }
        }

        private class Metric
        {
            public string Code { get; }

            public object Value { get; }

            [JsonConstructor]
            public Metric(object value, string code)
            {
                Value = value;
                Code = code;
            }
        }

        /// <summary>
        /// Set once in the constructor and passed unchanged to every API call, so a manager serves
        /// only one device with one token.
        /// </summary>
        private readonly string token;
        private readonly string tenant;
        private readonly string plant;
        private readonly string device;

        /// <summary>
        /// These override base-class limits: 50 for reads, 16 for writes and 500 for the polling
        /// delay.
        /// </summary>
        protected override int MaxReadCount => 50;

        protected override int MaxWriteCount => 16;

        protected override int MinPollingDelay => 500;

        public WelsaliaManager(string token, string tenant, string plant, string device)
        {
            this.token = token;
            this.tenant = tenant;
            this.plant = plant;
            this.device = device;
        }

        #region Overrides

        public override async Task<(bool result, string message)> ReadSections(IEnumerable<HttpSection> sections)
        {
            try
            {
                // All section names go out in one request; the response is disposed when the block
                // ends, even on an early return.
                using (var response = await WelsaliaAPI.GetValues(token, tenant, plant, device, sections.Select(s => s.Name).ToArray()))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // A 504 Gateway Timeout is shown as the localized offline message, while
                        // any other status produces text listing the code and every requested
                        // name.
                        if (response.StatusCode == HttpStatusCode.GatewayTimeout)
                            return (false, Resources.ApplicaStrings.DeviceOffline);

                        return (false,
                            $"Error \"{(int)response.StatusCode}:{response.StatusCode}\" while excuting the reading request for the following parameters:{Environment.NewLine}{Environment.NewLine}[{string.Join(", ", sections.Select(s => s.Name))}]");
                    }
                    var content = await response.Content.ReadAsStringAsync();
                    // If the body cannot be parsed, the exception is caught below and its message
                    // is returned.
                    var dddd = JsonConvert.DeserializeObject<ValuesResponse>(content);
                    dddd.Metrics.ForEach(v =>
                    {
                        // Each returned code must equal a requested Name exactly: with duplicates
                        // the first section wins, and a code with no match throws, so sections
                        // assigned before that point keep their new values while the call reports
                        // false.
                        var section = sections.First(s => s.Name == v.Code);
                        section.Value = v.Value;
                    });

                    return (true, null);
                }
            }
            catch (Exception e)
            {
                // Network, JSON and matching failures all end up here as (false, message).
                return (false, e.Message);
            }
        }

        public override async Task<(bool result, string message)> ReadSection(HttpSection section)
        {
            try
            {
                using (var response = await WelsaliaAPI.GetMetric(token, tenant, plant, device, section.Name))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // On failure the message is "code:name", for example "404:NotFound".
                        return (false, $"{(int)response.StatusCode}:{response.StatusCode}");
                    }

                    var content = await response.Content.ReadAsStringAsync();
                    var d = JsonConvert.DeserializeObject<MetricsResponse>(content);
                    section.Value = d.Value;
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
                // The value is sent as-is, with no conversion here.
                using (var response = await WelsaliaAPI.PatchMetric(token, tenant, plant, device, section.Name, section.Value))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // Only 200 counts as success, so any other status, even a 204 No Content,
                        // comes back as "204:NoContent".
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

        #endregion
    }
}
