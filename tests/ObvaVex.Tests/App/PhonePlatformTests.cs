using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Communication;
using ObvaVex.Components.Resources;
using ObvaVex.Targeting;
using Xamarin.Forms;
using Xunit;
using Container = ObvaVex.IoC.Instance;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// What the app asks of the phone's system (the camera permission, the browser, the document viewer), through the
    /// host's stand-in of Xamarin.Essentials' Android layer: what it opens is kept in the Opened folder of the phone.
    /// </summary>
    [Collection("IoC")]
    public class PhonePlatformTests : IDisposable
    {
        private readonly AppHost app = new AppHost();
        private string folder;
        private Controller.ControllerServer server;

        public void Dispose()
        {
            if (server != null)
            {
                if (MobileWorkspace.IsInitialized)
                    MobileWorkspace.Current.Close(false).Wait(5000);
                app.Dispose();
                typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                server.Dispose();
                Directory.Delete(folder, true);
            }
            else
                app.Dispose();
        }

        private string Opened(string name) => Path.Combine(app.DataDirectory, "Opened", name);

        [Fact]
        public void QrScanInThePacketsManagerOpensTheScannerThenDownloadsAndListsThePackageItsCodeNames()
        {
            using var cloud = new CloudStandIn();
            app.StartAtHome();
            cloud.PointApp();
            string[] segments = { Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "1.2.3", "M1" };
            cloud.AddPackage("chiller", $@"{{ ""packet_revision_id"": 7, ""revision_code"": ""5"", ""description"": ""Chiller"", ""oem"": ""{segments[0]}"", " +
                $@"""proj"": ""{segments[1]}"", ""version"": ""1.2.3"", ""machine"": ""M1"", ""is_linked_content"": ""false"" }}", ("docs/manual.txt", "the manual"));
            OpenFromTheMenu(ApplicaStrings.PacketsManager);
            var packets = Assert.IsType<PacketsManagerViewModel>(app.ShownViewModel);

            packets.QrScan.Execute(null);
            AppHost.WaitFor(() => app.ShownPage is QrScannerView);
            Assert.True(((QrScannerViewModel)app.ShownViewModel).IsPermissionGranted);

            // A camera frame showing the package's code: oem|product|version|machine, each Base64.
            string code = string.Join("|", segments.Select(s => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s))));
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }.Write(code);
            ZXing.Net.Mobile.Forms.ZXingScannerView camera = null;
            AppHost.WaitFor(() => (camera = AppHost.Descendants(app.ShownPage).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().SingleOrDefault()) != null);
            camera.ProcessFrame(new ZXing.RGBLuminanceSource(pixels.Pixels, pixels.Width, pixels.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32));

            var package = new WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };
            package.SetProductPath(segments[0], segments[1], segments[2], segments[3]);
            AppHost.WaitFor(() => ProductManifest.Load(package.ManifestFilePath)?.PackageRevision == "5");
            Assert.Equal("the manual", File.ReadAllText(Path.Combine(package.VersionFolder, "docs", "manual.txt")));
            AppHost.WaitFor(() => packets.PackageList.SingleOrDefault()?.ProjectGuid == segments[1]);
        }

        [Fact]
        public void ALicenceInTheCreditsOpensInTheBrowser()
        {
            app.Start();
            OpenFromTheMenu(ApplicaStrings.Info);
            var info = Assert.IsType<InfoViewModel>(app.ShownViewModel);
            AppHost.WaitFor(() => info.ApplicaInfos.ToArray().Any(i => i.Name == ComponentsStrings.Credits));
            info.ApplicaInfos.Single(i => i.Name == ComponentsStrings.Credits).OnClick();
            AppHost.WaitFor(() => app.ShownPage is CreditsView);

            var credit = ((CreditsViewModel)app.ShownViewModel).Credits.Single(c => c.Name == "CsvHelper");
            Tap(app.ShownPage, credit);

            AppHost.WaitFor(() => File.Exists(Opened("links.txt")));
            Assert.Equal(new[] { "https://github.com/JoshClose/CsvHelper/blob/master/LICENSE.txt" }, File.ReadAllLines(Opened("links.txt")));
        }

        [Fact]
        public void ALinkManualOpensItsAddressInTheBrowser()
        {
            ConnectWithPackage(paths =>
            {
                Directory.CreateDirectory(paths.DocumentsFolder);
                File.WriteAllText(Path.Combine(paths.DocumentsFolder, "Support.link"), "www.example.com/support");
            });
            OpenFromTheMenu(ApplicaStrings.Manuals);
            var manuals = Assert.IsType<ManualsListViewModel>(app.ShownViewModel);

            Tap(app.ShownPage, manuals.Manuals.Single(m => m.Name == "Support"));

            AppHost.WaitFor(() => File.Exists(Opened("links.txt")));
            Assert.Equal(new[] { "https://www.example.com/support" }, File.ReadAllLines(Opened("links.txt")));
        }

        [Fact]
        public void AWizardButtonOpensItsDocument()
        {
            ConnectWithPackage(paths =>
            {
                Directory.CreateDirectory(paths.WizardFolder);
                File.WriteAllText(Path.Combine(paths.WizardFolder, "guide.pdf"), "%PDF guide");
                File.WriteAllText(paths.WizardPath, @"<Wizard><Global StartingPage=""start"" />
                    <Page ID=""start"" Type=""List"" Title=""Setup""><Param Parameter=""Setpoint"" />
                      <Buttons><Button Text=""Guide""><Action Type=""Download"" Value=""guide.pdf"" /></Button></Buttons></Page></Wizard>");
            });

            // As the home page factory opens it: at its starting page.
            var wizard = Container.Resolve<WizardViewModel>();
            Assert.Null(wizard.LoadPage((Pribero.Compiler.DataModel.WizardPage)null));
            wizard.ShowInChildPage = false;
            wizard.Appear();
            AppHost.WaitFor(() => app.ShownViewModel == wizard && wizard.Elements.Count == 1);
            Label guide = AppHost.Descendants(app.ShownPage).OfType<Label>().Single(l => l.Text == "Guide");
            guide.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(guide);

            AppHost.WaitFor(() => File.Exists(Opened("guide.pdf")));
            Assert.Equal("%PDF guide", File.ReadAllText(Opened("guide.pdf")));
        }

        /// <summary>Opens the screen <paramref name="title"/> of the side menu.</summary>
        private static void OpenFromTheMenu(string title)
        {
            var menu = (MasterPageViewModel)((FlyoutPage)Container.Resolve<IMobileNavigator>()).Flyout.BindingContext;
            menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == title));
        }

        /// <summary>
        /// Taps the row that the collection of <paramref name="page"/> shows for <paramref name="item"/>: the row is made
        /// from the collection's template, as the platform makes it.
        /// </summary>
        private static void Tap(Page page, object item)
        {
            var row = (View)AppHost.Descendants(page).OfType<CollectionView>().Single().ItemTemplate.CreateContent();
            row.Parent = page;
            row.BindingContext = item;
            row.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(row);
        }

        /// <summary>
        /// Starts the app at home and connects over Wi-Fi to a device of the brand; then the content package gets the
        /// files <paramref name="write"/> writes, and the app connects again, reading them, as when it connects with that
        /// package.
        /// </summary>
        private void ConnectWithPackage(Action<WorkspacePathsProvider> write)
        {
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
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
                        Parameters = new[] { new ParameterLayoutInfo { Name = "Setpoint", Kind = 2, Offset = 10 } },
                    },
                },
            };
            string stc = Path.Combine(folder, "info.stc");
            info.Save(stc);
            var settings = new Controller.ControllerSettings { Port = 0, OemId = new Guid("77444ade-cb14-404c-acc2-3ba012412ef2") };
            settings.Files[11] = Path.Combine(folder, "file11.bin");
            File.WriteAllBytes(settings.Files[11], ObvaVex.Tests.Mobile.DeviceWorkspace.CompressedBlock(File.ReadAllBytes(stc)));
            server = new Controller.ControllerServer(settings);
            server.Start();
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            app.StartAtHome();
            Thread.Sleep(1000);
            ConnectOverWifi();

            ProductManifest.Create().Save(MobileWorkspace.Current.Paths.ManifestFilePath);
            write(MobileWorkspace.Current.Paths);
            MobileWorkspace.Current.Close(true).Wait();
            AppHost.WaitFor(() => app.ShownPage is ConnectionView);
            Thread.Sleep(1000);
            ConnectOverWifi();
        }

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
    }
}
