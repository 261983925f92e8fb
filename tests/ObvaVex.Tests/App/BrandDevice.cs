using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Targeting;
using ObvaVex.Tests.Mobile;
using ObvaVex.Utils;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The app the host starts (<see cref="App"/>) and, when given parameters, a device of the brand beside it: the
    /// controller stand-in with the brand's OEM id, serving a commissioning info (the parameters in holding registers)
    /// as file record 11. Also the brand's NFC project: its tag image and content package.
    /// Tests using it belong to the "IoC" collection.
    /// </summary>
    public sealed class BrandDevice : IDisposable
    {
        /// <summary>The brand's OEM: the app connects only to the devices of the OEM it is built for.</summary>
        public static readonly Guid OemId = new Guid("77444ade-cb14-404c-acc2-3ba012412ef2");

        /// <summary>The NFC project: its tag holds header version 2 (200 bytes), then a data area of 4 bytes and its CRC16.</summary>
        public static readonly Guid ProjectId = Guid.Parse("0b4c3a52-96f0-4f3c-9d62-3f1a3c7d2e11");

        public const int TagHeaderSize = 200, TagDataSize = 4;

        public const ulong TagSerial = 0x1122334455667788;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>The app the host starts.</summary>
        public AppHost App { get; } = new AppHost();

        /// <summary>The controller stand-in (null without parameters).</summary>
        public Controller.ControllerServer Server { get; }

        /// <param name="parameters">The device's parameters and their holding registers (none: no device).</param>
        /// <param name="deviceId">The device id the stand-in reports.</param>
        public BrandDevice(IEnumerable<(ParameterInfo Parameter, ParameterLayoutInfo Layout)> parameters = null, ulong deviceId = 0)
        {
            ResetWorkspace();
            Directory.CreateDirectory(folder);
            if (parameters == null)
                return;
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.2.3", Guid = Guid.NewGuid() },
                Parameters = parameters.Select(p => p.Parameter).ToArray(),
                Layouts = new[]
                {
                    new CommissioningLayoutInfo { Name = "Modbus", Type = CommissioningLayoutType.Custom, Parameters = parameters.Select(p => p.Layout).ToArray() },
                },
            };
            string stc = Path.Combine(folder, "info.stc");
            info.Save(stc);
            var settings = new Controller.ControllerSettings { Port = 0, OemId = OemId, DeviceId = deviceId };
            settings.Files[11] = Path.Combine(folder, "file11.bin");
            File.WriteAllBytes(settings.Files[11], DeviceWorkspace.CompressedBlock(File.ReadAllBytes(stc)));
            Server = new Controller.ControllerServer(settings);
            Server.Start();
        }

        /// <summary>A parameter of kind INT (or <paramref name="kind"/>) in holding register <paramref name="register"/>.</summary>
        public static (ParameterInfo, ParameterLayoutInfo) Parameter(string name, uint register, DataKind kind = DataKind.INT, string min = null, string max = null, ulong attributes = 0, string description = null, int dimension = 1) =>
            (new ParameterInfo { Name = name, Description = description, DataKind = kind, Min = min, Max = max, Attributes = attributes },
             new ParameterLayoutInfo { Name = name, Kind = 2, Offset = register, Dimension = dimension });

        /// <summary>
        /// The first run: the user accepts the disclaimer and goes through the setup to the connection page, where the
        /// Bluetooth LE stand-in finds the device as <paramref name="bleName"/> (a controller of the maker, of type PJ).
        /// </summary>
        public void FirstStart(string bleName)
        {
            App.Start(settings => settings.BleDevices = $"{bleName}={Server.Host}:{Server.Port}/D20401");
            GoThroughFirstRun();
        }

        /// <summary>On the started app's first run, the user accepts the disclaimer and goes through the setup to the connection page, once it has appeared.</summary>
        public void GoThroughFirstRun()
        {
            var disclaimer = (DisclaimerViewModel)App.ShownViewModel;
            AppHost.Ui(() =>
            {
                foreach (var element in disclaimer.Elements)
                    element.IsChecked = true;
            });
            AppHost.Ui(() => disclaimer.Accept.Execute(null));
            var setup = (SetupViewModel)App.ShownViewModel;
            for (int page = 0; page < setup.Elements.Count; page++)
                AppHost.Ui(() => setup.CmdButton.Execute(null));
            AppHost.WaitFor(() => App.ShownViewModel is ConnectionViewModel);
            // The page finishes appearing 900 ms after it shows.
            Thread.Sleep(1000);
        }

        /// <summary>Starts the app at its home screen, the connection page (<see cref="AppHost.StartAtHome"/>), once it has appeared.</summary>
        public void StartAtHome()
        {
            App.StartAtHome();
            Thread.Sleep(1000);
        }

        public static T Resolve<T>() => ObvaVex.IoC.Instance.Resolve<T>();

        /// <summary>The side menu's view model.</summary>
        public static MasterPageViewModel Menu() => (MasterPageViewModel)((FlyoutPage)Resolve<IMobileNavigator>()).Flyout.BindingContext;

        public void SetRegister(uint register, short value) => DeviceWorkspace.SetRegister(Server, register, value);

        public short Register(uint register) => DeviceWorkspace.GetRegister(Server, register);

        /// <summary>
        /// Connects as the user does on the connection page through <paramref name="tap"/>, answers OK to the messages
        /// shown on the way; returns once the workspace has loaded and read the device and its home page shows.
        /// </summary>
        public MobileWorkspace Connect(Action<ConnectionViewModel> tap)
        {
            var loaded = new ManualResetEventSlim();
            MobileWorkspace.Current.LoadCompleted += (s, e) => MobileWorkspace.Current.LegacyManager.ModbusManager.FirstMonitoringCompleted += (m, a) => loaded.Set();
            tap((ConnectionViewModel)App.ShownViewModel);
            List<string> messages = App.AnswerMessagesUntil(() => loaded.IsSet);
            Assert.True(loaded.IsSet, "the workspace was not loaded; messages: " + string.Join(" | ", messages) + "\n"
                + File.ReadAllText(Path.Combine(App.DataDirectory, "host.log")) + string.Join("\n", ObvaVex.Commissioning.Utils.DebugLogsUtils.DiagnosticList));
            DeviceWorkspace.WaitForValues();
            Home();
            return MobileWorkspace.Current;
        }

        /// <summary>Connects as the user does on the Wi-Fi tab: taps the device found; see <see cref="Connect"/>.</summary>
        public MobileWorkspace ConnectOverWifi() => Connect(connection =>
            AppHost.Ui(() => connection.CmdSelectWIFIDevice.Execute(new CommDiscovery.DeviceInfo { IPAddress = Server.Host, TCPPort = Server.Port })));

        /// <summary>The user opens the Bluetooth tab of the connection page, whose scan finds one device, and taps it.</summary>
        public static void TapBleDevice(ConnectionViewModel connection)
        {
            AppHost.Ui(() => connection.PageIndex = 1);
            CustomBleScanResult found = null;
            AppHost.WaitFor(() => (found = connection.DevicesBle.ToArray().SingleOrDefault()) != null);
            AppHost.Ui(() => connection.CmdSelectBLEDevice.Execute(found));
        }

        /// <summary>The home page the connection leads to: the device's parameter list, once it has appeared.</summary>
        public VariableListViewModel Home()
        {
            AppHost.WaitFor(() => App.ShownViewModel is VariableListViewModel && App.ShownPage is BaseNavigableContentPage { IsDisappeared: false }, App.Seen);
            return (VariableListViewModel)App.ShownViewModel;
        }

        /// <summary>The newest popup showing a <typeparamref name="T"/> (that <paramref name="which"/> accepts), once it shows.</summary>
        public PopupPage WaitForPopup<T>(Func<T, bool> which = null)
        {
            Func<PopupPage, bool> match = p => p.BindingContext is T model && (which == null || which(model));
            SpinWait.SpinUntil(() => App.Popups.ToArray().Any(match), TimeSpan.FromSeconds(10));
            PopupPage popup = App.Popups.ToArray().LastOrDefault(match);
            Assert.True(popup != null, $"no {typeof(T).Name} shows; the popups: "
                + string.Join(", ", App.Popups.ToArray().Select(p => p.BindingContext is ShowMessageViewModel m ? m.Message : p.BindingContext?.GetType().Name))
                + "; the page: " + App.ShownViewModel?.GetType().Name);
            return popup;
        }

        /// <summary>
        /// The NFC project's content package, as the cloud download leaves it, for the OEM <paramref name="oemId"/>:
        /// Level, an INT at offset 2 of the tag's data area.
        /// </summary>
        public static void SaveNfcPackage(MobileWorkspace workspace, Guid oemId)
        {
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.4", Guid = ProjectId },
                Parameters = new[] { new ParameterInfo { Name = "Level", DataKind = DataKind.INT, Min = "0", Max = "1000" } },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = "NFC", Type = CommissioningLayoutType.VariablesGeometry, Crc = 0xCAFE, Size = TagDataSize,
                        Parameters = new[] { new ParameterLayoutInfo { Name = "Level", Offset = 2 } },
                    },
                },
            };
            workspace.Paths.SetProductPath(oemId, ProjectId, "1.4", null);
            Directory.CreateDirectory(workspace.Paths.MemoryLayoutFolder);
            info.Save(Path.Combine(workspace.Paths.MemoryLayoutFolder, "layout.stc"));
            ProductManifest.Create().Save(workspace.Paths.ManifestFilePath);
            new ProfileData("Service") { Info = info.Info, Parameters = new[] { new ParameterData("Level") } }
                .Save(Path.Combine(workspace.Paths.ProfilesFolder, "service.stprofile"));
        }

        /// <summary>
        /// A tag image: header version 2 of the NFC project at the offsets NFCHeader documents (device
        /// <paramref name="serial"/>, OEM <paramref name="oemId"/>), <paramref name="data"/>, its CRC16 (little-endian), spare bytes.
        /// </summary>
        public static byte[] TagImage(byte[] data, Guid oemId = default, ulong serial = TagSerial, byte disabled = 0)
        {
            var image = new byte[256];
            image[0] = 2;
            BitConverter.GetBytes(serial).CopyTo(image, 4);
            oemId.ToByteArray().CopyTo(image, 28);
            ProjectId.ToByteArray().CopyTo(image, 156);
            image[172] = (byte)'1'; image[173] = (byte)'.'; image[174] = (byte)'4';
            BitConverter.GetBytes(0xCAFEu).CopyTo(image, 188);
            image[196] = disabled;
            data.CopyTo(image, TagHeaderSize);
            new Crc16().ComputeChecksumBytes(data, 0).CopyTo(image, TagHeaderSize + data.Length);
            return image;
        }

        /// <summary>Resets the process's workspace: the next use builds a new one.</summary>
        public static void ResetWorkspace() => DeviceWorkspace.ResetWorkspace();

        public void Dispose()
        {
            if (MobileWorkspace.IsInitialized)
            {
                MobileWorkspace.Current.Close(false).Wait(5000);
                // The link closes while the app runs: the stand-in's end of it, later, would reach a closed app.
                MobileWorkspace.Current.LegacyManager.ModbusManager?.StopMonitoring();
                MobileWorkspace.Current.LegacyManager.Channel?.Disconnect();
            }
            App.Dispose();
            ResetWorkspace();
            Server?.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
