using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using Rg.Plugins.Popup.Pages;
using Xunit;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// A device of the brand on the binary protocol alone (the controller stand-in without plain Modbus): the app opens it
    /// from what the device holds, its commissioning info and profiles uploaded as the application blocks 0x3BB.1 and 0x3BB.2.
    /// </summary>
    [Collection("IoC")]
    public class BinaryProtocolDeviceTests : IDisposable
    {
        /// <summary>Where the device keeps Setpoint: a byte offset in its global segment.</summary>
        private const int SetpointOffset = 20;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly BrandDevice brand = new BrandDevice();
        private readonly Controller.ControllerServer server;
        private readonly CommissioningInfo info = new CommissioningInfo
        {
            Info = new ApplicationInfo { Name = "Boiler", Version = "2.1", Guid = Guid.NewGuid() },
            Parameters = new[] { new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "0", Max = "5000" } },
            Layouts = new[]
            {
                new CommissioningLayoutInfo
                {
                    Name = "Parameters", Type = CommissioningLayoutType.Parameters,
                    Parameters = new[] { new ParameterLayoutInfo { Name = "Setpoint", Segment = SegmentKind.Global, Offset = SetpointOffset } },
                },
            },
        };

        public BinaryProtocolDeviceTests()
        {
            Directory.CreateDirectory(folder);
            var settings = new Controller.ControllerSettings { Port = 0, PlainModbus = false, OemId = BrandDevice.OemId };
            settings.Blocks[(0x3BB, 1)] = Path.Combine(folder, "info.stc");
            info.Save(settings.Blocks[(0x3BB, 1)]);
            string profile = Path.Combine(folder, "service.stprofile");
            new ProfileData("Service") { Info = info.Info, Parameters = new[] { new ParameterData("Setpoint") } }.Save(profile);
            settings.Blocks[(0x3BB, 2)] = Path.Combine(folder, "profiles.tar");
            using (var tar = new TarWriter(File.Create(settings.Blocks[(0x3BB, 2)]), TarEntryFormat.Ustar, false))
                tar.WriteEntry(profile, "service.stprofile");
            server = new Controller.ControllerServer(settings);
            BitConverter.GetBytes((short)1234).CopyTo(server.Device.Memory, SetpointOffset);
            server.Start();

            brand.App.Start(s => s.BleDevices = $"Boiler={server.Host}:{server.Port}/D20401");
            brand.GoThroughFirstRun();
            // The project's content package, as the cloud download leaves it: its manifest alone.
            MobileWorkspace.Current.Paths.SetProductPath(BrandDevice.OemId, info.Info.Guid, info.Info.Version, null);
            ProductManifest.Create().Save(MobileWorkspace.Current.Paths.ManifestFilePath);
        }

        public void Dispose()
        {
            // Leaving the device keeps the link of the binary protocol open: it closes here, while the app runs.
            (MobileWorkspace.Current.TargetsManager?.ActiveTarget as RuntimeTarget)?.Disconnect();
            AppHost.WaitFor(() => !ObvaVex.IoC.Instance.Resolve<ILoadingService>().Operations.Any());
            brand.Dispose();
            server.Dispose();
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheDeviceOpensFromTheBlocksItHolds(bool overBluetooth)
        {
            var connection = (ConnectionViewModel)brand.App.ShownViewModel;
            if (overBluetooth)
            {
                BrandDevice.TapBleDevice(connection);
            }
            else
                AppHost.Ui(() => connection.CmdSelectWIFIDevice.Execute(new CommDiscovery.DeviceInfo { IPAddress = server.Host, TCPPort = server.Port }));

            // The user answers OK to the messages on the way (no cloud here), until the device's parameters show.
            bool Opened() => brand.App.ShownViewModel is VariableListViewModel && brand.App.ShownPage is BaseNavigableContentPage { IsDisappeared: false };
            List<string> messages = brand.App.AnswerMessagesUntil(Opened);
            Assert.True(Opened(), $"the device did not open; the page: {brand.App.ShownViewModel?.GetType().Name}; messages: {string.Join(" | ", messages)}\n"
                + string.Join("\n", ObvaVex.Commissioning.Utils.DebugLogsUtils.DiagnosticList));

            MobileWorkspace workspace = MobileWorkspace.Current;
            Assert.Equal(("Boiler", "2.1"), (workspace.CurrentCommissioningInfo.Info.Name, workspace.CurrentCommissioningInfo.Info.Version));
            Assert.Equal("Service", workspace.ActiveProfile.Name);
            AppHost.WaitFor(() => workspace.ActiveProfile.Parameters.Single(p => p.Name == "Setpoint").Value == "1234");
        }
    }
}
