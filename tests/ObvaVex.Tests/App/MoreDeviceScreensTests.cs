using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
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
    /// More device screens of the app the host starts, over the controller stand-in (a legacy Modbus device of the brand
    /// with a cloneable set point and a limit): their view models as the app builds them, driven as the user drives them.
    /// </summary>
    [Collection("IoC")]
    public class MoreDeviceScreensTests : IDisposable
    {
        private const uint SetpointRegister = 10, LimitRegister = 11;

        private readonly BrandDevice device = new BrandDevice(new[]
        {
            Parameter("Setpoint", SetpointRegister, min: "-500", max: "5000", attributes: (ulong)(ParameterAttributes.Configurable | ParameterAttributes.Cloneable)),
            Parameter("Limit", LimitRegister, min: "-100", max: "100"),
        }, deviceId: 0x0000ABCD12345678UL);
        private readonly AppHost app;

        public MoreDeviceScreensTests()
        {
            app = device.App;
            device.SetRegister(SetpointRegister, 300);
            device.SetRegister(LimitRegister, 7);
            // The Bluetooth LE stand-in finds the device too (a name of this class: the stand-in keeps a new name).
            device.FirstStart("Cooler");
        }

        public void Dispose() => device.Dispose();

        /// <summary>Types <paramref name="text"/> into the input dialog the app shows and confirms it.</summary>
        private void Answer(string text)
        {
            PopupPage input = device.WaitForPopup<RequestInputDialogViewModel>();
            AppHost.Ui(() => AppHost.Descendants(input).OfType<Entry>().Single().Text = text);
            app.Press(input, ApplicaStrings.Ok);
        }

        [Fact]
        public void CloneSavesTheCloneableValuesReadFromTheDevice()
        {
            device.ConnectOverWifi();
            // The app refuses a clone before its first read and while a cloneable value is missing.
            AppHost.WaitFor(() => MobileWorkspace.Current.FirstMonitoringCompleted
                && MobileWorkspace.Current.Workspace.Parameters.Where(p => p.Cloneable).All(p => !string.IsNullOrEmpty(p.Value)));

            Resolve<CloneViewModel>().Clone();
            Answer("Twin");
            // The last step: the app says it saved.
            device.WaitForPopup<ShowMessageAsyncViewModel>(m => m.Message == ApplicaStrings.Saved);

            string clone = Path.Combine(MobileWorkspace.Current.PersonalPaths.ConfigurationsFolder, "Twin.stclone");
            // Only the cloneable parameter, with the device's value, and the application the values belong to.
            var saved = System.Xml.Linq.XDocument.Load(clone).Root;
            Assert.Equal(new[] { ("Setpoint", "300") }, saved.Descendants("Parameter").Select(p => ((string)p.Attribute("Name"), (string)p.Attribute("Value"))));
            Assert.Equal(("Chiller", "1.2.3"), ((string)saved.Element("Info").Attribute("N"), (string)saved.Element("Info").Attribute("V")));
        }

        [Fact]
        public void ExportingTheParameterListMailsAFileHoldingTheParametersAndValues()
        {
            device.ConnectOverWifi();
            var list = (VariableListViewModel)app.ShownViewModel;
            // The list is filled in the background (the app refuses the export meanwhile): it starts with no progress shown.
            AppHost.WaitFor(() => !list.ShowProgress && list.FilteredParameters.ToArray().Length == 2 && list.FilteredParameters.ToArray().All(p => p.Value != null));

            AppHost.Ui(() => list.ExportParameters.Execute(null));
            // The export dialog: sending by mail is chosen first.
            PopupPage export = device.WaitForPopup<ExportDialogViewModel>();
            app.Press(export, ((ExportDialogViewModel)export.BindingContext).PositiveButtonText);

            string mail = app.Host.MailDirectory;
            AppHost.WaitFor(() => Directory.Exists(mail) && Directory.GetFiles(mail, "message.eml", SearchOption.AllDirectories).Length == 1);
            string pdf = File.ReadAllText(Directory.GetFiles(mail, "*.pdf", SearchOption.AllDirectories).Single());
            // A row per parameter: name, description (none here), the device's value.
            Assert.Contains("(Setpoint      300) Tj", pdf);
            Assert.Contains("(Limit      7) Tj", pdf);
        }

        [Fact]
        public void SettingTheDeviceNameWritesItToTheBluetoothDevice()
        {
            MobileWorkspace workspace = device.Connect(connection =>
            {
                TapBleDevice(connection);
            });

            // The app also tells the device cloud the new name: here the cloud does not answer.
            File.WriteAllText(WorkspacePathsProvider.ApplicationSettingsPath, "[WELSALIA]\nBaseURL=http://127.0.0.1:9/appconn\n");

            _ = Task.Run(Resolve<SetDeviceNameViewModel>().SetDeviceName);
            Answer("Cellar");
            device.WaitForPopup<ShowMessageAsyncViewModel>(m => m.Message == ApplicaStrings.OperationComplete);

            Assert.Equal("Cellar", ((CommChannelBluetoothLE)workspace.Channel).BleDevice.Name);
        }

        [Fact]
        public void WithAutoConnectOnTheAppReconnectsToTheLastDeviceAtStart()
        {
            device.ConnectOverWifi();
            Resolve<IRegistryService>().TrySetValue("AutoConnectStatus", true);
            MobileWorkspace.Current.Close(false).Wait(5000);
            // What the close gave the UI thread is done first: it would use the next workspace.
            AppHost.Ui(() => { });
            ResetWorkspace();

            app.Restart();

            // The landing page connects; the user answers OK to the messages shown on the way (no content in the cloud).
            var watch = Stopwatch.StartNew();
            while (!(app.ShownViewModel is VariableListViewModel) && watch.ElapsedMilliseconds < 20000)
            {
                if (app.Popups.LastOrDefault() is PopupPage { BindingContext: ShowMessageViewModel message } popup)
                    app.Press(popup, message.PositiveButtonText);
                Thread.Sleep(50);
            }
            Assert.True(app.ShownViewModel is VariableListViewModel, app.Seen());
            Assert.True(MobileWorkspace.Current.FirstMonitoringCompleted);
            Assert.Equal("Chiller", MobileWorkspace.Current.CurrentCommissioningInfo.Info.Name);
        }

        [Fact]
        public void TheDiagnosticsOfAnAppliedConfigurationAreListedAndMailed()
        {
            device.ConnectOverWifi();
            // A configuration of the user's whose set point the device cannot take.
            var data = new ConfigurationData("Winter") { Type = ConfigurationType.Personal, Parameters = new[] { new ParameterData("Setpoint") { Value = "9999" } } };
            MobileWorkspace.Current.SaveLocalConfiguration(new ObvaVex.Commissioning.BusinessModels.Configuration(data, ((ObvaVex.Commissioning.ViewModels.WorkspaceManagerViewModel)MobileWorkspace.Current).Workspace));
            var configurations = Resolve<ConfigurationsListViewModel>();
            configurations.ShowInChildPage = false;
            configurations.Appear();
            AppHost.WaitFor(() => configurations.ListPersonal.ToArray().Any(e => e.Name.ToString() == "Winter"));
            configurations.ExecuteApply(configurations.ListPersonal.Single(e => e.Name.ToString() == "Winter"));
            PopupPage confirm = device.WaitForPopup<ShowMessageViewModel>(m => m.DialogSettings.Buttons == DialogButton.OkCancel);
            app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);
            AppHost.WaitFor(() => configurations.Warning.CanExecute(null));

            AppHost.Ui(() => configurations.Warning.Execute(null));
            AppHost.WaitFor(() => app.ShownViewModel is WarningsListViewModel);
            var warnings = (WarningsListViewModel)app.ShownViewModel;
            Assert.Contains(warnings.Warnings, w => w.DiagnosticEntity.Name == "Setpoint" && w.Description.Contains("5000"));

            AppHost.Ui(() => warnings.ExportLog.Execute(null));
            string mail = app.Host.MailDirectory;
            AppHost.WaitFor(() => Directory.Exists(mail) && Directory.GetFiles(mail, "message.eml", SearchOption.AllDirectories).Length == 1);
            Assert.Contains("Setpoint", File.ReadAllText(Directory.GetFiles(mail, "*.csv", SearchOption.AllDirectories).Single()));
            Assert.Single(Directory.GetFiles(mail, "Winter.stconfiguration", SearchOption.AllDirectories));
        }

        [Fact]
        public void ManualChartLimitsChosenInTheDialogAreKeptForTheCharts()
        {
            device.ConnectOverWifi();
            // The content package's live preset: the log page shows its chart.
            string presets = MobileWorkspace.Current.Paths.DataPresentationFolder;
            Directory.CreateDirectory(presets);
            File.WriteAllLines(Path.Combine(presets, ObvaVex.Commissioning.Mobile.Constants.DATA_INI_FILE_NAME), new[] { "[Live]", "type=LIVE", "vars=Setpoint" });
            var logs = Resolve<LogManagementViewModel>();
            logs.Appear();
            AppHost.WaitFor(() => logs.SelectedDataFilter != null);

            AppHost.Ui(() => logs.CmdSetLimits.Execute(null));
            PopupPage dialog = device.WaitForPopup<CustomLimitsDialogViewModel>();
            var limits = (CustomLimitsDialogViewModel)dialog.BindingContext;
            AppHost.Ui(() => limits.IsManualSelected = true);
            (limits.MinVal, limits.MaxVal) = ("-10", "40");
            app.Press(dialog, limits.PositiveButtonText);

            var registry = Resolve<IRegistryService>();
            AppHost.WaitFor(() => registry.TryGetValue("GraphsLimitsMax", out double max, 0) && max == 40);
            Assert.True(registry.TryGetValue("GraphsLimitsType", out ExtentType type, ExtentType.Default) && type == ExtentType.Manual);
            Assert.True(registry.TryGetValue("GraphsLimitsMin", out double min, 0) && min == -10);
            // The page then draws its chart again.
            AppHost.WaitFor(() => logs.SkipRefresh && !((ObvaVex.Commissioning.Mobile.Services.MobileLoadingService)Resolve<ILoadingService>()).Operations.Any());
        }
    }
}
