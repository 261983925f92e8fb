/*
 * Exercises two HTTP managers: an in-memory subclass of BaseHttpManager drives the base class's
 * monitoring loop, and CpcoWebManager is run against a local HttpListener. In the first test,
 * RedWatch objects bound to the memory manager are marked monitored and the loop is started. The
 * test then waits for FirstMonitoringCompleted before it checks the parsed values, and a text
 * write has to travel through the manager into the dictionary and back into the watch. The second
 * test serves exactly two requests, a GET for the read and a PUT for the write, and records the
 * PUT's URL and body to compare them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    public class HttpLayerTests
    {
        /// <summary>A manager whose "server" is a dictionary.</summary>
        private class MemoryManager : BaseHttpManager
        {
            /// <summary>
            /// Stands in for the remote device: section names map to raw values. The read and write
            /// overrides use it under a lock so calls made while monitoring runs do not interleave.
            /// </summary>
            public readonly Dictionary<string, object> Server = new Dictionary<string, object>();
            /// <summary>
            /// Overrides of the base class's batch and polling limits, kept small so the two-watch
            /// test cycles within milliseconds.
            /// </summary>
            protected override int MaxReadCount => 2;
            protected override int MaxWriteCount => 5;
            protected override int MinPollingDelay => 20;

            /// <summary>
            /// A single read goes through the batch override, so both take the same path.
            /// </summary>
            public override Task<(bool result, string message)> ReadSection(HttpSection section) => ReadSections(new[] { section });

            public override Task<(bool result, string message)> ReadSections(IEnumerable<HttpSection> sections)
            {
                lock (Server)
                    foreach (var s in sections)
                        s.Value = Server.TryGetValue(s.Name, out var v) ? v : null;
                return Task.FromResult((true, (string)null));
            }

            public override Task<(bool result, string message)> WriteSection(HttpSection section)
            {
                lock (Server)
                    Server[section.Name] = section.Value;
                return Task.FromResult((true, (string)null));
            }
        }

        [Fact]
        public async Task Monitoring_ReadsParsesAndWrites()
        {
            var manager = new MemoryManager();
            // Raw values as a server would hold them: the bool as the string "1" and the integer
            // as a boxed int, so both forms have to be parsed.
            manager.Server["b"] = "1";
            manager.Server["n"] = 7;
            var watches = new[] { new ParameterInfo { Name = "b", DataKind = DataKind.BOOL }, new ParameterInfo { Name = "n", DataKind = DataKind.LINT } }
                .Select(i => new RedWatch(manager, i)).ToArray();
            foreach (var w in watches)
                w.IsMonitored = true;
            // Completed by the first full monitoring pass; TrySetResult tolerates the event firing
            // again on later passes.
            var first = new TaskCompletionSource<bool>();
            manager.FirstMonitoringCompleted += (_, __) => first.TrySetResult(true);
            manager.StartMonitoring();
            try
            {
                // WhenAny returns the delay task if monitoring has not finished within five
                // seconds, so the Same check fails instead of the test hanging.
                Assert.Same(first.Task, await Task.WhenAny(first.Task, Task.Delay(5000)));
                Assert.True(watches[0].Value?.BOOL);
                Assert.Equal(7, watches[1].Value?.LINT);

                // Setting the text starts a write through the manager; the loop polls up to 100
                // times at 20 ms (about two seconds) until the monitored value shows 42.
                watches[1].TextValue = "42";
                for (int i = 0; i < 100 && watches[1].Value?.LINT != 42; i++)
                    await Task.Delay(20);
                // The dictionary now holds 42L: the written value arrives as a long, not as the
                // int stored at the start.
                Assert.Equal(42L, manager.Server["n"]);
                Assert.Equal(42, watches[1].Value?.LINT);
            }
            finally
            {
                // Stopped in finally so a failed assert does not leave the loop polling.
                manager.StopMonitoring();
            }
        }

        [Fact]
        public async Task CpcoWebV1_ReadsAndWritesOverHttp()
        {
            // Binding to port 0 lets the OS choose a free port; the probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string put = null;
            var serving = Task.Run(async () =>
            {
                // Serves exactly two requests, matching the one read and the one write below.
                for (int i = 0; i < 2; i++)
                {
                    var ctx = await listener.GetContextAsync();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    if (ctx.Request.HttpMethod == "PUT")
                        put = ctx.Request.RawUrl + " " + body;
                    // GET answers with "b" empty, and the test then expects b.Value to be null, so
                    // an empty string from the server reads as no value.
                    byte[] reply = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod == "GET" ? "{\"a\":\"12\",\"b\":\"\"}" : "");
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            });
            try
            {
                var manager = new CpcoWebManager($"127.0.0.1:{port}");
                var a = new HttpSection("a");
                var b = new HttpSection("b");
                Assert.True((await manager.ReadSections(new[] { a, b })).result);
                Assert.Equal("12", a.Value);
                Assert.Null(b.Value);
                Assert.True((await manager.WriteSection(new HttpSection("a") { Value = 5 })).result);
                // The write goes to /rest/parameters/{name} as a PUT whose body carries the value
                // as a JSON string, here 5 as "5".
                Assert.Equal("/rest/parameters/a {\"value\":\"5\"}", put);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assert fails.
                listener.Stop();
            }
        }

    }
}
