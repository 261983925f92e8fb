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
        private const uint SetpointRegister = 10;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Controller.ControllerServer server;
        private readonly AppHost app = new AppHost();

        public WebScreensTests()
        {
            Directory.CreateDirectory(folder);
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.2.3", Guid = Guid.NewGuid() },
                Parameters = new[] { new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "-500", Max = "5000" } },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = "Modbus", Type = CommissioningLayoutType.Custom,
                        Parameters = new[] { new ParameterLayoutInfo { Name = "Setpoint", Kind = 2, Offset = SetpointRegister } },
                    },
                },
            };
            string stc = Path.Combine(folder, "info.stc");
            info.Save(stc);
            // A device of the brand: the app connects only to the OEM it is built for.
            var settings = new Controller.ControllerSettings { Port = 0, OemId = new Guid("77444ade-cb14-404c-acc2-3ba012412ef2") };
            settings.Files[11] = Path.Combine(folder, "file11.bin");
            File.WriteAllBytes(settings.Files[11], ObvaVex.Tests.Mobile.DeviceWorkspace.CompressedBlock(File.ReadAllBytes(stc)));
            server = new Controller.ControllerServer(settings);
            server.Start();
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            app.StartAtHome();
            // The connection page finishes appearing 900 ms after it shows.
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            if (MobileWorkspace.IsInitialized)
                MobileWorkspace.Current.Close(false).Wait(5000);
            app.Dispose();
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            server.Dispose();
            Directory.Delete(folder, true);
        }

        private static T Resolve<T>() => ObvaVex.IoC.Instance.Resolve<T>();

        private void SetRegister(uint register, short value) => ObvaVex.Tests.Mobile.DeviceWorkspace.SetRegister(server, register, value);

        private short Register(uint register) => ObvaVex.Tests.Mobile.DeviceWorkspace.GetRegister(server, register);

        /// <summary>Connects as the user does on the Wi-Fi tab; returns once the workspace has read the device.</summary>
        private void ConnectOverWifi()
        {
            var loaded = new ManualResetEventSlim();
            MobileWorkspace.Current.LoadCompleted += (s, e) => MobileWorkspace.Current.LegacyManager.ModbusManager.FirstMonitoringCompleted += (m, a) => loaded.Set();
            ((ConnectionViewModel)app.ShownViewModel).CmdSelectWIFIDevice.Execute(new CommDiscovery.DeviceInfo { IPAddress = server.Host, TCPPort = server.Port });
            // The messages shown on the way are answered OK.
            for (int i = 0; i < 100 && !loaded.Wait(100); i++)
                if (app.Host.Popups.LastOrDefault() is Rg.Plugins.Popup.Pages.PopupPage { BindingContext: ShowMessageViewModel message } popup)
                    app.Press(popup, message.PositiveButtonText);
            Assert.True(loaded.IsSet, "the workspace was not loaded");
        }

        [Fact]
        public void TheDeviceWebUIServesThePackagesPageAndReadsAndWritesTheDeviceForIt()
        {
            SetRegister(SetpointRegister, 300);
            ConnectOverWifi();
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
            AppHost.WaitFor(() => Register(SetpointRegister) == 1234);
        }

        [Fact]
        public void AManualsFolderWithAnIndexOpensTheHtmlManualAtItsIndex()
        {
            string manual = Path.Combine(folder, "Guide");
            Directory.CreateDirectory(manual);
            File.WriteAllText(Path.Combine(manual, "index.htm"), "<html>Guide</html>");

            Resolve<ManualsListViewModel>().ExecuteOpenFolder(new ManualsListViewModel.ManualAdapter(new Manual { Path = manual, Type = Manual.ManualType.NONE }));

            // The manual's page, under the progress shown while the web view loads.
            HtmlManualView page = null;
            AppHost.WaitFor(() => (page = AppHost.Descendants(Xamarin.Forms.Application.Current.MainPage).OfType<HtmlManualView>().FirstOrDefault()) != null);
            var viewer = (HtmlManualViewModel)page.BindingContext;
            Assert.Equal("<html>Guide</html>", File.ReadAllText(new Uri(viewer.WebContentUrl).LocalPath));
        }
    }
}
