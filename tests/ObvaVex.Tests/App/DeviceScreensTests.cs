using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Services;
using ObvaVex.Utils;
using ParameterAttributes = ObvaVex.Targeting.ParameterAttributes;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;
using Pribero.Compiler.DataModel;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The device screens of the app the host starts, over the controller stand-in (a legacy Modbus device of the brand
    /// with a few parameters): their view models as the app builds them, driven as the user drives them.
    /// </summary>
    [Collection("IoC")]
    public class DeviceScreensTests : IDisposable
    {
        private const uint SetpointRegister = 10, LimitRegister = 11, HighPressureRegister = 12, ZoneRegister = 20, DateRegister = 40, SetClockRegister = 50;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Controller.ControllerServer server;
        private readonly AppHost app = new AppHost();
        private readonly ITestOutputHelper output;

        public DeviceScreensTests(ITestOutputHelper output)
        {
            this.output = output;
            Directory.CreateDirectory(folder);
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.2.3", Guid = Guid.NewGuid() },
                Parameters = new[]
                {
                    new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "-500", Max = "5000", Attributes = (ulong)ParameterAttributes.Configurable },
                    new ParameterInfo { Name = "Limit", DataKind = DataKind.INT, Min = "-100", Max = "100" },
                    new ParameterInfo { Name = "HighPressure", Description = "High pressure", DataKind = DataKind.BOOL,
                        Attributes = (ulong)(ParameterAttributes.Alarm | ParameterAttributes.U_16B03) },
                    new ParameterInfo { Name = "LowLevel", DataKind = DataKind.BOOL,
                        Attributes = (ulong)(ParameterAttributes.Alarm | ParameterAttributes.U_16B03) },
                    // The clock: the time zone and the date to set, then the flag whose change makes the device take them.
                    new ParameterInfo { Name = "Zone", DataKind = DataKind.STRING, Attributes = (ulong)ParameterAttributes.SetTime },
                    new ParameterInfo { Name = "Date", DataKind = DataKind.STRING, Attributes = (ulong)ParameterAttributes.SetTimeYear },
                    new ParameterInfo { Name = "SetClock", DataKind = DataKind.BOOL, Attributes = (ulong)ParameterAttributes.SetTimeDst },
                },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = "Modbus", Type = CommissioningLayoutType.Custom,
                        Parameters = new[]
                        {
                            new ParameterLayoutInfo { Name = "Setpoint", Kind = 2, Offset = SetpointRegister },
                            new ParameterLayoutInfo { Name = "Limit", Kind = 2, Offset = LimitRegister },
                            new ParameterLayoutInfo { Name = "HighPressure", Kind = 2, Offset = HighPressureRegister },
                            new ParameterLayoutInfo { Name = "LowLevel", Kind = 2, Offset = HighPressureRegister + 1 },
                            new ParameterLayoutInfo { Name = "Zone", Kind = 2, Offset = ZoneRegister, Dimension = 40 },
                            new ParameterLayoutInfo { Name = "Date", Kind = 2, Offset = DateRegister, Dimension = 20 },
                            new ParameterLayoutInfo { Name = "SetClock", Kind = 2, Offset = SetClockRegister },
                        },
                    },
                },
            };
            string stc = Path.Combine(folder, "info.stc");
            info.Save(stc);
            // A device of the brand: the app connects only to the OEM it is built for.
            var settings = new Controller.ControllerSettings { Port = 0, OemId = new Guid("77444ade-cb14-404c-acc2-3ba012412ef2"), DeviceId = 0x0000ABCD12345678UL };
            settings.Files[11] = Path.Combine(folder, "file11.bin");
            File.WriteAllBytes(settings.Files[11], ObvaVex.Tests.Mobile.DeviceWorkspace.CompressedBlock(File.ReadAllBytes(stc)));
            server = new Controller.ControllerServer(settings);
            server.Start();

            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The first run: the user accepts the disclaimer and goes through the setup to the connection page.
            // The Bluetooth LE stand-in finds the device too: a controller of the maker (0x04D2), of type PJ (1).
            app.Start(settings => settings.BleDevices = $"Chiller={server.Host}:{server.Port}/D20401");
            var disclaimer = (DisclaimerViewModel)app.ShownViewModel;
            foreach (var element in disclaimer.Elements)
                element.IsChecked = true;
            disclaimer.Accept.Execute(null);
            var setup = (SetupViewModel)app.ShownViewModel;
            for (int page = 0; page < setup.Elements.Count; page++)
                setup.CmdButton.Execute(null);
            AppHost.WaitFor(() => app.ShownViewModel is ConnectionViewModel);
            // The page finishes appearing 900 ms after it shows (leaving it earlier crashes the view: reported).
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

        /// <summary>The text of <paramref name="length"/> characters at <paramref name="register"/>.</summary>
        private string Text(uint register, int length)
        {
            lock (server.Device.Memory)
                return Encoding.UTF8.GetString(server.Device.Memory, (int)register * 2, length).TrimEnd('\0');
        }

        /// <summary>
        /// Connects as the user does on the Wi-Fi tab: taps the device found; see <see cref="Connect"/>.
        /// </summary>
        private MobileWorkspace ConnectOverWifi() => Connect(connection =>
            connection.CmdSelectWIFIDevice.Execute(new CommDiscovery.DeviceInfo { IPAddress = server.Host, TCPPort = server.Port }));

        /// <summary>
        /// Connects as the user does on the connection page through <paramref name="tap"/>, answers OK to the messages
        /// shown on the way; returns once the workspace has loaded and read the device.
        /// </summary>
        private MobileWorkspace Connect(Action<ConnectionViewModel> tap)
        {
            var loaded = new ManualResetEventSlim();
            MobileWorkspace.Current.LoadCompleted += (s, e) => MobileWorkspace.Current.LegacyManager.ModbusManager.FirstMonitoringCompleted += (m, a) => loaded.Set();
            tap((ConnectionViewModel)app.ShownViewModel);
            for (int i = 0; i < 100 && !loaded.Wait(100); i++)
                if (app.Host.Popups.LastOrDefault() is PopupPage { BindingContext: ShowMessageViewModel message } popup)
                {
                    output.WriteLine("message: " + message.Message);
                    app.Press(popup, message.PositiveButtonText);
                }
            if (!loaded.IsSet) output.WriteLine(File.ReadAllText(Path.Combine(app.DataDirectory, "host.log")) + string.Join("\n", ObvaVex.Commissioning.Utils.DebugLogsUtils.DiagnosticList));
            Assert.True(loaded.IsSet, "the workspace was not loaded");
            return MobileWorkspace.Current;
        }

        /// <summary>The home page the connection leads to: the device's parameter list.</summary>
        private VariableListViewModel Home()
        {
            AppHost.WaitFor(() => app.ShownViewModel is VariableListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            return (VariableListViewModel)app.ShownViewModel;
        }

        [Fact]
        public void ConnectingOverWifiLoadsTheDeviceAndShowsItsParameters()
        {
            MobileWorkspace workspace = ConnectOverWifi();
            Assert.Equal("Chiller", workspace.CurrentCommissioningInfo.Info.Name);
            Assert.IsType<VariableListViewModel>(Home());
        }

        [Fact]
        public void ConnectingOverBluetoothLoadsTheDeviceFoundByTheScan()
        {
            MobileWorkspace workspace = Connect(connection =>
            {
                connection.PageIndex = 1;
                _ = connection.ScanDevicesAsync();
                AppHost.WaitFor(() => connection.DevicesBle.Count == 1);
                connection.CmdSelectBLEDevice.Execute(connection.DevicesBle.Single());
            });
            Assert.Equal(ConnectionType.BLUETOOTH, workspace.ConnectionType);
            Assert.Equal("Chiller", workspace.CurrentCommissioningInfo.Info.Name);
        }

        [Fact]
        public void EditingAParameterInTheListWritesItToTheDevice()
        {
            ConnectOverWifi();
            VariableListViewModel list = Home();
            AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == "Setpoint")); // a copy: the app fills the list meanwhile

            list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == "Setpoint");
            PopupPage editor = WaitForPopup<NumericParameterDialogViewModel>();
            var dialog = (NumericParameterDialogViewModel)editor.BindingContext;
            dialog.Value = "1234";
            app.Press(editor, dialog.OkButtonText);

            AppHost.WaitFor(() => Register(SetpointRegister) == 1234);
        }

        [Fact]
        public void AConfigurationSavedThenAppliedWritesItsValuesToTheDevice()
        {
            SetRegister(SetpointRegister, 300);
            ConnectOverWifi();
            Home();

            // Saved as the device's web page saves it (the configuration screen): the user names it.
            var save = System.Threading.Tasks.Task.Run(() => Resolve<ConfigurationViewModel>().Configuration());
            PopupPage input = WaitForPopup<RequestInputDialogViewModel>();
            AppHost.Descendants(input).OfType<Entry>().Single().Text = "Summer";
            app.Press(input, ApplicaStrings.Ok);
            AppHost.WaitFor(() => save.IsCompleted && File.Exists(Path.Combine(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, "Summer.stconfiguration")));

            SetRegister(SetpointRegister, 77);
            AppHost.WaitFor(() => MobileWorkspace.Current.ActiveProfile.Parameters.Single(p => p.Name == "Setpoint").Value == "77");

            // The configurations page of the menu: the user applies the saved one and confirms.
            var configurations = Resolve<ConfigurationsListViewModel>();
            configurations.ShowInChildPage = false;
            configurations.Appear();
            AppHost.WaitFor(() => configurations.ListPersonal.ToArray().Any(e => e.Name.ToString() == "Summer"));
            configurations.ExecuteApply(configurations.ListPersonal.Single(e => e.Name.ToString() == "Summer"));
            PopupPage confirm = WaitForPopup<ShowMessageViewModel>(m => m.DialogSettings.Buttons == DialogButton.OkCancel);
            app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);

            AppHost.WaitFor(() => Register(SetpointRegister) == 300);
        }

        [Fact]
        public void TheAlarmListShowsTheDevicesActiveAlarms()
        {
            SetRegister(HighPressureRegister, 1);
            ConnectOverWifi();

            Home().GoToAlarms.Execute(null);
            AppHost.WaitFor(() => app.ShownViewModel is AlarmListViewModel);
            var alarms = (AlarmListViewModel)app.ShownViewModel;
            AppHost.WaitFor(() => alarms.ActiveAlarmItemList?.Count > 0);
            AlarmInfoModel alarm = Assert.Single(alarms.ActiveAlarmItemList);
            Assert.Equal(("HighPressure", "High pressure"), (alarm.AlarmName, alarm.Description));
        }

        [Fact]
        public void SettingTheTimeWritesTheDateAndZoneAndTogglesTheDeviceFlag()
        {
            ConnectOverWifi();
            Home();

            Assert.True(Resolve<SetTimeViewModel>().SetTime(false).Result);

            AppHost.WaitFor(() => Register(SetClockRegister) == 1);
            Assert.StartsWith(DateTime.UtcNow.ToString("yyyy-MM-dd-"), Text(DateRegister, 20));
            Assert.Equal(Resolve<IPosixZoneService>().GetPosixString(TimeZoneInfo.Local), Text(ZoneRegister, 40));
        }

        [Fact]
        public void InfoListsTheDevicesIdentityAndClock()
        {
            ConnectOverWifi();
            var info = Resolve<InfoViewModel>();
            info.ChangePage.Execute(info.DevicePageIndex);

            Assert.Contains((ApplicaStrings.SerialNumberAcu, "0000ABCD12345678"), info.DeviceInfos.Select(i => (i.Name, i.Value)));
            Assert.Contains((ApplicaStrings.Version, "1.2.3"), info.DeviceInfos.Select(i => (i.Name, i.Value)));
            // The device's clock, read from it (Modbus 69) and shown as it runs.
            InfoViewModel.InfoAdapter date = info.DeviceInfos.Single(i => i.Name == ApplicaStrings.DeviceDate);
            AppHost.WaitFor(() => DateTime.TryParseExact(date.Value, DateUtils.DateTimeFormat, CultureInfo.DefaultThreadCurrentUICulture, DateTimeStyles.None, out DateTime shown)
                && Math.Abs((shown - server.Device.Now).TotalSeconds) < 5);
        }

        [Fact]
        public void ALogPresetEditedAndSavedIsReadBack()
        {
            ConnectOverWifi();
            // The content package's live preset, which the user may customize.
            string presets = MobileWorkspace.Current.Paths.DataPresentationFolder;
            Directory.CreateDirectory(presets);
            File.WriteAllLines(Path.Combine(presets, ObvaVex.Commissioning.Mobile.Constants.DATA_INI_FILE_NAME), new[] { "[Live]", "type=LIVE", "isCustom=true", "vars=Setpoint" });
            var logs = Resolve<LogManagementViewModel>();
            logs.Appear();
            AppHost.WaitFor(() => logs.SelectedDataFilter != null);

            logs.CmdEditFilter.Execute(null);
            AppHost.WaitFor(() => app.ShownViewModel is EditLogFilterViewModel { LiveCollection: not null });
            var edit = (EditLogFilterViewModel)app.ShownViewModel;
            edit.LiveCollection.OfType<FilterVariableViewModel>().Single(v => v.VarName == "Limit").IsSelected = true;
            edit.IniMeaningfulName = "Mine";
            edit.CmdSaveFilter.Execute(null);

            // The log page reloads its presets: the user's version of the package's one.
            AppHost.WaitFor(() => logs.VisualizationDataFilters.SequenceEqual(new[] { "Mine" }));
            IniDataFilter saved = Assert.Single(logs.LoadFiltersFromPath(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder, DataIniKind.Personal));
            Assert.Equal(("Live", "Mine"), (saved.FilterKey, saved.FilterName));
            Assert.Equal(new[] { "Limit", "Setpoint" }, saved.DataAssociation[0].Vars.Values.OrderBy(v => v));
        }

        [Fact]
        public async Task TheWizardShowsItsPageWithTheParameterAndItsButtonWritesTheValue()
        {
            ConnectOverWifi();
            // The OEM's wizard in the content package (a package has its manifest), read when the app connects: a page
            // showing Setpoint, whose button sets it.
            Directory.CreateDirectory(MobileWorkspace.Current.Paths.WizardFolder);
            ProductManifest.Create().Save(MobileWorkspace.Current.Paths.ManifestFilePath);
            File.WriteAllText(MobileWorkspace.Current.Paths.WizardPath, @"<Wizard><Global StartingPage=""start"" />
                <Page ID=""start"" Type=""List"" Title=""Setup""><Param Parameter=""Setpoint"" />
                  <Buttons><Button Text=""Apply""><Action Type=""Parameter"" Param=""Setpoint"" Value=""1234"" /></Button></Buttons></Page></Wizard>");
            SetRegister(SetpointRegister, 300);
            await MobileWorkspace.Current.Close(true);
            AppHost.WaitFor(() => app.ShownPage is ConnectionView);
            Thread.Sleep(1000);
            ConnectOverWifi();

            // As the home page factory opens it: at its starting page.
            var wizard = Resolve<WizardViewModel>();
            Assert.Null(wizard.LoadPage((WizardPage)null));
            wizard.ShowInChildPage = false;
            wizard.Appear();
            AppHost.WaitFor(() => app.ShownViewModel == wizard && wizard.Elements.Count == 1);
            Assert.Equal(("Setup", "Setpoint", "300"), (wizard.Title, wizard.Elements[0].ParameterName, wizard.Elements[0].VisibleParameter.Value));

            Label apply = AppHost.Descendants(app.ShownPage).OfType<Label>().Single(l => l.Text == "Apply");
            apply.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(apply);

            AppHost.WaitFor(() => Register(SetpointRegister) == 1234);
        }

        [Fact]
        public void AFirmwareTheDeviceRefusesEndsTheConnectionWithoutSuccess()
        {
            ConnectOverWifi();
            // The user picks a firmware file in the phone's storage: the legacy device has no boot loader procedure here.
            string firmware = Path.Combine(app.DataDirectory, "firmware.pack");
            File.WriteAllBytes(firmware, new byte[] { 1, 2, 3 });
            app.Host.Settings.PickFile = firmware;

            var upload = Task.Run(Resolve<UploadFirmwareViewModel>().FullDownload);
            // The package holds no firmware: the app asks the user to select one.
            AppHost.WaitFor(() => app.Host.Popups.Any(p => p.BindingContext is ShowMessageViewModel m && m.Message == ApplicaStrings.PleaseSelectFirmware));
            PopupPage select = app.Host.Popups.Last();
            app.Press(select, ((ShowMessageViewModel)select.BindingContext).PositiveButtonText);
            AppHost.WaitFor(() => upload.IsCompleted);

            // The host logs the end once the app has handled the result (it leaves the device first).
            string log = null;
            AppHost.WaitFor(() => (log = File.ReadAllText(Path.Combine(app.DataDirectory, "host.log"))).Contains("firmware update ended"));
            Assert.Contains(firmware, log);
            // The app leaves the device after the update and shows no success.
            AppHost.WaitFor(() => app.ShownPage is ConnectionView);
            Assert.DoesNotContain(app.Host.Popups, p => p.BindingContext is ShowMessageViewModel m && m.Message == ApplicaStrings.UpdateSuccessfull);
        }

        private PopupPage WaitForPopup<T>(Func<T, bool> which = null)
        {
            Func<PopupPage, bool> match = p => p.BindingContext is T model && (which == null || which(model));
            AppHost.WaitFor(() => app.Host.Popups.Any(match));
            return app.Host.Popups.Last(match);
        }
    }
}
