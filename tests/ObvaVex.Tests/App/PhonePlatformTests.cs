using System;
using System.IO;
using System.Linq;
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
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;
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
        /// <summary>The app, beside a device of the brand (set point in register 10) that the tests of a content package connect to.</summary>
        private readonly BrandDevice device = new BrandDevice(new[] { Parameter("Setpoint", 10, min: "-500", max: "5000") });
        private readonly AppHost app;

        public PhonePlatformTests()
        {
            app = device.App;
        }

        public void Dispose() => device.Dispose();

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

            AppHost.Ui(() => packets.QrScan.Execute(null));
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
        public void AnHtmlManualShowsItsPageAndTheLoadingGoes()
        {
            ConnectWithPackage(paths =>
            {
                Directory.CreateDirectory(Path.Combine(paths.DocumentsFolder, "Guide"));
                File.WriteAllText(Path.Combine(paths.DocumentsFolder, "Guide", "index.htm"), "<html>Guide</html>");
            });
            OpenFromTheMenu(ApplicaStrings.Manuals);
            var manuals = Assert.IsType<ManualsListViewModel>(app.ShownViewModel);

            Tap(app.ShownPage, manuals.Manuals.Single(m => m.Name == "Guide"));

            // The web view shows the page once it has loaded, and the progress shown meanwhile goes.
            AppHost.WaitFor(() => app.ShownPage is HtmlManualView { Browser: { IsVisible: true } } && !app.Popups.ToArray().OfType<ProgressDialogView>().Any());
        }

        [Fact]
        public void TheDeviceInfoExportedFromInfoIsMailed()
        {
            // The manifest of a package from the cloud: its description names it.
            ConnectWithPackage(paths => new ProductManifest { PackageMeaningufulName = "Chiller" }.Save(paths.ManifestFilePath));
            OpenFromTheMenu(ApplicaStrings.Info);
            AppHost.WaitFor(() => app.ShownViewModel is InfoViewModel);

            Page info = app.ShownPage;
            Button Shown(string text) => AppHost.Descendants(info).OfType<Button>().Single(b => b.Text == text);
            // Export sends the device's rows: it shows with the device's tab alone.
            Assert.False(Shown(ApplicaStrings.Export).IsVisible);
            AppHost.Ui(() => ((IButtonController)Shown(ApplicaStrings.Device)).SendClicked());
            AppHost.Ui(() => ((IButtonController)Shown(ApplicaStrings.Export)).SendClicked());
            // The app asks whether to add the phone's position: no; then how to send the file: by mail.
            PopupPage position = device.WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.SharePosition);
            app.Press(position, ((ShowMessageViewModel)position.BindingContext).NegativeButtonText);
            PopupPage export = device.WaitForPopup<ExportDialogViewModel>();
            app.Press(export, ((ExportDialogViewModel)export.BindingContext).PositiveButtonText);

            string mail = app.Host.MailDirectory;
            AppHost.WaitFor(() => Directory.Exists(mail) && Directory.GetFiles(mail, "message.eml", SearchOption.AllDirectories).Length == 1);
            string pdf = File.ReadAllText(Directory.GetFiles(mail, "*.pdf", SearchOption.AllDirectories).Single());
            // A row per info: the device's project version, the package's name.
            Assert.Contains($"({ApplicaStrings.Version}   1.2.3) Tj", pdf);
            Assert.Contains($"({ApplicaStrings.MeaningfulName}   Chiller) Tj", pdf);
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
            AppHost.Ui(() => guide.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(guide));

            AppHost.WaitFor(() => File.Exists(Opened("guide.pdf")));
            Assert.Equal("%PDF guide", File.ReadAllText(Opened("guide.pdf")));
        }

        /// <summary>Opens the screen <paramref name="title"/> of the side menu.</summary>
        private static void OpenFromTheMenu(string title)
        {
            var menu = Menu();
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == title)));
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
            AppHost.Ui(() => row.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(row));
        }

        /// <summary>
        /// Starts the app at home and connects over Wi-Fi to a device of the brand; then the content package gets the
        /// files <paramref name="write"/> writes, and the app connects again, reading them, as when it connects with that
        /// package.
        /// </summary>
        private void ConnectWithPackage(Action<WorkspacePathsProvider> write)
        {
            device.StartAtHome();
            device.ConnectOverWifi();

            ProductManifest.Create().Save(MobileWorkspace.Current.Paths.ManifestFilePath);
            write(MobileWorkspace.Current.Paths);
            MobileWorkspace.Current.Close(true).Wait();
            AppHost.WaitFor(() => app.ShownPage is ConnectionView);
            Thread.Sleep(1000);
            device.ConnectOverWifi();
        }
    }
}
