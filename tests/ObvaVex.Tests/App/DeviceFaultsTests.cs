using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// Device jobs run from the start of the app the host starts, as a new user runs them: the Info page with no device,
    /// the menu's Disconnect over Bluetooth LE, a text parameter edited in the list, and NFC writes and reads after the
    /// changes list (with NFC on, as a brand's head sets it).
    /// </summary>
    [Collection("IoC")]
    public class DeviceFaultsTests : IDisposable
    {
        private const uint SetpointRegister = 10, LabelRegister = 30;
        /// <summary>The brand's OEM: the app loads only its devices.</summary>
        private static readonly Guid OemId = Guid.Parse("77444ade-cb14-404c-acc2-3ba012412ef2");
        private static readonly Guid ProjectId = Guid.Parse("0b4c3a52-96f0-4f3c-9d62-3f1a3c7d2e11");

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Controller.ControllerServer server;
        private readonly AppHost app = new AppHost();

        public DeviceFaultsTests()
        {
            Directory.CreateDirectory(folder);
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.2.3", Guid = Guid.NewGuid() },
                Parameters = new[]
                {
                    new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "-500", Max = "5000" },
                    new ParameterInfo { Name = "Label", DataKind = DataKind.STRING },
                },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = "Modbus", Type = CommissioningLayoutType.Custom,
                        Parameters = new[]
                        {
                            new ParameterLayoutInfo { Name = "Setpoint", Kind = 2, Offset = SetpointRegister },
                            new ParameterLayoutInfo { Name = "Label", Kind = 2, Offset = LabelRegister, Dimension = 20 },
                        },
                    },
                },
            };
            string stc = Path.Combine(folder, "info.stc");
            info.Save(stc);
            var settings = new Controller.ControllerSettings { Port = 0, OemId = OemId, DeviceId = 0x0000ABCD12345678UL };
            settings.Files[11] = Path.Combine(folder, "file11.bin");
            File.WriteAllBytes(settings.Files[11], ObvaVex.Tests.Mobile.DeviceWorkspace.CompressedBlock(File.ReadAllBytes(stc)));
            server = new Controller.ControllerServer(settings);
            server.Start();

            ResetWorkspace();
            // The first run up to the connection page; the Bluetooth LE stand-in finds the device (maker 0x04D2, type PJ).
            app.Start(host => host.BleDevices = $"Faulty={server.Host}:{server.Port}/D20401");
            var disclaimer = (DisclaimerViewModel)app.ShownViewModel;
            foreach (var element in disclaimer.Elements)
                element.IsChecked = true;
            disclaimer.Accept.Execute(null);
            var setup = (SetupViewModel)app.ShownViewModel;
            for (int page = 0; page < setup.Elements.Count; page++)
                setup.CmdButton.Execute(null);
            AppHost.WaitFor(() => app.ShownViewModel is ConnectionViewModel);
            // The page finishes appearing 900 ms after it shows.
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            ApplicationConstants.NfcSupport = false;
            if (MobileWorkspace.IsInitialized)
                MobileWorkspace.Current.Close(false).Wait(5000);
            app.Dispose();
            ResetWorkspace();
            server.Dispose();
            Directory.Delete(folder, true);
        }

        private static void ResetWorkspace() =>
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        private static MasterPageViewModel Menu() =>
            (MasterPageViewModel)((FlyoutPage)ObvaVex.IoC.Instance.Resolve<IMobileNavigator>()).Flyout.BindingContext;

        private PopupPage WaitForPopup<T>(Func<T, bool> which = null)
        {
            Func<PopupPage, bool> match = p => p.BindingContext is T model && (which == null || which(model));
            AppHost.WaitFor(() => app.Host.Popups.ToArray().Any(match));
            return app.Host.Popups.ToArray().Last(match);
        }

        private VariableListViewModel Home()
        {
            AppHost.WaitFor(() => app.ShownViewModel is VariableListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            return (VariableListViewModel)app.ShownViewModel;
        }

        /// <summary>Connects through <paramref name="tap"/> on the connection page, answers OK on the way, waits for the first read.</summary>
        private MobileWorkspace Connect(Action<ConnectionViewModel> tap)
        {
            var loaded = new ManualResetEventSlim();
            MobileWorkspace.Current.LoadCompleted += (s, e) => MobileWorkspace.Current.LegacyManager.ModbusManager.FirstMonitoringCompleted += (m, a) => loaded.Set();
            tap((ConnectionViewModel)app.ShownViewModel);
            for (int i = 0; i < 100 && !loaded.Wait(100); i++)
                if (app.Host.Popups.LastOrDefault() is PopupPage { BindingContext: ShowMessageViewModel message } popup)
                    app.Press(popup, message.PositiveButtonText);
            Assert.True(loaded.IsSet, "the workspace was not loaded");
            Home();
            return MobileWorkspace.Current;
        }

        [Fact]
        public void InfoOpensWithoutADevice()
        {
            MasterPageViewModel menu = Menu();
            menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.Info));

            var info = Assert.IsType<InfoViewModel>(app.ShownViewModel);
            Assert.NotEmpty(info.ApplicaInfos);
        }

        [Fact]
        public void DisconnectFromTheMenuOverBluetoothClosesTheLink()
        {
            MobileWorkspace workspace = Connect(connection =>
            {
                connection.PageIndex = 1;
                _ = connection.ScanDevicesAsync();
                AppHost.WaitFor(() => connection.DevicesBle.Count == 1);
                connection.CmdSelectBLEDevice.Execute(connection.DevicesBle.Single());
            });
            Assert.Equal(ConnectionType.BLUETOOTH, workspace.ConnectionType);

            MasterPageViewModel menu = Menu();
            AppHost.WaitFor(() => menu.MasterPageItems.Any(item => item.Title == ApplicaStrings.Disconnect));
            menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.Disconnect));
            PopupPage confirm = WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.DisconnectRequest);
            app.Press(confirm, ((ShowMessageViewModel)confirm.BindingContext).PositiveButtonText);

            AppHost.WaitFor(() => app.ShownPage is ConnectionView && !workspace.DataLoaded);
            Assert.False(workspace.LegacyManager.Connected);
            Assert.False(workspace.LegacyManager.ModbusManager.IsMonitoring);
        }

        [Fact]
        public void ATextParameterEditedInTheListReachesTheDeviceWithoutQuotes()
        {
            Connect(connection => connection.CmdSelectWIFIDevice.Execute(new CommDiscovery.DeviceInfo { IPAddress = server.Host, TCPPort = server.Port }));
            VariableListViewModel list = Home();
            // The list opens the editor of a parameter once its value has been read.
            AppHost.WaitFor(() => list.FilteredParameters.ToArray().Any(p => p.Name == "Label" && p.ValueUnion != null));

            list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == "Label");
            PopupPage editor = WaitForPopup<TextParameterDialogViewModel>();
            var dialog = (TextParameterDialogViewModel)editor.BindingContext;
            dialog.Value = "Pump A";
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
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.4", Guid = ProjectId },
                Parameters = new[] { new ParameterInfo { Name = "Level", DataKind = DataKind.INT, Min = "0", Max = "1000" } },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = "NFC", Type = CommissioningLayoutType.VariablesGeometry, Crc = 0xCAFE, Size = 4,
                        Parameters = new[] { new ParameterLayoutInfo { Name = "Level", Offset = 2 } },
                    },
                },
            };
            MobileWorkspace workspace = MobileWorkspace.Current;
            workspace.Paths.SetProductPath(OemId, ProjectId, "1.4", null);
            Directory.CreateDirectory(workspace.Paths.MemoryLayoutFolder);
            info.Save(Path.Combine(workspace.Paths.MemoryLayoutFolder, "layout.stc"));
            ProductManifest.Create().Save(workspace.Paths.ManifestFilePath);
            new ProfileData("Service") { Info = info.Info, Parameters = new[] { new ParameterData("Level") } }
                .Save(Path.Combine(workspace.Paths.ProfilesFolder, "service.stprofile"));
            Directory.CreateDirectory(Path.GetDirectoryName(tag));
            File.WriteAllBytes(tag, Image(0x1122334455667788UL, new byte[] { 0, 0, 0x01, 0x2C }));

            Task read = workspace.NfcManager.ReadHeaderAndCacheDataRequest();
            for (int i = 0; i < 100 && !(app.ShownViewModel is VariableListViewModel); i++)
                if (app.Host.Popups.LastOrDefault() is PopupPage { BindingContext: ShowMessageViewModel message } popup)
                    app.Press(popup, message.PositiveButtonText);
                else
                    Thread.Sleep(100);
            Assert.True(read.Wait(5000));
            VariableListViewModel list = Home();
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
            list.NFCWrite.Execute(null);
            AppHost.WaitFor(() => app.ShownViewModel is ChangesListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            ((ChangesListViewModel)app.ShownViewModel).WriteNfc.Execute(null);

            AppHost.WaitFor(() => { try { return File.ReadAllBytes(tag).Skip(200).Take(4).SequenceEqual(new byte[] { 0, 0, 0x02, 0x00 }); } catch (IOException) { return false; } });
            AppHost.WaitFor(() => MobileWorkspace.Current.NfcManager.PendingRequest?.Operation == NFCOperation.WritePerformed);
        }

        [Fact]
        public void ATagOfAnotherDeviceReadThroughThePopupIsReported()
        {
            string tag = Path.Combine(app.DataDirectory, "nfc", "tag.bin");
            VariableListViewModel list = LoadFromTag(tag);

            // The popup shows before the user holds the tag of another device; the phone's NFC layer then hands the
            // pending request on, as the Android head does when a tag comes.
            File.Delete(tag);
            list.NFCRead.Execute(null);
            AppHost.WaitFor(() => app.ShownViewModel is NfcPopupViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            File.WriteAllBytes(tag, Image(0x99AABBCCDDEEFF00UL, new byte[] { 0, 0, 0x01, 0x90 }));
            _ = Task.Run(() => MobileWorkspace.Current.NfcManager.ManageRequest(null));

            WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.ProjectChanged);
        }

        /// <summary>A tag image: header version 2 of device <paramref name="serial"/> and the project, <paramref name="data"/>, its CRC16.</summary>
        private static byte[] Image(ulong serial, byte[] data)
        {
            var image = new byte[256];
            image[0] = 2;
            BitConverter.GetBytes(serial).CopyTo(image, 4);
            OemId.ToByteArray().CopyTo(image, 28);
            ProjectId.ToByteArray().CopyTo(image, 156);
            image[172] = (byte)'1'; image[173] = (byte)'.'; image[174] = (byte)'4';
            BitConverter.GetBytes(0xCAFEu).CopyTo(image, 188);
            data.CopyTo(image, 200);
            new Crc16().ComputeChecksumBytes(data, 0).CopyTo(image, 200 + data.Length);
            return image;
        }
    }
}
