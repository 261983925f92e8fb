using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Utils;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// Device jobs run from the start of the app the host starts, as a new user runs them: the Info page with no device,
    /// the menu's Disconnect over Bluetooth LE and from a device on the binary protocol, a text parameter edited in the
    /// list, and NFC writes and reads after the changes list (with NFC on, as a brand's head sets it).
    /// </summary>
    [Collection("IoC")]
    public class DeviceFaultsTests : IDisposable
    {
        private const uint SetpointRegister = 10, LabelRegister = 30;

        private readonly BrandDevice device = new BrandDevice(new[]
        {
            Parameter("Setpoint", SetpointRegister, min: "-500", max: "5000"),
            Parameter("Label", LabelRegister, DataKind.STRING, dimension: 20),
        }, deviceId: 0x0000ABCD12345678UL);
        private readonly AppHost app;
        private readonly Controller.ControllerServer server;

        public DeviceFaultsTests()
        {
            app = device.App;
            server = device.Server;
            // The first run up to the connection page; the Bluetooth LE stand-in finds the device (maker 0x04D2, type PJ).
            device.FirstStart("Faulty");
        }

        public void Dispose()
        {
            ApplicationConstants.NfcSupport = false;
            device.Dispose();
        }

        [Fact]
        public void InfoOpensWithoutADevice()
        {
            MasterPageViewModel menu = Menu();
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.Info)));

            var info = Assert.IsType<InfoViewModel>(app.ShownViewModel);
            Assert.NotEmpty(info.ApplicaInfos);
        }

        [Fact]
        public void DisconnectFromTheMenuOverBluetoothClosesTheLink()
        {
            MobileWorkspace workspace = device.Connect(connection =>
            {
                TapBleDevice(connection);
            });
            Assert.Equal(ConnectionType.BLUETOOTH, workspace.ConnectionType);

            MasterPageViewModel menu = Menu();
            AppHost.WaitFor(() => menu.MasterPageItems.Any(item => item.Title == ApplicaStrings.Disconnect));
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.Disconnect)));
            PopupPage confirm = device.WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.DisconnectRequest);
            app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);

            AppHost.WaitFor(() => app.ShownPage is ConnectionView && !workspace.DataLoaded);
            Assert.False(workspace.LegacyManager.Connected);
            Assert.False(workspace.LegacyManager.ModbusManager.IsMonitoring);
        }

        [Fact]
        public void DisconnectFromTheMenuClosesTheLinkOfADeviceOnTheBinaryProtocol()
        {
            // The project's content package is on the phone; the device holds the brand's OEM id and the project's
            // commissioning info (application block 0x3BB.1), which the app uploads from it.
            MobileWorkspace workspace = MobileWorkspace.Current;
            SaveNfcPackage(workspace, OemId);
            var settings = new Controller.ControllerSettings { Port = 0, PlainModbus = false, OemId = OemId };
            settings.Blocks[(0x3BB, 1)] = Path.Combine(workspace.Paths.MemoryLayoutFolder, "layout.stc");
            using var controller = new Controller.ControllerServer(settings);
            controller.Start();

            AppHost.Ui(() => ((ConnectionViewModel)app.ShownViewModel).CmdSelectWIFIDevice.Execute(new CommDiscovery.DeviceInfo { IPAddress = controller.Host, TCPPort = controller.Port }));
            List<string> messages = app.AnswerMessagesUntil(() => workspace.DataLoaded);
            Assert.True(workspace.DataLoaded, "the device was not loaded; messages: " + string.Join(" | ", messages));
            device.Home();
            Assert.Equal(1, Links(controller.Port));

            MasterPageViewModel menu = Menu();
            AppHost.WaitFor(() => menu.MasterPageItems.Any(item => item.Title == ApplicaStrings.Disconnect));
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.Disconnect)));
            PopupPage confirm = device.WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.DisconnectRequest);
            app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);

            AppHost.WaitFor(() => app.ShownPage is ConnectionView && !workspace.DataLoaded);
            AppHost.WaitFor(() => Links(controller.Port) == 0);
        }

        /// <summary>The connections open at the device's end of its port.</summary>
        private static int Links(int port) => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
            .Count(c => c.LocalEndPoint.Port == port && c.State == TcpState.Established);

        [Fact]
        public void ATextParameterEditedInTheListReachesTheDeviceWithoutQuotes()
        {
            device.ConnectOverWifi();
            VariableListViewModel list = device.Home();
            // The list opens the editor of a parameter once its value has been read.
            AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == "Label" && p.ValueUnion != null));

            AppHost.Ui(() => list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == "Label"));
            PopupPage editor = device.WaitForPopup<TextParameterDialogViewModel>();
            var dialog = (TextParameterDialogViewModel)editor.BindingContext;
            AppHost.Ui(() => dialog.Value = "Pump A");
            app.Press(editor, dialog.OkButtonText);

            AppHost.WaitFor(() =>
            {
                lock (server.Device.Memory)
                    return Encoding.UTF8.GetString(server.Device.Memory, (int)LabelRegister * 2, 20).TrimEnd('\0') == "Pump A";
            });
        }

        /// <summary>
        /// The project's content package as the cloud download leaves it (Level at offset 2 of the tag's data), and the
        /// device's tag held to the phone on the connection page: the device loads.
        /// </summary>
        private VariableListViewModel LoadFromTag(string tag)
        {
            ApplicationConstants.NfcSupport = true;
            MobileWorkspace workspace = MobileWorkspace.Current;
            SaveNfcPackage(workspace, OemId);
            Directory.CreateDirectory(Path.GetDirectoryName(tag));
            File.WriteAllBytes(tag, TagImage(new byte[] { 0, 0, 0x01, 0x2C }, OemId));

            Task read = workspace.NfcManager.ReadHeaderAndCacheDataRequest();
            app.AnswerMessagesUntil(() => app.ShownViewModel is VariableListViewModel);
            Assert.True(read.Wait(5000));
            VariableListViewModel list = device.Home();
            AppHost.WaitFor(() => MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.TextValue == "300");
            return list;
        }

        [Fact]
        public void AnNfcWriteFromTheChangesListReachesTheTag()
        {
            string tag = Path.Combine(app.DataDirectory, "nfc", "tag.bin");
            VariableListViewModel list = LoadFromTag(tag);
            Assert.True(MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.Write(new ValueUnion(512L)));

            // The write button shows the changes first; their write button opens the NFC popup.
            AppHost.Ui(() => list.NFCWrite.Execute(null));
            AppHost.WaitFor(() => app.ShownViewModel is ChangesListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            AppHost.Ui(() => ((ChangesListViewModel)app.ShownViewModel).WriteNfc.Execute(null));

            AppHost.WaitFor(() => { try { return File.ReadAllBytes(tag).Skip(TagHeaderSize).Take(TagDataSize).SequenceEqual(new byte[] { 0, 0, 0x02, 0x00 }); } catch (IOException) { return false; } });
            AppHost.WaitFor(() => MobileWorkspace.Current.NfcManager.PendingRequest?.Operation == NFCOperation.WritePerformed);
        }

        [Fact]
        public void AWriteRefusedAsTheTagChangedReadsItAgainAndTheReadPopupLeaves()
        {
            string tag = Path.Combine(app.DataDirectory, "nfc", "tag.bin");
            VariableListViewModel list = LoadFromTag(tag);
            Assert.True(MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.Write(new ValueUnion(512L)));

            AppHost.Ui(() => list.NFCWrite.Execute(null));
            AppHost.WaitFor(() => app.ShownViewModel is ChangesListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false }, app.Seen);
            // The tag changed from outside since it was read (Level 400), and stays on the phone.
            File.WriteAllBytes(tag, TagImage(new byte[] { 0, 0, 0x01, 0x90 }, OemId));
            AppHost.Ui(() => ((ChangesListViewModel)app.ShownViewModel).WriteNfc.Execute(null));
            PopupPage refused = device.WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.DataHasChanged + ApplicaStrings.ANewReadIsRquired);
            // The tag on the phone is read before the read popup's push lands, as a slow phone does it.
            LatePopupNavigator.Shown = Resolve<IMobileNavigator>();
            ObvaVex.IoC.Instance.Register<IMobileNavigator, LatePopupNavigator>();
            app.Press(refused, ((ShowMessageViewModel)refused.BindingContext).PositiveButtonText);

            // The read popup reads the tag at once and leaves: once the write is over, the list shows again, with the tag's value.
            AppHost.WaitFor(() => MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.TextValue == "400");
            AppHost.WaitFor(() => !((MobileLoadingService)Resolve<ILoadingService>()).Operations.Any(), app.Seen);
            AppHost.WaitFor(() => app.ShownViewModel is VariableListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false }, app.Seen);
        }

        /// <summary>Pushes an NFC popup once no read is left but the write that asked for it (the host's navigator does the rest).</summary>
        private sealed class LatePopupNavigator : IMobileNavigator
        {
            public static IMobileNavigator Shown;

            public void NavigateTo(object view, bool showModal = false)
            {
                if (view is NfcPopupView)
                    SpinWait.SpinUntil(() => ((MobileLoadingService)Resolve<ILoadingService>()).Operations.Count() <= 1, TimeSpan.FromSeconds(10));
                Shown.NavigateTo(view, showModal);
            }

            public void GoBack(bool hideModal = false) => Shown.GoBack(hideModal);
            public void GoBackAsync(bool hideModal = false) => Shown.GoBackAsync(hideModal);
            public void GestureMenu(bool isActivated = true) => Shown.GestureMenu(isActivated);
        }

        [Fact]
        public void ATagOfAnotherDeviceOnThePhoneWhenReadIsTappedIsReportedOnceAndClosesTheDevice()
        {
            string tag = Path.Combine(app.DataDirectory, "nfc", "tag.bin");
            VariableListViewModel list = LoadFromTag(tag);

            // The tag of another device is on the phone when the user taps Read: it is read before the popup shows.
            File.WriteAllBytes(tag, TagImage(new byte[] { 0, 0, 0x01, 0x90 }, OemId, 0x99AABBCCDDEEFF00UL));
            AppHost.Ui(() => list.NFCRead.Execute(null));

            // The read ends once the report is answered.
            ReportedOnceThenClosed(() => Resolve<ILoadingService>() is MobileLoadingService loading && !loading.Operations.Any());
        }

        [Fact]
        public void ATagOfAnotherDeviceHeldToTheReadPopupIsReportedOnceAndClosesTheDevice()
        {
            string tag = Path.Combine(app.DataDirectory, "nfc", "tag.bin");
            VariableListViewModel list = LoadFromTag(tag);

            // The popup shows before the user holds the tag of another device; the phone's NFC layer then hands the
            // pending request on, as the Android head does when a tag comes.
            File.Delete(tag);
            AppHost.Ui(() => list.NFCRead.Execute(null));
            AppHost.WaitFor(() => app.ShownViewModel is NfcPopupViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            File.WriteAllBytes(tag, TagImage(new byte[] { 0, 0, 0x01, 0x90 }, OemId, 0x99AABBCCDDEEFF00UL));
            MobileWorkspace workspace = MobileWorkspace.Current;
            Task read = Task.Run(() => workspace.NfcManager.ManageRequest(null));

            ReportedOnceThenClosed(() => read.IsCompleted);
        }

        /// <summary>
        /// "Project changed" shows, its OK closes the device, and the read ends (<paramref name="readDone"/>) with nothing
        /// said again (a second message would hold the read).
        /// </summary>
        private void ReportedOnceThenClosed(Func<bool> readDone)
        {
            MobileWorkspace workspace = MobileWorkspace.Current;
            PopupPage changed = device.WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.ProjectChanged);
            app.Press(changed, ((ShowMessageViewModel)changed.BindingContext).PositiveButtonText);
            AppHost.WaitFor(() => app.ShownPage is ConnectionView && !workspace.DataLoaded, app.Seen);
            AppHost.WaitFor(readDone, app.Seen);
            Assert.DoesNotContain(app.Popups, p => p.BindingContext is ShowMessageViewModel { Message: var message } && message == ApplicaStrings.ProjectChanged);
        }
    }
}
