using System;
using System.IO;
using System.Linq;
using Cloud;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using WebDevice;
using Xamarin.Forms;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The tabs of the connection page, tapped as the user taps them on a brand that opens on its BLE tab: each starts
    /// what it shows without the page appearing again.
    /// </summary>
    [Collection("IoC")]
    public class ConnectionTabsTests : IDisposable
    {
        private readonly BrandDevice brand = new BrandDevice();

        public void Dispose()
        {
            brand.Dispose();
            // As BraneTor's head sets it.
            ApplicationConstants.RedSupport = false;
        }

        /// <summary>Taps the footer's tab showing <paramref name="text"/> on the shown connection page.</summary>
        private void Tap(string text)
        {
            Page page = brand.App.ShownPage;
            AppHost.Ui(() => AppHost.Descendants(page).OfType<RadioButton>().Single(tab => (string)tab.Content == text).IsChecked = true);
        }

        [Fact]
        public void TheWifiTabListsTheWebDevicesOnTheNetwork()
        {
            string name = "Display " + Guid.NewGuid().ToString("N").Substring(0, 6);
            using var display = new WebDeviceServer(new WebDeviceSettings { Kind = WebDeviceKind.Pgdx, Port = 0, Name = name, OemId = OemId, ProjectGuid = Guid.NewGuid() });
            display.Start();
            brand.StartAtHome();
            var connection = (ConnectionViewModel)brand.App.ShownViewModel;
            Assert.True(connection.IsBleSelected);

            Tap("WIFI");

            AppHost.WaitFor(() => connection.DevicesWeb.ToArray().Any(d => d.Instance == name));
        }

        [Fact]
        public void TheRedTabOfABrandWithOtherOptionsSignsInToRed()
        {
            using var cloud = new CloudStandIn();
            cloud.Server.Red.Data = RedCloud.Read(@"{ ""realm"": ""pribero"", ""clients"": [""controlla""], ""tenant"": ""red-control-pribero"",
                ""users"": [{ ""username"": ""ann"", ""password"": ""secret"", ""name"": ""Ann Installer"", ""email"": ""ann@example.com"",
                    ""roles"": { ""controlla"": [""installer""] }, ""communities"": [""north""] }],
                ""communities"": [{ ""id"": ""north"", ""name"": ""North"", ""plants"": [{ ""code"": ""P1"", ""description"": ""Plant one"" }] }],
                ""gateways"": [{ ""id"": ""G1"", ""name"": ""Roof"", ""connectionStatus"": ""1"", ""plant"": ""P1"" }] }");
            // The app's settings point at the stand-in; the first run is done; the brand's head turns Red on beside BLE.
            brand.App.Start();
            cloud.PointApp();
            File.AppendAllText(WorkspacePathsProvider.ApplicationSettingsPath,
                $"[RED]\nBaseURL=https://{cloud.Server.Tenant}{RedCloud.ApiPath}\nBaseAuthURL=https://{cloud.Server.Tenant}{RedCloud.AuthPath}\n");
            Resolve<IRegistryService>().TrySetValue("EulaVersion", 1);
            Resolve<IRegistryService>().TrySetValue("FirstSetupStatus", FirstSetupWizardStatus.Completed);
            brand.App.Restart(settings =>
            {
                settings.HeadConstants = () => ApplicationConstants.RedSupport = true;
                settings.WebLogin = "ann:secret";
            });
            AppHost.WaitFor(() => brand.App.ShownViewModel is ConnectionViewModel);
            var connection = (ConnectionViewModel)brand.App.ShownViewModel;
            // The page has appeared: the scan of its tab runs.
            AppHost.WaitFor(() => connection.BleScanHandler != null);

            Tap("RED");

            Assert.True(connection.IsRedSelected);
            AppHost.WaitFor(() => connection.SubpageIndex == 1 && connection.RemotePlantsViewModel.Options.ToArray().Any(o => o.Name == "Roof"));
            Assert.Null(connection.BleScanHandler);
        }
    }
}
