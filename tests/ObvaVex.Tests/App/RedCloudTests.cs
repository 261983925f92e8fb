using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Cloud;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using Xamarin.Forms;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The Red cloud's jobs through the started app over the cloud stand-in (stubs/Cloud), as a brand whose head turns
    /// Red and units on (BraneTor's turns them off).
    /// </summary>
    [Collection("IoC")]
    public class RedCloudTests : IDisposable
    {
        /// <summary>
        /// The one user belongs to community north, which has plant P1 and a child community lake
        /// with plant P2. South's P9 and its gateway G9 lie outside her communities, so the lists
        /// leave them out. G1 carries one online and one offline unit. The stock entry holds the
        /// same part number, serial, UUID and check code as the QR label in the scan test.
        /// </summary>
        private const string Data = @"{
            ""realm"": ""pribero"", ""clients"": [""controlla""], ""tenant"": ""red-control-pribero"",
            ""users"": [{ ""username"": ""ann"", ""password"": ""secret"", ""name"": ""Ann Installer"", ""email"": ""ann@example.com"",
                ""roles"": { ""controlla"": [""installer""], ""applica"": [""installer""] }, ""communities"": [""north""] }],
            ""communities"": [{ ""id"": ""north"", ""name"": ""North"", ""plants"": [{ ""code"": ""P1"", ""description"": ""Plant one"" }],
                ""children"": [{ ""id"": ""lake"", ""name"": ""Lake"", ""plants"": [{ ""code"": ""P2"", ""description"": ""Plant two"" }] }] },
                { ""id"": ""south"", ""name"": ""South"", ""plants"": [{ ""code"": ""P9"", ""description"": ""Not hers"" }] }],
            ""gateways"": [
                { ""id"": ""G1"", ""name"": ""Roof"", ""partNumber"": ""GTW000T4A0"", ""connectionStatus"": ""1"", ""plant"": ""P1"", ""units"": [
                    { ""id"": ""U1"", ""description"": ""Chiller"", ""status"": ""ONLINE"", ""address"": 1, ""port"": ""1"", ""modelDescription"": ""Chiller model"",
                      ""values"": { ""SetPoint"": 21.5, ""Running"": true } },
                    { ""id"": ""U2"", ""description"": ""Boiler"", ""status"": ""OFFLINE"", ""address"": 2, ""port"": ""1"", ""modelDescription"": ""Boiler model"" }] },
                { ""id"": ""G2"", ""name"": ""Cellar"", ""partNumber"": ""GTW000TWB0"", ""connectionStatus"": ""0"", ""plant"": ""P2"" },
                { ""id"": ""G9"", ""name"": ""Elsewhere"", ""connectionStatus"": ""1"", ""plant"": ""P9"" }],
            ""stock"": [{ ""partNumber"": ""GTW000T4A0"", ""serialNumber"": ""SN1"", ""uuid"": ""AABBCC"", ""ccv"": ""1234"" }]
        }";

        /// <summary>
        /// The one model sits on port 1, the same port as the Chiller at address 1, which the
        /// refused-unit case relies on.
        /// </summary>
        private const string Models = @"{ ""models"": [{ ""code"": ""M7"", ""description"": ""Heat pump"", ""port"": ""1"", ""protocol"": ""MODBUS_RTU"",
            ""baudrate"": ""19200"", ""address"": ""1"" }] }";

        private readonly AppHost app = new AppHost();
        private readonly CloudStandIn cloud = new CloudStandIn();

        public void Dispose()
        {
            // The workspace is the process's: a chosen Red device leaves it in Red mode, which a new process starts without.
            MobileWorkspace.Current.ConnectionType = ObvaVex.Commissioning.ConnectionType.NONE;
            app.Dispose();
            cloud.Dispose();
            // As BraneTor's head sets them.
            ApplicationConstants.BleSupport = true;
            // RedBrand turns RedSupport and UnitsSupport on; these lines set them back off, and
            // BleSupport back on.
            ApplicationConstants.RedSupport = false;
            ApplicationConstants.UnitsSupport = false;
        }

        [Fact]
        public void TheConnectionPageSignsInToRedAndListsTheUsersGatewaysAndTheirDevices()
        {
            // The login string is user and password separated by a colon; the web login types it
            // on the Red sign-in page.
            ConnectionViewModel connection = StartRed("ann:secret");

            // Subpage 1 is the plants list, which appears only after the sign-in succeeds.
            Until(() => connection.SubpageIndex == 1);
            // Only the gateways of her community and its child are listed, so G9 on P9 is missing.
            Assert.Equal(new[] { "Roof", "Cellar" }, connection.RemotePlantsViewModel.Options.Select(o => o.Name));
            // The stored access token is a JWT, and its name claim carries the user's display name
            // from Data.
            var claims = MobileWorkspace.DeserializeJWTToken(Registry("RedAuthToken"));
            Assert.Equal("Ann Installer", claims["name"].Single());

            OptionAdapter roof = connection.RemotePlantsViewModel.Options.First();
            roof.OnClickAsync(roof).Wait();
            // Opening a gateway replaces the rows with a Back row followed by that gateway's
            // units.
            Assert.Equal(new[] { ApplicaStrings.Back, "Chiller", "Boiler" }, connection.RemotePlantsViewModel.Options.Select(o => o.Name));
        }

        [Fact]
        public void ALoginTheIdentityServerRefusesShowsTheFailureAndKeepsNoToken()
        {
            ConnectionViewModel connection = StartRed("ann:wrong");

            ShowMessageViewModel failed = ShownMessage();
            Assert.Equal(ApplicaStrings.LoginFail, failed.Message);
            // Closing the failure message returns the page to subpage 0, the login form, and
            // leaves no token stored.
            Press(failed, true);
            Until(() => connection.SubpageIndex == 0);
            Assert.Null(Registry("RedAuthToken"));
        }

        [Fact]
        public void AnExpiredAccessTokenIsRefreshedWhenTheAppStartsAgain()
        {
            // Seeded here so the short lifetime can be set first; keepData stops StartRed from
            // reloading Data over it.
            cloud.Server.Red.Data = RedCloud.Read(Data);
            cloud.Server.Red.Data.AccessLifetime = 2;
            ConnectionViewModel connection = StartRed("ann:secret", keepData: true);
            Until(() => connection.SubpageIndex == 1);
            string expired = Registry("RedAuthToken");
            // Sleeps past the two-unit access lifetime, so the stored token has expired before the
            // restart.
            Thread.Sleep(3100);

            // No login this time: the refresh token gets a new access token, which lists the gateways.
            app.Restart(settings => settings.HeadConstants = RedBrand);
            connection = Until(() => app.ShownViewModel as ConnectionViewModel);
            Until(() => connection.SubpageIndex == 1 && connection.RemotePlantsViewModel.Options.Count == 2);
            Assert.NotEqual(expired, Registry("RedAuthToken"));
            // The new token's expiry is at or after the present, with one second of slack.
            Assert.True(MobileWorkspace.GetJwtExpirationDate(Registry("RedAuthToken")) >= DateTime.UtcNow.AddSeconds(-1));
        }

        [Fact]
        public void TheMenuLogsOutOfRedAndSignsInAgainThroughItsLoginPage()
        {
            // A Red device was chosen: the workspace is in Red mode (the device itself is not loaded, see README).
            ConnectionViewModel connection = StartRed("ann:secret");
            Until(() => connection.SubpageIndex == 1);
            OptionAdapter roof = connection.RemotePlantsViewModel.Options.First();
            roof.OnClickAsync(roof).Wait();
            OptionAdapter chiller = connection.RemotePlantsViewModel.Options.Single(o => o.Name == "Chiller");
            chiller.OnClickAsync(chiller).Wait();
            // Connect runs on another task so that this thread can press the message popup that
            // the connect shows.
            System.Threading.Tasks.Task.Run(() => connection.RemotePlantsViewModel.Connect.Execute(null));
            Press(ShownMessage(), true);

            // With a token stored, tapping the user area asks for confirmation to log out.
            TapRedUser();
            ShowMessageViewModel logout = ShownMessage();
            Assert.Equal(ApplicaStrings.LogoutRequest, logout.Message);
            Press(logout, true);
            // The logout is complete once the refresh token is gone from the registry.
            Until(() => Registry("RedRefreshToken") == null);

            // With no token, the same tap starts a login, which the restarted host's WebLogin
            // answers with the credentials given to StartRed.
            TapRedUser();
            Until(() => Registry("RedAuthToken") != null);
            Until(() => MobileWorkspace.Current.MenuTitle?.Invoke() == "Ann Installer");
            // The Units item comes back once the user is signed in again.
            Until(() => Menu().MasterPageItems.Any(item => item.Title == ApplicaStrings.Units));
        }

        [Fact]
        public void TheUnitsMenuListsTheGatewaysAndAGatewaysOnlineAndOfflineDevices()
        {
            GatewaysViewModel gateways = OpenUnits();

            // Cellar comes first and is offline (connection status "0"); Roof is online and
            // carries its community's name, North.
            Assert.Equal(new[] { "Cellar", "Roof" }, gateways.FilteredGateways.Select(g => g.Title));
            Assert.Equal(new[] { true, false }, gateways.FilteredGateways.Select(g => g.IsOffline));
            Assert.Equal("North", gateways.FilteredGateways.Last().Community);

            GatewayDetailViewModel detail = OpenGateway(gateways, "Roof");
            // Each device gives its title and both status flags: the ONLINE unit is online only,
            // and the OFFLINE unit is offline only.
            Assert.Equal(new[] { ("Chiller", true, false), ("Boiler", false, true) }, detail.Devices.Select(d => (d.Title, d.IsOnline, d.IsOffline)));
        }

        [Fact]
        public void AUnitIsAddedFromTheModelsListAndAUserInvitedWhileARefusedUnitShowsTheServersReason()
        {
            CloudStandIn.WriteFile(cloud.Extra("models/red-control-pribero/models.json"), Models);
            GatewayDetailViewModel detail = OpenGateway(OpenUnits(), "Roof");

            AddUnit(detail, "Heat pump", "3", "Pump");
            Assert.Equal(ApplicaStrings.OperationComplete, ShownMessage().Message);
            Press(ShownMessage(), true);
            Until(() => detail.Devices.Count == 3);
            Assert.Equal(("Pump", "Heat pump", "3"), (detail.Devices[2].Title, detail.Devices[2].Model, detail.Devices[2].Address));

            // The Chiller already answers at address 1 on that port.
            AddUnit(detail, "Heat pump", "1", "Twin");
            // The refusal message begins with the error-list text and includes the server's
            // invalid line configuration reason.
            string refused = ShownMessage().Message;
            Assert.StartsWith(ApplicaStrings.RED_errorslistbase, refused);
            Assert.Contains(ApplicaStrings.RED_invalidlineconfigurationexception, refused);
            Press(ShownMessage(), true);

            AppHost.Ui(() => detail.RegisterEnduser.Execute(null));
            var input = Until(() => app.Popups.LastOrDefault()?.BindingContext as RequestInputDialogViewModel);
            AppHost.Ui(() => input.Value = "bob@example.com");
            app.Press(app.Popups.Last(), input.PositiveButtonText);
            Assert.Equal(ApplicaStrings.OperationComplete, ShownMessage().Message);
            Press(ShownMessage(), true);
            var invitation = Assert.Single(cloud.Server.Red.Data.Invitations);
            Assert.Equal(("P1", "north", "bob@example.com"), ((string)invitation["plant"], (string)invitation["community"], (string)invitation["email"]));

            // Several users at once, as a list with spaces after its commas.
            AppHost.Ui(() => detail.RegisterEnduser.Execute(null));
            input = Until(() => app.Popups.LastOrDefault()?.BindingContext as RequestInputDialogViewModel);
            AppHost.Ui(() => input.Value = "carol@example.com, dave@example.com");
            app.Press(app.Popups.Last(), input.PositiveButtonText);
            Assert.Equal(ApplicaStrings.OperationComplete, ShownMessage().Message);
            Press(ShownMessage(), true);
            Assert.Equal(new[] { "bob@example.com", "carol@example.com", "dave@example.com" }, cloud.Server.Red.Data.Invitations.Select(i => (string)i["email"]));
        }

        [Fact]
        public void AGatewayScannedFromItsQrCodeIsRegisteredInAPlantOfTheUsersCommunities()
        {
            GatewaysViewModel gateways = OpenUnits();
            AppHost.Ui(() => gateways.AddGateway.Execute(null));

            // The camera sees the gateway's label: kind|part number|serial number|UUID|check code.
            Until(() => app.ShownViewModel as QrScannerViewModel);
            // The generated QR code stands in for the camera: its pixels are fed to the scanner
            // view as a single BGRA32 frame.
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } }
                .Write("GTW|GTW000T4A0|SN1|AABBCC|1234");
            var camera = Until(() => AppHost.Descendants(app.ShownPage).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().SingleOrDefault());
            camera.ProcessFrame(new ZXing.RGBLuminanceSource(pixels.Pixels, pixels.Width, pixels.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32));

            var fields = Until(() => app.Popups.LastOrDefault()?.BindingContext as RequestMultipleInputViewModel);
            // The four label fields fill the first inputs, and the proposed name is GTW_ followed
            // by the UUID.
            Assert.Equal(new[] { "GTW000T4A0", "SN1", "AABBCC", "1234", "GTW_AABBCC" }, fields.Values.Select(v => v.DefaultValue));
            app.Press(app.Popups.Last(), fields.PositiveButtonText);

            var plants = Until(() => app.Popups.LastOrDefault()?.BindingContext as CustomRequestViewModel);
            // A community with sub-communities lists those: North's plant is under Lake.
            AppHost.Ui(() => plants.SelectedPlant = plants.Values.Single().Nodes.Single().Nodes.Single(n => n.ID == "P2"));
            app.Press(app.Popups.Last(), plants.PositiveButtonText);
            Assert.Equal(ApplicaStrings.GatewayAddedSuccessfully, ShownMessage().Message);
            Press(ShownMessage(), true);
            // After the success message comes an offer to register a user, which is declined with
            // the negative button.
            Press(Until(() => app.Popups.LastOrDefault()?.BindingContext as ShowMessageViewModel is { } m && m.Message == ApplicaStrings.RegisterUserRequest ? m : null), false);

            RedGatewayData registered = cloud.Server.Red.Data.Gateways.Single(g => g.Uuid == "AABBCC");
            Assert.Equal(("P2", "GTW_AABBCC"), (registered.Plant, registered.Name));
            // The list reloads, so the new gateway joins Roof and Cellar.
            Until(() => gateways.FilteredGateways.Count == 3);
        }

        #region Helpers

        /// <summary>The head of a brand with Red and units on, and Red its only connection.</summary>
        private static void RedBrand()
        {
            // Turning BLE off leaves Red as the only way to connect; Dispose puts all three flags
            // back.
            ApplicationConstants.BleSupport = false;
            ApplicationConstants.RedSupport = true;
            ApplicationConstants.UnitsSupport = true;
        }

        /// <summary>
        /// Starts the app at home with its INI pointing at the stand-in, the user typing <paramref name="login"/> on the
        /// Red login page; returns the connection page's view model.
        /// </summary>
        private ConnectionViewModel StartRed(string login, bool keepData = false)
        {
            // keepData lets a caller seed Data with changes before starting.
            if (!keepData)
                cloud.Server.Red.Data = RedCloud.Read(Data);
            // The first start creates the settings file and the registry, which the following
            // lines need before the restart.
            app.Start();
            cloud.PointApp();
            File.AppendAllText(WorkspacePathsProvider.ApplicationSettingsPath,
                $"[RED]\nBaseURL=https://{cloud.Server.Tenant}{RedCloud.ApiPath}\nBaseAuthURL=https://{cloud.Server.Tenant}{RedCloud.AuthPath}\n");
            var registry = Container.Resolve<IRegistryService>();
            // A stored EULA version and a completed first setup make the restart skip the
            // disclaimer and the setup wizard.
            registry.TrySetValue("EulaVersion", 1);
            registry.TrySetValue("FirstSetupStatus", FirstSetupWizardStatus.Completed);
            app.Restart(settings =>
            {
                settings.HeadConstants = RedBrand;
                settings.WebLogin = login;
            });
            return Until(() => app.ShownViewModel as ConnectionViewModel);
        }

        /// <summary>
        /// Calls StartRed itself, so a test that uses it must not have started the app already.
        /// </summary>
        private GatewaysViewModel OpenUnits()
        {
            ConnectionViewModel connection = StartRed("ann:secret");
            Until(() => connection.SubpageIndex == 1);
            MasterPageViewModel menu = Menu();
            Until(() => menu.MasterPageItems.Any(item => item.Title == ApplicaStrings.Units));
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.Units)));
            var gateways = Until(() => app.ShownViewModel as GatewaysViewModel);
            // Waits for both of the user's gateways before returning, so callers see a full list.
            Until(() => gateways.FilteredGateways.Count == 2);
            return gateways;
        }

        private GatewayDetailViewModel OpenGateway(GatewaysViewModel gateways, string name)
        {
            // Waits for at least one device, because the detail page fills its list after it
            // appears.
            gateways.FilteredGateways.Single(g => g.Title == name).OnClick();
            var detail = Until(() => app.ShownViewModel as GatewayDetailViewModel);
            Until(() => detail.Devices.Count > 0);
            return detail;
        }

        /// <summary>Adds a unit of the model <paramref name="model"/> through the new unit popup.</summary>
        private void AddUnit(GatewayDetailViewModel detail, string model, string address, string description)
        {
            // The dialog's fields are set in a single UI-thread step before its positive button is
            // pressed.
            AppHost.Ui(() => detail.AddDevice.Execute(null));
            var dialog = Until(() => app.Popups.LastOrDefault()?.BindingContext as NewRedUnitDialogViewModel);
            AppHost.Ui(() =>
            {
                dialog.SelectedModel = dialog.ModelsSource.Single(m => m.Description == model);
                dialog.SelectedAddress = address;
                dialog.Description = description;
            });
            app.Press(app.Popups.Last(), dialog.PositiveButtonText);
        }

        /// <summary>Taps the user area at the top of the side menu.</summary>
        private void TapRedUser()
        {
            // The navigator is the app's flyout page; the user area is the first grid inside its
            // flyout that has a gesture recognizer.
            var flyout = (FlyoutPage)Container.Resolve<IMobileNavigator>();
            var grid = (Grid)AppHost.Descendants(flyout.Flyout).OfType<Grid>().First(g => g.GestureRecognizers.Count > 0);
            AppHost.Ui(() => ((TapGestureRecognizer)grid.GestureRecognizers[0]).SendTapped(grid));
        }

        private static MasterPageViewModel Menu() => (MasterPageViewModel)((FlyoutPage)Container.Resolve<IMobileNavigator>()).Flyout.BindingContext;

        /// <summary>
        /// Returns null when the key is missing, which several checks use to mean no token is
        /// stored.
        /// </summary>
        private static string Registry(string key) => Container.Resolve<IRegistryService>().TryGetValue(key, out string value, null) ? value : null;

        /// <summary>
        /// Takes whichever message popup is on top, without checking its text.
        /// </summary>
        private ShowMessageViewModel ShownMessage() => Until(() => app.Popups.LastOrDefault()?.BindingContext as ShowMessageViewModel);

        /// <summary>
        /// Finds the popup by its view model, so a newer popup on top does not receive the press.
        /// </summary>
        private void Press(ShowMessageViewModel message, bool positive) =>
            app.Press(app.Popups.Last(p => p.BindingContext == message), positive ? message.PositiveButtonText : message.NegativeButtonText);

        /// <summary>Waits (15 seconds at most: the sign-in crosses several requests) until <paramref name="value"/> gives one.</summary>
        private static T Until<T>(Func<T> value) where T : class
        {
            T result = null;
            Until(() => (result = value()) != null);
            return result;
        }

        private static void Until(Func<bool> condition)
        {
            // The condition is checked one more time after the loop, so a timeout fails the test
            // through the assertion rather than returning quietly.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 15000)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        #endregion
    }
}
