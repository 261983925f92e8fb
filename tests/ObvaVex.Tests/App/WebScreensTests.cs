/*
 * Tests two web screens of the app host. The first is the dynamic UI, whose local server serves
 * the current UI folder's page and answers webMI read and write requests against the device. The
 * second is the HTML manual viewer opened from the manuals list. The constructor starts the
 * branded app at home with a device that has one Setpoint parameter at register 10, ranging from
 * -500 to 5000.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Communication;
using ObvaVex.Targeting;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The web screens of the app the host starts: the device's HTML UI on the local server and the HTML manuals,
    /// through their view models as the app builds them (the packets' QR scanner: PhonePlatformTests).
    /// </summary>
    [Collection("IoC")]
    public class WebScreensTests : IDisposable
    {
        /// <summary>
        /// Register of the single parameter; the test sets and reads the device through it.
        /// </summary>
        private const uint SetpointRegister = 10;

        private readonly BrandDevice device = new BrandDevice(new[] { Parameter("Setpoint", SetpointRegister, min: "-500", max: "5000") });
        private readonly AppHost app;

        public WebScreensTests()
        {
            app = device.App;
            device.StartAtHome();
        }

        public void Dispose() => device.Dispose();

        [Fact]
        public void TheDeviceWebUIServesThePackagesPageAndReadsAndWritesTheDeviceForIt()
        {
            // Set before connecting so that the first read returns 300.
            device.SetRegister(SetpointRegister, 300);
            device.ConnectOverWifi();
            // The current UI folder path is taken after connecting; it is created and given an
            // index page.
            Directory.CreateDirectory(MobileWorkspace.Current.GetCurrentUIFolderPath());
            File.WriteAllText(Path.Combine(MobileWorkspace.Current.GetCurrentUIFolderPath(), "index.htm"), "<html>Chiller UI</html>");

            var ui = Resolve<DynamicUIViewModel>();

            using (var http = new HttpClient())
            {
                // The root of WebContentUrl serves index.htm from that folder.
                Assert.Equal("<html>Chiller UI</html>", http.GetStringAsync(ui.WebContentUrl).Result);
                // The page's requests (webMI) to its local server.
                string Post(string method, string body) => http.PostAsync(new Uri(new Uri(ui.WebContentUrl), "/webMI/?" + method),
                    new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
                // Requests are form-encoded POSTs to /webMI/ with the method name as the query;
                // AGENT.OBJECTS.Setpoint addresses the parameter by its name.
                Assert.Contains("\"value\":\"300\"", Post("read", "address[]=AGENT.OBJECTS.Setpoint"));
                Assert.Contains("\"error\":0", Post("write", "address[]=AGENT.OBJECTS.Setpoint&value[]=1234"));
            }
            // The written value reaches register 10 asynchronously, hence the wait.
            AppHost.WaitFor(() => device.Register(SetpointRegister) == 1234);
        }

        [Fact]
        public void AManualsFolderWithAnIndexOpensTheHtmlManualAtItsIndex()
        {
            string manual = Path.Combine(app.DataDirectory, "Guide");
            Directory.CreateDirectory(manual);
            File.WriteAllText(Path.Combine(manual, "index.htm"), "<html>Guide</html>");

            // A manual of type NONE whose folder holds index.htm.
            Resolve<ManualsListViewModel>().ExecuteOpenFolder(new ManualsListViewModel.ManualAdapter(new Manual { Path = manual, Type = Manual.ManualType.NONE }));

            // The manual's page, under the progress shown while the web view loads.
            HtmlManualView page = null;
            // The viewer is searched for among the main page's descendants and captured inside the
            // wait.
            AppHost.WaitFor(() => (page = AppHost.Descendants(Xamarin.Forms.Application.Current.MainPage).OfType<HtmlManualView>().FirstOrDefault()) != null);
            var viewer = (HtmlManualViewModel)page.BindingContext;
            // WebContentUrl is a file URI whose local path is the manual's index file.
            Assert.Equal("<html>Guide</html>", File.ReadAllText(new Uri(viewer.WebContentUrl).LocalPath));
        }
    }
}
