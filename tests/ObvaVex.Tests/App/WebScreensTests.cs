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
    /// The web screens of the app the host starts: the device's HTML UI on the local server, the HTML manuals and the
    /// packets' QR scanner, through their view models as the app builds them.
    /// </summary>
    [Collection("IoC")]
    public class WebScreensTests : IDisposable
    {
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
            device.SetRegister(SetpointRegister, 300);
            device.ConnectOverWifi();
            Directory.CreateDirectory(MobileWorkspace.Current.GetCurrentUIFolderPath());
            File.WriteAllText(Path.Combine(MobileWorkspace.Current.GetCurrentUIFolderPath(), "index.htm"), "<html>Chiller UI</html>");

            var ui = Resolve<DynamicUIViewModel>();

            using (var http = new HttpClient())
            {
                Assert.Equal("<html>Chiller UI</html>", http.GetStringAsync(ui.WebContentUrl).Result);
                // The page's requests (webMI) to its local server.
                string Post(string method, string body) => http.PostAsync(new Uri(new Uri(ui.WebContentUrl), "/webMI/?" + method),
                    new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
                Assert.Contains("\"value\":\"300\"", Post("read", "address[]=AGENT.OBJECTS.Setpoint"));
                Assert.Contains("\"error\":0", Post("write", "address[]=AGENT.OBJECTS.Setpoint&value[]=1234"));
            }
            AppHost.WaitFor(() => device.Register(SetpointRegister) == 1234);
        }

        [Fact]
        public void AManualsFolderWithAnIndexOpensTheHtmlManualAtItsIndex()
        {
            string manual = Path.Combine(app.DataDirectory, "Guide");
            Directory.CreateDirectory(manual);
            File.WriteAllText(Path.Combine(manual, "index.htm"), "<html>Guide</html>");

            Resolve<ManualsListViewModel>().ExecuteOpenFolder(new ManualsListViewModel.ManualAdapter(new Manual { Path = manual, Type = Manual.ManualType.NONE }));

            // The manual's page, under the progress shown while the web view loads.
            HtmlManualView page = null;
            AppHost.WaitFor(() => (page = AppHost.Descendants(Xamarin.Forms.Application.Current.MainPage).OfType<HtmlManualView>().FirstOrDefault()) != null);
            var viewer = (HtmlManualViewModel)page.BindingContext;
            Assert.Equal("<html>Guide</html>", File.ReadAllText(new Uri(viewer.WebContentUrl).LocalPath));
        }

        [Fact]
        public void TheQrScannerGivesTheCodeItsCameraSees()
        {
            // The packet's code: oem|product|version|machine, each Base64. (The camera permission is the OS's: the host
            // has none, so the scanner is opened as ScanUtils.ScanAsync opens it once the permission is granted.)
            string code = string.Join("|", new[] { "oem", "chiller", "1.2.3", "M1" }.Select(s => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s))));
            var scanner = Resolve<QrScannerViewModel>();
            scanner.IsPermissionGranted = true;
            scanner.Appear();
            AppHost.WaitFor(() => app.ShownPage is QrScannerView);
            var camera = AppHost.Descendants(app.ShownPage).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().Single();

            // A camera frame showing the code.
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }.Write(code);
            camera.ProcessFrame(new ZXing.RGBLuminanceSource(pixels.Pixels, pixels.Width, pixels.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32));

            Assert.True(scanner.ManualResetEvent.WaitOne(0));
            Assert.Equal((code, true), scanner.Result);
        }
    }
}
