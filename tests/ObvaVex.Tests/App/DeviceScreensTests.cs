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
using ObvaVex.Commissioning.Mobile;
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
using static ObvaVex.Tests.App.BrandDevice;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The device screens of the app the host starts, over the controller stand-in (a legacy Modbus device of the brand
    /// with a few parameters): their view models as the app builds them, driven as the user drives them.
    /// </summary>
    [Collection("IoC")]
    public partial class DeviceScreensTests : IDisposable
    {
        /// <summary>
        /// Registers are word addresses, and Text reads bytes from register times 2. Zone's 40
        /// bytes therefore span registers 20 to 39, and Date's 20 bytes span registers 40 to 49,
        /// which leaves SetClock at 50 clear of both.
        /// </summary>
        private const uint SetpointRegister = 10, LimitRegister = 11, HighPressureRegister = 12, ZoneRegister = 20, DateRegister = 40, SetClockRegister = 50;

        /// <summary>
        /// The device id reappears on the Info page as the 16-digit hex serial 0000ABCD12345678.
        /// </summary>
        private readonly BrandDevice device = new BrandDevice(new[]
        {
            Parameter("Setpoint", SetpointRegister, min: "-500", max: "5000", attributes: (ulong)ParameterAttributes.Configurable),
            Parameter("Limit", LimitRegister, min: "-100", max: "100"),
            Parameter("HighPressure", HighPressureRegister, DataKind.BOOL, attributes: (ulong)(ParameterAttributes.Alarm | ParameterAttributes.U_16B03), description: "High pressure"),
            Parameter("LowLevel", HighPressureRegister + 1, DataKind.BOOL, attributes: (ulong)(ParameterAttributes.Alarm | ParameterAttributes.U_16B03)),
            // The clock: the time zone and the date to set, then the flag whose change makes the device take them.
            Parameter("Zone", ZoneRegister, DataKind.STRING, attributes: (ulong)ParameterAttributes.SetTime, dimension: 40),
            Parameter("Date", DateRegister, DataKind.STRING, attributes: (ulong)ParameterAttributes.SetTimeYear, dimension: 20),
            Parameter("SetClock", SetClockRegister, DataKind.BOOL, attributes: (ulong)ParameterAttributes.SetTimeDst),
        }, deviceId: 0x0000ABCD12345678UL);
        private readonly AppHost app;

        public DeviceScreensTests()
        {
            app = device.App;
            // "Chiller" is the name the connection tests later expect in the loaded commissioning
            // info.
            device.FirstStart("Chiller");
        }

        public void Dispose() => device.Dispose();

        /// <summary>The text of <paramref name="length"/> characters at <paramref name="register"/>.</summary>
        private string Text(uint register, int length)
        {
            // The memory array is locked while it is decoded. For example, register 40 with length
            // 20 reads bytes 80 to 99, decodes them as UTF-8 and drops trailing NULs.
            lock (device.Server.Device.Memory)
                return Encoding.UTF8.GetString(device.Server.Device.Memory, (int)register * 2, length).TrimEnd('\0');
        }

        [Fact]
        public void ConnectingOverWifiLoadsTheDeviceAndShowsItsParameters()
        {
            MobileWorkspace workspace = device.ConnectOverWifi();
            // The name given at the first start comes back from the loaded device.
            Assert.Equal("Chiller", workspace.CurrentCommissioningInfo.Info.Name);
            Assert.IsType<VariableListViewModel>(device.Home());
        }

        [Fact]
        public void ConnectingOverBluetoothLoadsTheDeviceFoundByTheScan()
        {
            MobileWorkspace workspace = device.Connect(connection =>
            {
                // The Bluetooth LE device found by the scan is tapped on the connection page
                // passed in.
                TapBleDevice(connection);
            });
            Assert.Equal(ConnectionType.BLUETOOTH, workspace.ConnectionType);
            Assert.Equal("Chiller", workspace.CurrentCommissioningInfo.Info.Name);
        }

        [Fact]
        public void EditingAParameterInTheListWritesItToTheDevice()
        {
            device.ConnectOverWifi();
            VariableListViewModel list = device.Home();
            AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == "Setpoint")); // a copy: the app fills the list meanwhile

            // Selecting a parameter in the list is what opens its editor popup.
            AppHost.Ui(() => list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == "Setpoint"));
            PopupPage editor = device.WaitForPopup<NumericParameterDialogViewModel>();
            var dialog = (NumericParameterDialogViewModel)editor.BindingContext;
            AppHost.Ui(() => dialog.Value = "1234");
            app.Press(editor, dialog.OkButtonText);

            // The value typed in the editor ends up as the raw register value 1234.
            AppHost.WaitFor(() => device.Register(SetpointRegister) == 1234);
        }

        [Fact]
        public void AConfigurationSavedThenAppliedWritesItsValuesToTheDevice()
        {
            // The device holds 300 before the app connects, so the configuration saved next
            // records 300.
            device.SetRegister(SetpointRegister, 300);
            device.ConnectOverWifi();

            // Saved as the device's web page saves it (the configuration screen): the user names it.
            var save = System.Threading.Tasks.Task.Run(() => Resolve<ConfigurationViewModel>().Configuration());
            // Configuration() runs on a worker task because it waits for the name dialog that this
            // thread fills in.
            PopupPage input = device.WaitForPopup<RequestInputDialogViewModel>();
            AppHost.Ui(() => AppHost.Descendants(input).OfType<Entry>().Single().Text = "Summer");
            app.Press(input, ApplicaStrings.Ok);
            // The configuration is stored in the personal configurations folder under the typed
            // name with the .stconfiguration extension.
            AppHost.WaitFor(() => save.IsCompleted && File.Exists(Path.Combine(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, "Summer.stconfiguration")));

            device.SetRegister(SetpointRegister, 77);
            // Waiting until the active profile shows 77 makes sure the app has seen the change, so
            // applying the configuration has a difference to write.
            AppHost.WaitFor(() => MobileWorkspace.Current.ActiveProfile.Parameters.Single(p => p.Name == "Setpoint").Value == "77");

            // The configurations page of the menu: the user applies the saved one and confirms.
            var configurations = Resolve<ConfigurationsListViewModel>();
            configurations.ShowInChildPage = false;
            configurations.Appear();
            AppHost.WaitFor(() => configurations.ListPersonal.ToArray().Any(e => e.Name.ToString() == "Summer"));
            // A refresh while the factory tab is searched leaves the personal list as it is.
            var refreshed = new ManualResetEventSlim();
            // The handler is attached before the refresh runs, so its end cannot be missed.
            configurations.RefreshEnd += (sender, e) => refreshed.Set();
            // Switching tab, setting the filter and refreshing happen in one UI call, so the
            // refresh runs while the factory tab is searched.
            AppHost.Ui(() => { configurations.CmdFactoryPage.Execute(null); configurations.FilterText = "Sum"; configurations.Refresh.Execute(null); });
            Assert.True(refreshed.Wait(10000));
            Assert.Contains(configurations.ListPersonal.ToArray(), e => e.Name.ToString() == "Summer");
            // The filter is cleared and the personal page selected again before the saved
            // configuration is looked up and applied.
            AppHost.Ui(() => { configurations.FilterText = string.Empty; configurations.CmdConfigurationPage.Execute(null); });
            configurations.ExecuteApply(configurations.ListPersonal.Single(e => e.Name.ToString() == "Summer"));
            // The confirmation is recognized by its OK/Cancel buttons.
            PopupPage confirm = device.WaitForPopup<ShowMessageViewModel>(m => m.DialogSettings.Buttons == DialogButton.OkCancel);
            app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);

            // Applying the configuration restores the saved 300 over the 77 set on the device.
            AppHost.WaitFor(() => device.Register(SetpointRegister) == 300);
        }

        [Fact]
        public void AConfigurationEditedAfterAValueWrittenFromTheListWritesWhatDiffersFromTheDevice()
        {
            // As a brand's head that shows the parameter list and the configurations sets them (BraneTor turns them off).
            (bool parameters, bool configurationsSupport) = (ApplicationConstants.ParametersSupport, ApplicationConstants.ConfigurationsSupport);
            // These flags are static and shared by the tests, so they are restored in finally even
            // if an assert fails.
            ApplicationConstants.ParametersSupport = ApplicationConstants.ConfigurationsSupport = true;
            try
            {
                device.SetRegister(SetpointRegister, 1234);
                device.ConnectOverWifi();
                var save = Task.Run(() => Resolve<ConfigurationViewModel>().Configuration());
                PopupPage input = device.WaitForPopup<RequestInputDialogViewModel>();
                AppHost.Ui(() => AppHost.Descendants(input).OfType<Entry>().Single().Text = "Summer");
                app.Press(input, ApplicaStrings.Ok);
                AppHost.WaitFor(() => save.IsCompleted && File.Exists(Path.Combine(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, "Summer.stconfiguration")));

                // Summer written from the menu's configurations, then the set point from the menu's parameter list.
                MasterPageViewModel menu = Menu();
                // Opens the configurations page from the menu and waits until Summer is listed. It
                // is called twice because the page is left in between.
                ConfigurationsListViewModel Configurations()
                {
                    AppHost.WaitFor(() => menu.MasterPageItems.Any(i => i.Title == ApplicaStrings.Configurations));
                    AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(i => i.Title == ApplicaStrings.Configurations)));
                    var shown = app.WaitForShown<ConfigurationsListViewModel>();
                    AppHost.WaitFor(() => shown.ListPersonal.ToArray().Any(e => e.Name.ToString() == "Summer"));
                    return shown;
                }
                ConfigurationsListViewModel configurations = Configurations();
                var summer = configurations.ListPersonal.Single(e => e.Name.ToString() == "Summer");
                // The item's menu actions are keyed by their caption, and the Apply action is
                // invoked with the item itself.
                AppHost.Ui(() => summer.GetMenuActions(summer)[ApplicaStrings.Apply](summer));
                PopupPage confirm = device.WaitForPopup<ShowMessageViewModel>(m => m.DialogSettings.Buttons == DialogButton.OkCancel);
                app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);
                // Once applied, Summer becomes the configuration the page tracks.
                AppHost.WaitFor(() => configurations.ConfigurationAdapterWithDiagnostic == summer);

                AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(i => i.Title == ApplicaStrings.ParameterList)));
                VariableListViewModel list = device.Home();
                // The list opens the editor of a parameter once its value has been read.
                AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == "Setpoint" && p.Value != null));
                AppHost.Ui(() => list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == "Setpoint"));
                PopupPage editor = device.WaitForPopup<NumericParameterDialogViewModel>();
                var dialog = (NumericParameterDialogViewModel)editor.BindingContext;
                AppHost.Ui(() => dialog.Value = "1600");
                app.Press(editor, dialog.OkButtonText);
                // Both the device register and the list must show 1600 before Summer is edited, so
                // the edit starts from a known difference.
                AppHost.WaitFor(() => device.Register(SetpointRegister) == 1600 && list.FilteredParameters.Single(p => p.Name == "Setpoint").Value == "1600");

                // Summer opened for editing; its write shows what differs from the device, and writes it.
                summer = Configurations().ListPersonal.Single(e => e.Name.ToString() == "Summer");
                AppHost.Ui(() => summer.GetMenuActions(summer)[ApplicaStrings.Edit](summer));
                confirm = device.WaitForPopup<ShowMessageViewModel>(m => m.DialogSettings.Buttons == DialogButton.OkCancel);
                app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);
                AppHost.WaitFor(() => app.ShownViewModel is VariableListViewModel { CurrentConfiguration: { Name: "Summer" } });
                var edited = (VariableListViewModel)app.ShownViewModel;
                AppHost.Ui(() => edited.NFCWrite.Execute(null));
                var changes = app.WaitForShown<ChangesListViewModel>();
                // Exactly one change is listed: the device holds 1600 (old) and Summer holds 1234
                // (new).
                Assert.Equal(new[] { ("Setpoint", "1600", "1234") }, changes.Changes.Select(c => (c.Alias, c.OldValue, c.NewValue)));
                AppHost.Ui(() => changes.WriteNfc.Execute(null));
                // Writing the changes puts Summer's 1234 back into the register.
                AppHost.WaitFor(() => device.Register(SetpointRegister) == 1234);
                // Then the app leaves the changes list (with the device gone, it would ask for an NFC tag instead).
                AppHost.WaitFor(() => !(app.ShownViewModel is ChangesListViewModel));
            }
            finally
            {
                (ApplicationConstants.ParametersSupport, ApplicationConstants.ConfigurationsSupport) = (parameters, configurationsSupport);
            }
        }

        [Fact]
        public void TheAlarmListShowsTheDevicesActiveAlarms()
        {
            // Only HighPressure is raised before the app connects. LowLevel stays 0, so a single
            // active alarm is expected.
            device.SetRegister(HighPressureRegister, 1);
            device.ConnectOverWifi();

            // The page opens while its alarms load.
            VariableListViewModel home = device.Home();
            AppHost.Ui(() => home.GoToAlarms.Execute(null));
            AppHost.WaitFor(() => app.ShownViewModel is AlarmListViewModel);
            var alarms = (AlarmListViewModel)app.ShownViewModel;
            // The list may still be null while it loads, and the null-conditional keeps the wait
            // polling until then.
            AppHost.WaitFor(() => alarms.ActiveAlarmItemList?.Count > 0);
            AlarmInfoModel alarm = Assert.Single(alarms.ActiveAlarmItemList);
            // The alarm carries the parameter's name and the description given to it.
            Assert.Equal(("HighPressure", "High pressure"), (alarm.AlarmName, alarm.Description));
        }

        [Fact]
        public void SettingTheTimeWritesTheDateAndZoneAndTogglesTheDeviceFlag()
        {
            device.ConnectOverWifi();

            // SetTime runs synchronously through Result and must report success.
            Assert.True(Resolve<SetTimeViewModel>().SetTime(false).Result);

            // The set flag moving from 0 to 1 tells the device to take the zone and date.
            AppHost.WaitFor(() => device.Register(SetClockRegister) == 1);
            // Only the UTC day part of the date is compared, because the time part moves while the
            // test runs.
            Assert.StartsWith(DateTime.UtcNow.ToString("yyyy-MM-dd-"), Text(DateRegister, 20));
            // The zone is written as the POSIX string of the local time zone.
            Assert.Equal(Resolve<IPosixZoneService>().GetPosixString(TimeZoneInfo.Local), Text(ZoneRegister, 40));
        }

        [Fact]
        public void InfoListsTheDevicesIdentityAndClock()
        {
            device.ConnectOverWifi();
            var info = Resolve<InfoViewModel>();
            info.ShowInChildPage = false;
            info.Appear();
            AppHost.WaitFor(() => app.ShownViewModel == info);
            // The device page is selected by its index, and the checks below read its entries.
            AppHost.Ui(() => info.ChangePage.Execute(info.DevicePageIndex));

            // The serial is the device id as 16 upper-case hex digits.
            Assert.Contains((ApplicaStrings.SerialNumberAcu, "0000ABCD12345678"), info.DeviceInfos.Select(i => (i.Name, i.Value)));
            Assert.Contains((ApplicaStrings.Version, "1.2.3"), info.DeviceInfos.Select(i => (i.Name, i.Value)));
            // The device's clock, read from it (Modbus 69) and shown as it runs.
            InfoViewModel.InfoAdapter date = info.DeviceInfos.Single(i => i.Name == ApplicaStrings.DeviceDate);
            AppHost.WaitFor(() => DateTime.TryParseExact(date.Value, DateUtils.DateTimeFormat, CultureInfo.DefaultThreadCurrentUICulture, DateTimeStyles.None, out DateTime shown)
                && Math.Abs((shown - device.Server.Device.Now).TotalSeconds) < 5);

            // The page left, the clock is no longer read.
            AppHost.Ui(() => info.Disappear());
            // A short pause lets any read already under way finish. After that, 2 seconds with no
            // change show that polling stopped.
            Thread.Sleep(500);
            string left = date.Value;
            Thread.Sleep(2000);
            Assert.Equal(left, date.Value);
        }

        [Fact]
        public void ALogPresetEditedAndSavedIsReadBack()
        {
            device.ConnectOverWifi();
            // The content package's live preset, which the user may customize.
            string presets = MobileWorkspace.Current.Paths.DataPresentationFolder;
            Directory.CreateDirectory(presets);
            // The preset is one INI section, Live, marked customizable and holding Setpoint.
            File.WriteAllLines(Path.Combine(presets, ObvaVex.Commissioning.Mobile.Constants.DATA_INI_FILE_NAME), new[] { "[Live]", "type=LIVE", "isCustom=true", "vars=Setpoint" });
            var logs = Resolve<LogManagementViewModel>();
            logs.Appear();
            AppHost.WaitFor(() => logs.SelectedDataFilter != null);

            AppHost.Ui(() => logs.CmdEditFilter.Execute(null));
            AppHost.WaitFor(() => app.ShownViewModel is EditLogFilterViewModel { LiveCollection: not null });
            var edit = (EditLogFilterViewModel)app.ShownViewModel;
            // Limit is selected in addition to Setpoint.
            AppHost.Ui(() => edit.LiveCollection.OfType<FilterVariableViewModel>().Single(v => v.VarName == "Limit").IsSelected = true);
            edit.IniMeaningfulName = "Mine";
            AppHost.Ui(() => edit.CmdSaveFilter.Execute(null));

            // The log page reloads its presets: the user's version of the package's one.
            AppHost.WaitFor(() => logs.VisualizationDataFilters.SequenceEqual(new[] { "Mine" }));
            // The personal folder holds one filter keyed Live and named Mine. Its variables, once
            // sorted, are Limit and Setpoint.
            IniDataFilter saved = Assert.Single(logs.LoadFiltersFromPath(MobileWorkspace.Current.PersonalPaths.DataPresentationFolder, DataIniKind.Personal));
            Assert.Equal(("Live", "Mine"), (saved.FilterKey, saved.FilterName));
            Assert.Equal(new[] { "Limit", "Setpoint" }, saved.DataAssociation[0].Vars.Values.OrderBy(v => v));
        }

        [Fact]
        public async Task TheWizardShowsItsPageWithTheParameterAndItsButtonWritesTheValue()
        {
            device.ConnectOverWifi();
            // The OEM's wizard in the content package (a package has its manifest), read when the app connects: a page
            // showing Setpoint, whose button sets it.
            Directory.CreateDirectory(MobileWorkspace.Current.Paths.WizardFolder);
            // A manifest is saved next to the wizard file.
            ProductManifest.Create().Save(MobileWorkspace.Current.Paths.ManifestFilePath);
            // The wizard starts at page "start", a list page titled Setup that shows Setpoint and
            // has an Apply button setting it to 1234.
            File.WriteAllText(MobileWorkspace.Current.Paths.WizardPath, @"<Wizard><Global StartingPage=""start"" />
                <Page ID=""start"" Type=""List"" Title=""Setup""><Param Parameter=""Setpoint"" />
                  <Buttons><Button Text=""Apply""><Action Type=""Parameter"" Param=""Setpoint"" Value=""1234"" /></Button></Buttons></Page></Wizard>");
            // Setting 300 before reconnecting gives the page a known value to show.
            device.SetRegister(SetpointRegister, 300);
            // The device is closed and connected again so that the wizard is read when the app
            // connects.
            await MobileWorkspace.Current.Close(true);
            AppHost.WaitFor(() => app.ShownPage is ConnectionView);
            Thread.Sleep(1000);
            device.ConnectOverWifi();

            // As the home page factory opens it: at its starting page.
            var wizard = Resolve<WizardViewModel>();
            Assert.Null(wizard.LoadPage((WizardPage)null));
            wizard.ShowInChildPage = false;
            wizard.Appear();
            // The parameter's value comes with the monitoring, which may read it after the page shows.
            AppHost.WaitFor(() => app.ShownViewModel == wizard && wizard.Elements.Count == 1 && wizard.Elements[0].VisibleParameter?.Value != null);
            // The title, the parameter's name and its value 300 read from the device.
            Assert.Equal(("Setup", "Setpoint", "300"), (wizard.Title, wizard.Elements[0].ParameterName, wizard.Elements[0].VisibleParameter.Value));

            // The Apply button is found in the page's visual tree as a Label with a tap
            // recognizer. SendTapped raises that tap on the UI thread.
            Label apply = AppHost.Descendants(app.ShownPage).OfType<Label>().Single(l => l.Text == "Apply");
            AppHost.Ui(() => apply.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(apply));

            // The button's action writes 1234 to the set point register.
            AppHost.WaitFor(() => device.Register(SetpointRegister) == 1234);
        }
    }
}
