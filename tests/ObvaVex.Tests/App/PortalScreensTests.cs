using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using static ObvaVex.Tests.App.BrandDevice;
using Container = ObvaVex.IoC.Instance;
using TeraConstants = ObvaVex.Commissioning.Mobile.ApplicationConstants;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The jobs of the cloud portal through the app the host starts, over stubs/Cloud: the content manager's login in
    /// the settings, and the remote plants (Tera) of the connection page.
    /// </summary>
    [Collection("IoC")]
    public class PortalScreensTests : IDisposable
    {
        /// <summary>
        /// These credentials match the two users in PortalData, so the login forms accept them; the
        /// tests type "guess" where a password has to be refused.
        /// </summary>
        private const string User = "ann", Password = "secret", Developer = "dev", DeveloperPassword = "code";
        /// <summary>
        /// The same model id, version, oem id and machine code appear in each portal device and in
        /// the package from AddPackage, so both describe one model.
        /// </summary>
        private const string ProjectGuid = "6f1c2c8e-8f0e-4c1e-9a57-2d4c4b1f0a11", Version = "2.1.0", OemId = "77444ade-cb14-404c-acc2-3ba012412ef2", Machine = "chiller";

        /// <summary>
        /// Supplies the app host used here and is disposed first in Dispose, before the static
        /// flags are restored.
        /// </summary>
        private readonly BrandDevice device = new BrandDevice();
        private readonly AppHost app;
        private readonly CloudStandIn cloud = new CloudStandIn();
        private readonly ITestOutputHelper output;
        /// <summary>
        /// Read before any test runs StartAtConnection, which sets both static flags to true;
        /// without this, the flags would stay on for later tests in the IoC collection.
        /// </summary>
        private readonly bool teraSupport = TeraConstants.TeraSupport, parametersSupport = TeraConstants.ParametersSupport;

        public PortalScreensTests(ITestOutputHelper output)
        {
            // Kept for Connect, which writes popups and logs here when a workspace load times out.
            this.output = output;
            app = device.App;
            string portal = Path.Combine(cloud.Root, "portal.json");
            CloudStandIn.WriteFile(portal, PortalData().ToJsonString());
            cloud.Server.Settings.PortalFile = portal;
        }

        private string Tenant => cloud.Server.Tenant;

        public void Dispose()
        {
            device.Dispose();
            TeraConstants.TeraSupport = teraSupport;
            TeraConstants.ParametersSupport = parametersSupport;
            cloud.Dispose();
        }

        /// <summary>The portal's data: two users, one plant with two devices of the package's model, one device offline.</summary>
        private static JsonObject PortalData()
        {
            // Each device gets a writable Setpoint bounded from -50 to 90 that holds the given
            // value, and a read-only Hours of 1200; d1's 21.5 is the value the remote test waits
            // for in the list.
            JsonObject Device(string id, string name, double setpoint, bool offline = false) => new JsonObject
            {
                ["id"] = id, ["descr"] = new JsonObject { ["en"] = name }, ["oem_id"] = OemId, ["mac_code"] = Machine, ["is_offline"] = offline,
                ["models"] = new JsonArray(new JsonObject { ["id"] = ProjectGuid, ["code"] = Version, ["ismain"] = true }),
                ["metrics"] = new JsonArray(
                    new JsonObject { ["id"] = "Setpoint", ["type"] = 1, ["iswriteable"] = true, ["min"] = "-50", ["max"] = "90", ["descr"] = new JsonObject { ["en"] = "Setpoint" }, ["value"] = setpoint },
                    new JsonObject { ["id"] = "Hours", ["type"] = 0, ["iswriteable"] = false, ["descr"] = new JsonObject { ["en"] = "Hours" }, ["value"] = 1200 }),
            };
            // Both users belong to the content manager, one as viewer and one as developer. The
            // single plant p1 holds d1 and d2, which are online, and d3, which is offline.
            return new JsonObject
            {
                ["users"] = new JsonArray(
                    new JsonObject { ["name"] = User, ["password"] = Password, ["profiles"] = new JsonObject { ["contentmanager"] = new JsonArray("viewer") } },
                    new JsonObject { ["name"] = Developer, ["password"] = DeveloperPassword, ["profiles"] = new JsonObject { ["contentmanager"] = new JsonArray("developer") } }),
                ["plants"] = new JsonArray(new JsonObject
                {
                    ["id"] = "p1", ["descr"] = new JsonObject { ["en"] = "Main street" },
                    ["devices"] = new JsonArray(Device("d1", "Chiller", 21.5), Device("d2", "Heater", 40), Device("d3", "Boiler", 60, offline: true)),
                }),
            };
        }

        /// <summary>
        /// The first run up to the connection page (disclaimer, setup), with the brand's remote plants (Tera) on as a
        /// brand's head sets them; the app is pointed at the cloud stand-in.
        /// </summary>
        private void StartAtConnection()
        {
            // The head callback uses a chained assignment, so both TeraSupport and
            // ParametersSupport become true.
            app.Start(settings => settings.HeadConstants = () => TeraConstants.TeraSupport = TeraConstants.ParametersSupport = true);
            // The portal's base URLs and the content manager's public tenant.
            File.WriteAllText(WorkspacePathsProvider.ApplicationSettingsPath,
                $"[WELSALIA]\nBaseURL=https://{Tenant}\nPublicTenant={Tenant}\n[TERA]\nBaseURL=https://{Tenant}\n");
            device.GoThroughFirstRun();
        }

        /// <summary>
        /// Resolved from the container on every use, so each read goes to the instance the current
        /// app registered.
        /// </summary>
        private static IRegistryService Registry => Container.Resolve<IRegistryService>();

        /// <summary>The message popup on top, once one shows <paramref name="text"/>.</summary>
        private PopupPage Message(string text)
        {
            PopupPage found = null;
            // Matches both message view model kinds and takes the last popup, the one on top. The
            // assignment inside the condition keeps the match for the return, and the method
            // blocks until one appears.
            AppHost.WaitFor(() => (found = app.Popups.LastOrDefault(p =>
                p.BindingContext is ShowMessageViewModel m && m.Message == text || p.BindingContext is ShowMessageAsyncViewModel a && a.Message == text)) != null);
            return found;
        }

        /// <summary>Closes the message popup showing <paramref name="text"/> with its OK button.</summary>
        private void Acknowledge(string text)
        {
            PopupPage popup = Message(text);
            // The cast requires the matched popup to be a ShowMessageViewModel; if the match is
            // the async kind, this line throws InvalidCastException.
            app.Press(popup, ((ShowMessageViewModel)popup.BindingContext).PositiveButtonText);
        }

        private SettingsViewModel OpenSettings(Func<SettingsViewModel, bool> ready)
        {
            // A fresh settings view model comes from the factory each time, so a second call sees
            // whatever the login changed.
            MasterPageViewModel.SettingsPageViewModelFactory().Appear();
            // It fills its list while a loading popup shows.
            AppHost.WaitFor(() => app.ShownViewModel is SettingsViewModel settings && settings.ApplicaSettings?.Count > 0 && ready(settings));
            // The caller's ready predicate decides when the list counts as complete, for example
            // after a login adds entries.
            return (SettingsViewModel)app.ShownViewModel;
        }

        /// <summary>
        /// Works on a snapshot of the list, so it is safe while the list is refilled. It returns
        /// null when the entry is absent and throws if two entries share the name.
        /// </summary>
        private static SettingsViewModel.SettingAdapter Setting(SettingsViewModel settings, string name) =>
            settings.ApplicaSettings.ToArray().SingleOrDefault(s => s.Name == name);

        // ---------------------------------------------------------------- the content manager's login (settings)

        [Fact]
        public void ADevelopersLoginInTheSettingsBringsTheDeveloperSettingsAndSyncsTheCloudCache()
        {
            StartAtConnection();
            SettingsViewModel settings = OpenSettings(s => Setting(s, ApplicaStrings.WelsaliaAuth) != null);
            // Before any login, the settings show no cloud cache sync entry.
            Assert.Null(Setting(settings, ApplicaStrings.SyncPackets));
            Setting(settings, ApplicaStrings.WelsaliaAuth).OnClick(null);
            var login = Assert.IsType<WelsaliaViewModel>(app.ShownViewModel);

            // A wrong password is refused: nothing is kept.
            login.Tenant = Tenant;
            login.UserName = Developer;
            login.Password = "guess";
            // Set when ButtonText changes, which the test reads as the end of the login press.
            var ended = new ManualResetEventSlim();
            login.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(WelsaliaViewModel.ButtonText)) ended.Set(); };
            AppHost.Ui(() => login.Login.Execute(null));
            Acknowledge(ApplicaStrings.LoginFail);
            Assert.True(ended.Wait(5000));
            // Passes when the key is missing or holds an empty token.
            Assert.False(Registry.TryGetValue("ContentToken", out string refused) && !string.IsNullOrEmpty(refused));

            // The button takes a new press once its first press has ended.
            Thread.Sleep(100);
            // The same login view model is reused, and only the password changes.
            login.Password = DeveloperPassword;
            AppHost.Ui(() => login.Login.Execute(null));
            // Waits for the success message without closing it.
            Message(ApplicaStrings.LoginSucceeded);
            Assert.True(Registry.TryGetValue("LoggedAsDeveloper", out bool developer) && developer);

            // The developer's settings: the content environment, the diagnostics mode and the cloud cache sync.
            settings = OpenSettings(s => Setting(s, ApplicaStrings.SyncPackets) != null);
            Assert.NotNull(Setting(settings, ApplicaStrings.WelsaliaEnvironment));
            Assert.NotNull(Setting(settings, ApplicaStrings.DiagnosticMode));
            // The auth entry shows the tenant followed by the user in parentheses, for example
            // "<tenant> (dev)".
            Assert.Equal($"{Tenant} ({Developer})", Setting(settings, ApplicaStrings.WelsaliaAuth).Value);

            // The cloud cache goes up to the developer's personal folder of the content manager, and comes back.
            string cached = Path.Combine(CommissioningConstants.CloudCacheDir, "oem", "packet.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "content");
            Setting(settings, ApplicaStrings.SyncPackets).OnClick(null);
            var sync = Assert.IsType<SyncPacketsViewModel>(app.ShownViewModel);
            // Entry 1 is the upload, as the message acknowledged next confirms; entry 4 further
            // down is the download.
            sync.Settings[1].OnClick(sync.Settings[1]);
            Acknowledge(ApplicaStrings.UploadFileSucceded);
            string stored = cloud.Extra($"personal/BraneTor/{Tenant}-{Developer}/CloudCache.zip");
            Assert.True(File.Exists(stored));

            // Deleting the local copy first means the final assertion can only pass if the
            // download restored it.
            File.Delete(cached);
            sync.Settings[4].OnClick(sync.Settings[4]);
            Acknowledge(ApplicaStrings.DownloadFileSucceded);
            Assert.Equal("content", File.ReadAllText(cached));
        }

        // ---------------------------------------------------------------- the remote plants (connection page)

        /// <summary>The content manager's package of the devices' model: its mobile web UI.</summary>
        private void AddPackage() =>
            cloud.AddPackage("chiller",
                $@"{{ ""packet_revision_id"": 7, ""revision_code"": ""1"", ""description"": ""Chiller"", ""oem"": ""{OemId}"", ""proj"": ""{ProjectGuid}"", " +
                $@"""version"": ""{Version}"", ""machine"": ""{Machine}"", ""is_linked_content"": ""false"", ""format"": ""zip"" }}",
                ("cweb/mobile/index.htm", "<html></html>"));

        /// <summary>The remote tab, signed in as the user types it and presses its login button: the plants show.</summary>
        private ConnectionViewModel LoginOnTheRemoteTab(string password)
        {
            // Waits for the connection page, then types through its view model and presses the
            // real button so the view's own command runs.
            AppHost.WaitFor(() => app.ShownViewModel is ConnectionViewModel);
            var connection = (ConnectionViewModel)app.ShownViewModel;
            var page = (ConnectionView)app.ShownPage;
            // Tab 3 is the remote tab; the assertion checks that its password entry is visible
            // before anything is typed.
            connection.PageIndex = 3;
            Assert.True(AppHost.Descendants(page).OfType<Entry>().First(e => e.IsPassword).IsVisible);
            connection.Tenant = Tenant;
            connection.UserName = User;
            connection.Password = password;
            // Clicks on the UI thread and returns without waiting for the result, so each caller
            // waits for the plants list or acknowledges the failure itself.
            AppHost.Ui(() => ((IButtonController)AppHost.Descendants(page).OfType<Button>().Single(b => b.Text == ApplicaStrings.Login)).SendClicked());
            return connection;
        }

        /// <summary>Taps the row named <paramref name="name"/> of the plants list.</summary>
        private static void Tap(RemotePlantsViewModel plants, string name)
        {
            // Waits until the row exists, then runs its click handler and blocks until it
            // finishes.
            AppHost.WaitFor(() => plants.Options.ToArray().Any(o => o.Name == name));
            var option = plants.Options.ToArray().Single(o => o.Name == name);
            option.OnClickAsync(option).Wait();
        }

        /// <summary>Connects to <paramref name="device"/> of the listed plant; returns once the app shows the device's parameters.</summary>
        private VariableListViewModel Connect(RemotePlantsViewModel plants, string device)
        {
            // Subscribes before the tap so a fast load still sets the event.
            var loaded = new ManualResetEventSlim();
            EventHandler onLoaded = (s, e) => loaded.Set();
            MobileWorkspace.Current.LoadCompleted += onLoaded;
            Tap(plants, device);
            AppHost.WaitFor(() => plants.IsListLoaded);
            AppHost.Ui(() => plants.Connect.Execute(null));
            // On a timeout, the shown messages, the host log and the diagnostics go to the test
            // output before the assertion fails.
            if (!loaded.Wait(15000))
                output.WriteLine(string.Join("\n", app.Popups.Select(p => (p.BindingContext as ShowMessageViewModel)?.Message)) + "\n" +
                    File.ReadAllText(Path.Combine(app.DataDirectory, "host.log")) + string.Join("\n", ObvaVex.Commissioning.Utils.DebugLogsUtils.DiagnosticList));
            Assert.True(loaded.IsSet, "the workspace was not loaded");
            // Unsubscribed so later loads of the shared workspace do not reach this handler.
            MobileWorkspace.Current.LoadCompleted -= onLoaded;
            // The home shows the package's web UI (once the load and again once the first reads end); the parameter list
            // is the menu's.
            AppHost.WaitFor(() => app.ShownViewModel is DynamicUIViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            // Gives the web UI home time to finish its second show before the menu switches to the
            // parameter list.
            Thread.Sleep(1000);
            AppHost.Ui(() => Menu().SelectedPageItem(Menu().MasterPageItems.Single(i => i.Title == ApplicaStrings.ParameterList)));
            AppHost.WaitFor(() => app.ShownViewModel is VariableListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            return (VariableListViewModel)app.ShownViewModel;
        }

        [Fact]
        public void ARemotePlantsDeviceConnectsThroughThePortalAndItsParametersAreReadAndWrittenThere()
        {
            AddPackage();
            StartAtConnection();
            ConnectionViewModel connection = LoginOnTheRemoteTab(Password);
            RemotePlantsViewModel plants = connection.RemotePlantsViewModel;
            AppHost.WaitFor(() => connection.IsRemotePlantsShown);
            Tap(plants, "Main street");

            VariableListViewModel list = Connect(plants, "Chiller");
            // The connect opened a Tera connection, not a local one.
            Assert.Equal(ObvaVex.Commissioning.ConnectionType.TERA, MobileWorkspace.Current.ConnectionType);
            Assert.True(File.Exists(Path.Combine(MobileWorkspace.Current.GetCurrentUIFolderPath(), "index.htm")));
            // Values arrive asynchronously, so the test polls until the portal's 21.5 is shown;
            // Hours is read once that has happened.
            AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == "Setpoint" && p.Value == "21.5"));
            Assert.Equal("1200", list.FilteredParameters.ToArray().Single(p => p.Name == "Hours").Value);

            // An edit in the list goes to the portal, which keeps the value.
            AppHost.Ui(() => list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == "Setpoint"));
            // Selecting a row opens the numeric editor popup; the value is set and confirmed on
            // that popup.
            PopupPage editor = device.WaitForPopup<NumericParameterDialogViewModel>();
            var dialog = (NumericParameterDialogViewModel)editor.BindingContext;
            AppHost.Ui(() => dialog.Value = "23.5");
            app.Press(editor, dialog.OkButtonText);
            AppHost.WaitFor(() => cloud.Server.Portal.Value("p1", "d1", "Setpoint")?.GetValue<double>() == 23.5);

            // The menu's change device lists the plant's other devices and connects to the chosen one.
            AppHost.Ui(() => Menu().SelectedPageItem(Menu().MasterPageItems.Single(i => i.Title == ApplicaStrings.Disconnect)));
            var change = Assert.IsType<ChangeDeviceViewModel>(app.ShownViewModel);
            list = Connect(change.RemotePlantsViewModel, "Heater");
            // RemoteDeviceName holds the portal id "d2", not the displayed name "Heater".
            Assert.Equal("d2", MobileWorkspace.Current.RemoteDeviceName);
            AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == "Setpoint" && p.Value == "40"));
        }

        [Fact]
        public void ARefusedRemoteLoginKeepsTheFormAndAnOfflineDevicesReadsLoseTheConnection()
        {
            AddPackage();
            StartAtConnection();
            // The first login uses a wrong password, so the failure message has to be closed
            // before the form can be checked.
            ConnectionViewModel connection = LoginOnTheRemoteTab("guess");
            Acknowledge(ApplicaStrings.LoginFail);
            // After the refusal the form is still shown and no plants were loaded.
            Assert.True(connection.IsRemoteLoginShown);
            Assert.Empty(connection.RemotePlantsViewModel.Options);

            // The same connection view model stays on screen, so the returned value is not needed.
            LoginOnTheRemoteTab(Password);
            AppHost.WaitFor(() => connection.IsRemotePlantsShown);
            RemotePlantsViewModel plants = connection.RemotePlantsViewModel;
            Tap(plants, "Main street");
            // Boiler is d3, the one device PortalData marks offline.
            Tap(plants, "Boiler");
            AppHost.WaitFor(() => plants.IsListLoaded);
            AppHost.Ui(() => plants.Connect.Execute(null));

            // The portal answers the offline device's reads with a gateway timeout: the app reports the connection lost.
            Acknowledge(ApplicaStrings.ConnectionLost);
            // Besides the popup, the diagnostics list keeps a line that mentions the offline
            // device.
            Assert.Contains(ObvaVex.Commissioning.Utils.DebugLogsUtils.DiagnosticList.ToArray(), line => line.Contains(ApplicaStrings.DeviceOffline));
        }

        [Fact]
        public void ConnectWithNoDeviceChosenSaysSoAndThePageAnswersAgain()
        {
            // No package is added and no device is tapped; the plant row alone is selected before
            // Connect.
            StartAtConnection();
            ConnectionViewModel connection = LoginOnTheRemoteTab(Password);
            AppHost.WaitFor(() => connection.IsRemotePlantsShown);
            RemotePlantsViewModel plants = connection.RemotePlantsViewModel;
            Tap(plants, "Main street");
            AppHost.WaitFor(() => plants.IsListLoaded);

            // Both presses must give the same message; the second one shows the page still answers
            // after the first failure.
            AppHost.Ui(() => plants.Connect.Execute(null));
            Acknowledge(ApplicaStrings.DeviceListingFailed);
            AppHost.Ui(() => plants.Connect.Execute(null));
            Acknowledge(ApplicaStrings.DeviceListingFailed);
        }
    }
}
