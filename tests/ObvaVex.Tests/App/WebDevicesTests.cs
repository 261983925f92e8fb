/*
 * Exercises the Wi-Fi tab's web devices end to end: CPCO v1, CPCO v2 and PGDX web device servers
 * announce themselves over mDNS, and the app lists, connects to, reads and writes them. Device
 * builds and starts each server with one numeric variable at register 10 and one alarm at register
 * 12. Find opens the tab and waits for the announcement, Tap selects it and answers the credential
 * dialogs, and Connect waits until the active profile shows the device's value. Package writes the
 * content package the CPCO tests need before connecting, and Dispose stops the workspace's HTTP
 * monitoring before disposing the app and the servers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using Rg.Plugins.Popup.Pages;
using WebDevice;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using static ObvaVex.Tests.App.BrandDevice;
using ParameterAttributes = ObvaVex.Targeting.ParameterAttributes;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The devices with a web API on the Wi-Fi tab of the branded app (CPCO web and PGDX supported): a CPCO web v2
    /// controller and a PGDX display (the web device stand-in), found over mDNS on loopback.
    /// </summary>
    [Collection("IoC")]
    public class WebDevicesTests : IDisposable
    {
        /// <summary>
        /// The credentials every server of this class is built with; Tap types User and then a
        /// password.
        /// </summary>
        private const string User = "service", Secret = "s3cret";

        /// <summary>The brand's app (no Modbus device beside it).</summary>
        private readonly BrandDevice brand = new BrandDevice();
        private readonly AppHost app;
        private readonly ITestOutputHelper output;
        /// <summary>
        /// The CPCO v2 controller and the PGDX display shared by the tests; a test that needs
        /// another kind builds its own.
        /// </summary>
        private readonly WebDeviceServer controller, display;

        public WebDevicesTests(ITestOutputHelper output)
        {
            this.output = output;
            app = brand.App;
            // A random six-character suffix keeps each run's names distinct, since Find picks,
            // with Single, the announcement whose instance name equals the device's name.
            controller = Device(WebDeviceKind.CpcoV2, "Chiller " + Guid.NewGuid().ToString("N").Substring(0, 6), "Setpoint");
            display = Device(WebDeviceKind.Pgdx, "Display " + Guid.NewGuid().ToString("N").Substring(0, 6), "Speed");
            brand.StartAtHome();
        }

        public void Dispose()
        {
            // Monitoring is stopped only when a workspace exists, and HttpManager may be null when
            // nothing was connected.
            if (MobileWorkspace.IsInitialized)
                MobileWorkspace.Current.HttpManager?.StopMonitoring();
            brand.Dispose();
            controller.Dispose();
            display.Dispose();
        }

        private static WebDeviceServer Device(WebDeviceKind kind, string name, string variable)
        {
            var settings = new WebDeviceSettings
            {
                Kind = kind, Port = 0, Name = name, User = User, Password = Secret, OemId = BrandDevice.OemId, ProjectGuid = Guid.NewGuid(), ProjectVersion = "2.0.1",
            };
            // The first variable is the one Connect and Edit work on: an INT from 0 to 5000 at
            // register 10, set to 120 below.
            settings.Variables.Add(new WebVariable { Name = variable, Register = 10, Type = "INT", Min = "0", Max = "5000" });
            settings.Variables.Add(new WebVariable { Name = "HighPressure", Description = "High pressure", Register = 12, Type = "BOOL", Alarm = true });
            var server = new WebDeviceServer(settings);
            // Values are written before Start, so the device serves 120 and an active alarm from
            // the first request.
            server.Write(settings.Variables[0], "120");
            // The alarm goes on: the device keeps it in its history too.
            server.Write(settings.Variables[1], "1");
            // Its log samples the variables from its start.
            server.Start();
            return server;
        }

        private ConnectionViewModel Connection => (ConnectionViewModel)app.ShownViewModel;

        /// <summary>The Wi-Fi tab, as the user opens it: its discovery lists <paramref name="device"/>.</summary>
        private Tmds.MDns.ServiceAnnouncement Find(WebDeviceServer device)
        {
            ConnectionViewModel connection = Connection;
            // Tab 2 is the Wi-Fi tab, whose discovery fills DevicesWeb.
            AppHost.Ui(() => connection.PageIndex = 2);
            // DevicesWeb is copied with ToArray before each query, because discovery adds to it
            // while this runs.
            AppHost.WaitFor(() => connection.DevicesWeb.ToArray().Any(d => d.Instance == device.Settings.Name));
            return connection.DevicesWeb.ToArray().Single(d => d.Instance == device.Settings.Name);
        }

        /// <summary>Taps <paramref name="device"/> and answers the credentials it asks for (none for CPCO web v1).</summary>
        private void Tap(WebDeviceServer device, string password)
        {
            Tmds.MDns.ServiceAnnouncement found = Find(device);
            AppHost.Ui(() => Connection.CmdSelectWIFIDevice.Execute(found));
            // CPCO v1 asks for nothing; the other kinds ask for the user and then the password,
            // each in an input dialog of its own.
            foreach (string text in device.Settings.Kind == WebDeviceKind.CpcoV1 ? new string[0] : new[] { User, password })
            {
                PopupPage input = brand.WaitForPopup<RequestInputDialogViewModel>();
                // Each dialog has a single Entry; its text is set on the UI thread before OK is
                // pressed.
                AppHost.Ui(() => AppHost.Descendants(input).OfType<Entry>().Single().Text = text);
                app.Press(input, ApplicaStrings.Ok);
            }
        }

        /// <summary>
        /// Connects to <paramref name="device"/> as the user does, answers OK to the messages on the way (no cloud here),
        /// and returns once the home page shows its parameter with the device's value.
        /// </summary>
        private void Connect(WebDeviceServer device)
        {
            Tap(device, Secret);
            string name = device.Settings.Variables[0].Name;
            // Reads the first variable's value from the active profile; the result is null until a
            // profile with that parameter exists.
            Func<string> value = () => MobileWorkspace.Current.ActiveProfile?.Parameters.FirstOrDefault(p => p.Name == name)?.Value;
            // Answers every message that shows until the value reads 120, logging each message's
            // text.
            foreach (string message in app.AnswerMessagesUntil(() => value() == "120"))
                output.WriteLine("message: " + message);
            // On failure the host log and the diagnostic list go to the output before the
            // assertion fails.
            if (value() != "120") output.WriteLine(File.ReadAllText(Path.Combine(app.DataDirectory, "host.log")) + string.Join("\n", ObvaVex.Commissioning.Utils.DebugLogsUtils.DiagnosticList));
            Assert.Equal("120", value());
            // Leaves the app on the home page, where Edit expects the variable list.
            brand.Home();
        }

        /// <summary>Edits parameter <paramref name="name"/> in the home page's list, as the user does.</summary>
        private void Edit(string name, string value)
        {
            var list = (VariableListViewModel)app.ShownViewModel;
            // The list fills after connecting, so the test waits for the parameter before
            // selecting it.
            AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == name));
            // Selecting a parameter opens its numeric editor popup.
            AppHost.Ui(() => list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == name));
            PopupPage editor = brand.WaitForPopup<NumericParameterDialogViewModel>();
            var dialog = (NumericParameterDialogViewModel)editor.BindingContext;
            AppHost.Ui(() => dialog.Value = value);
            app.Press(editor, dialog.OkButtonText);
        }

        /// <summary>The product's content package of a CPCO controller, as the cloud download leaves it.</summary>
        private static void Package(WebDeviceServer device)
        {
            WebDeviceSettings settings = device.Settings;
            // The parameters and layout mirror the server's two variables by name, so the app can
            // map them to the device.
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = settings.ProjectVersion, Guid = settings.ProjectGuid },
                Parameters = new[]
                {
                    new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "0", Max = "5000" },
                    new ParameterInfo { Name = "HighPressure", DataKind = DataKind.BOOL, Attributes = (ulong)(ParameterAttributes.Alarm | ParameterAttributes.U_16B03) },
                },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = "Parameters", Type = CommissioningLayoutType.Parameters,
                        Parameters = new[] { new ParameterLayoutInfo { Name = "Setpoint" }, new ParameterLayoutInfo { Name = "HighPressure" } },
                    },
                },
            };
            // The product path is keyed by OEM id, project GUID, version and machine code, all
            // taken from the device's settings, so the files below land under the connected
            // device's product.
            MobileWorkspace.Current.Paths.SetProductPath(OemId.ToString(), settings.ProjectGuid.ToString(), settings.ProjectVersion, settings.MachineCode);
            Directory.CreateDirectory(MobileWorkspace.Current.Paths.MemoryLayoutFolder);
            info.Save(Path.Combine(MobileWorkspace.Current.Paths.MemoryLayoutFolder, "layout.stc"));
            // A manifest is saved at the product's manifest path beside the layout file.
            ProductManifest.Create().Save(MobileWorkspace.Current.Paths.ManifestFilePath);
        }

        [Fact]
        public void TheWifiTabListsTheWebDevicesFoundOverMdns()
        {
            // Three devices answer the scan at once, each reported on a thread of its own.
            using (WebDeviceServer boiler = Device(WebDeviceKind.CpcoV1, "Boiler " + Guid.NewGuid().ToString("N").Substring(0, 6), "Level"))
            {
                // Captured once, so every later check reads this same view model.
                ConnectionViewModel connection = Connection;
                Find(controller);
                // The same scan goes on and finds the others (a second scan would list the devices anew).
                string[] names = { controller.Settings.Name, display.Settings.Name, boiler.Settings.Name };
                AppHost.WaitFor(() => names.All(name => connection.DevicesWeb.ToArray().Any(d => d.Instance == name)));
                // The three service types in ordinal order, one for each device found; sorting
                // makes the check independent of the order in which the devices arrive.
                Assert.Equal(new[] { ConnectionViewModel.CPCO_WEB_SERVICE, ConnectionViewModel.CPCO_WEB_V2_SERVICE, ConnectionViewModel.PGDX_SERVICE },
                    connection.DevicesWeb.ToArray().Where(d => names.Contains(d.Instance)).Select(d => d.Type).OrderBy(t => t, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void ACpcoWebV2ControllerIsReadAndWrittenWithTheUsersCredentials()
        {
            // The package must be in place before Connect, which waits for the parameter to show.
            Package(controller);
            Connect(controller);
            Assert.Equal(DeviceType.CPCO_WEB_API_V2, MobileWorkspace.Current.ConnectedDeviceType);

            Edit("Setpoint", "1234");
            // The wait covers the write's asynchronous delivery to the server.
            AppHost.WaitFor(() => controller.Read(controller.Settings.Variables[0]) == "1234");
        }

        [Fact]
        public void TheAlarmListShowsTheActiveAlarmsAndHistoryOfACpcoWebV2Controller()
        {
            Package(controller);
            Connect(controller);

            AppHost.Ui(() => ((VariableListViewModel)app.ShownViewModel).GoToAlarms.Execute(null));
            AppHost.WaitFor(() => app.ShownViewModel is AlarmListViewModel);
            var alarms = (AlarmListViewModel)app.ShownViewModel;
            // The list is null or empty until the alarms are read, hence the null-conditional
            // wait.
            AppHost.WaitFor(() => alarms.ActiveAlarmItemList?.Count > 0);
            AlarmInfoModel alarm = Assert.Single(alarms.ActiveAlarmItemList);
            // The active alarm is the HighPressure variable written as 1 when the server was
            // built.
            Assert.Equal(("2", "HighPressure", "High pressure"), (alarm.AlarmCode, alarm.AlarmName, alarm.Description));

            AppHost.Ui(() => alarms.CmdHistoryPage.Execute(null));
            AppHost.WaitFor(() => alarms.HistoryAlarmItemList?.Count > 0);
            // The same alarm appears in the history the server keeps.
            Assert.Equal("2", Assert.Single(alarms.HistoryAlarmItemList).AlarmCode);
        }

        [Fact]
        public void TheLogOfACpcoWebV2ControllerIsDownloadedIntoTheLogsDatabase()
        {
            Package(controller);
            Connect(controller);

            // As the log page downloads it.
            MobileWorkspace workspace = MobileWorkspace.Current;
            // Blocks until the download has finished, before the database is queried.
            workspace.RetrieveLogsFromDevice(null, true).Wait();

            // Stored logs are looked up by the connected device's serial number.
            var stored = workspace.RetrieveStoredLogsForDeviceAsync(workspace.DeviceInfo.SerialNumber).Result;
            // The log samples include the Setpoint value 120 the server started with.
            Assert.Contains(stored, l => (l.LogName, l.VarName, l.Value?.ToString()) == ("Variables", "Setpoint", "120"));
        }

        [Fact]
        public void ACpcoWebControllerOfTheFirstVersionIsReadAndWritten()
        {
            using WebDeviceServer first = Device(WebDeviceKind.CpcoV1, "Boiler " + Guid.NewGuid().ToString("N").Substring(0, 6), "Setpoint");
            // A CPCO v1 server with a name of its own; the using declaration disposes it at the
            // end of the test.
            Package(first);
            Connect(first);
            Assert.Equal(DeviceType.CPCO_WEB_API, MobileWorkspace.Current.ConnectedDeviceType);

            Edit("Setpoint", "75");
            AppHost.WaitFor(() => first.Read(first.Settings.Variables[0]) == "75");
        }

        [Fact]
        public void APgdxDisplayIsReadAndWrittenThroughItsSessionAndVariables()
        {
            // No package is written for the display before connecting.
            Connect(display);
            Assert.Equal(DeviceType.PGDX, MobileWorkspace.Current.ConnectedDeviceType);
            // The app monitors through the display's group of variables.
            Assert.Contains("AppGrp", display.ActiveGroups);

            Edit("Speed", "900");
            AppHost.WaitFor(() => display.Read(display.Settings.Variables[0]) == "900");
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithItsMessage()
        {
            // Tap answers the user name and then the wrong password.
            Tap(controller, "wrong");
            brand.WaitForPopup<ShowMessageViewModel>(m => m.Message == CommissioningStrings.WrongPassword);
            // No v2 manager is left in place after the refusal.
            Assert.False(MobileWorkspace.Current.HttpManager is ObvaVex.Commissioning.Mobile.CpcoWeb.CpcoWebManager_v2);
        }
    }
}
