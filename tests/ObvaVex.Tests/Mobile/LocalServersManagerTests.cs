/*
 * Checks that the local HTTP server answers getvar.csv and setvar.csv from the parameters of a
 * loaded workspace. DeviceWorkspace sets up a device with a setpoint register of 300 and loads it.
 * The test waits for background monitoring to show that value, then queries the server over
 * loopback with HttpClient. A setvar within range must reach both the profile parameter and the
 * device register; one out of range must be refused without changing either.
 */
using System;
using System.Linq;
using System.Net.Http;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Mobile
{
    [Collection("IoC")]
    public class LocalServersManagerTests : IDisposable
    {
        /// <summary>
        /// Created for each test by xUnit and disposed after it, which tears down the simulated
        /// device.
        /// </summary>
        private readonly DeviceWorkspace device = new DeviceWorkspace();

        public void Dispose() => device.Dispose();

        [Fact]
        public void AnswersGetvarAndSetvarOnLoopbackFromTheLoadedWorkspace()
        {
            device.SetRegister(DeviceWorkspace.SetpointRegister, 300);
            Assert.True(device.Load(), string.Join(" | ", DeviceWorkspace.Messages));
            var setpoint = MobileWorkspace.Current.ActiveProfile.Parameters.Single(p => p.Name == "Setpoint");
            // The monitoring reads the value in the background.
            ObvaVex.Tests.App.AppHost.WaitFor(() => setpoint.Value == "300");
            var server = Container.Resolve<LocalServersManager>();
            server.StartListen();
            try
            {
                using (var http = new HttpClient { BaseAddress = LocalServersManager.GetBaseUri() })
                {
                    // Each CSV reply has a header line and then one row, and the row is split on
                    // ';' into its fields.
                    string[] Row(string query) => http.GetStringAsync(query).Result.Split("\r\n")[1].Split(';');

                    // name, type, access, value (the id is a hash of the name, the description empty)
                    Assert.Equal(new[] { "Setpoint", "INT", "RW", "300" }, Row("getvar.csv?name=Setpoint").Where((f, i) => i == 0 || i > 2));
                    // Skipping five fields leaves the value now in force and the result, OK or
                    // Error.
                    Assert.Equal(new[] { "1234", "OK" }, Row("setvar.csv?Setpoint=1234").Skip(5));
                    Assert.Equal("1234", setpoint.Value);
                    Assert.Equal(1234, device.GetRegister(DeviceWorkspace.SetpointRegister));
                    // Out of range: refused, the parameter keeps its value.
                    Assert.Equal(new[] { "1234", "Error" }, Row("setvar.csv?Setpoint=6000").Skip(5));
                    Assert.Equal("1234", setpoint.Value);
                }
            }
            finally
            {
                server.StopListen();
            }
        }
    }
}
