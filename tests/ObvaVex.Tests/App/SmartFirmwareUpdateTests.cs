/*
 * Drives the app through a firmware update of a device served by a controller server on the binary
 * protocol. The constructor starts the server on a free port and opens the app at home. It then
 * loads a board definition whose OS signature the test's firmware binary carries. The test packs
 * that binary into a container file, points the file picker at it, connects, answers the app's
 * popups in order and checks the version the device ends with. WaitForPopup polls the app's open
 * popups, and Dispose waits for the loading service to empty before tearing down the app, the
 * server and the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Components.Services;
using ObvaVex.Communication;
using ObvaVex.Targeting;
using Rg.Plugins.Popup.Pages;
using Xunit;
using Xunit.Abstractions;
using Zalmerio.CCFile;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The firmware update of a device on the binary protocol (no plain Modbus), over the controller stand-in: the app
    /// finds no application on it and goes to the firmware update, which downloads the smart packet.
    /// </summary>
    [Collection("IoC")]
    public class SmartFirmwareUpdateTests : IDisposable
    {
        /// <summary>
        /// A fresh folder under the temp path for each test instance; Dispose deletes it with all
        /// its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back through server.Port when the
        /// test connects.
        /// </summary>
        private readonly Controller.ControllerServer server = new Controller.ControllerServer(new Controller.ControllerSettings { Port = 0, PlainModbus = false });
        private readonly AppHost app = new AppHost();
        private readonly ITestOutputHelper output;

        public SmartFirmwareUpdateTests(ITestOutputHelper output)
        {
            this.output = output;
            Directory.CreateDirectory(folder);
            server.Start();
            app.StartAtHome();
            // The definition of the stand-in's board (family 1, model 1) and its firmware and boot loader signatures.
            File.WriteAllText(Path.Combine(folder, "board.tdef"),
                "<Target><Identity><Name>Board</Name><Description>Stand-in board</Description><Family Id=\"1\">Family</Family><Model Id=\"1\">Model</Model>" +
                "<Signatures><Signature Type=\"OS\" Sign=\"STUBFW01\" /><Signature Type=\"Boot\" Sign=\"STUBBT01\" /></Signatures></Identity></Target>");
            // Must come after board.tdef is written, because this call reads the targets from the
            // folder's files.
            ObvaVex.IoC.Instance.Resolve<TargetsInfoManager>().LoadTargetsInfo(folder);
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            // Waits for the app's pending loads to end before disposing, so none of them runs
            // against a disposed app or server.
            AppHost.WaitFor(() => !ObvaVex.IoC.Instance.Resolve<ILoadingService>().Operations.Any());
            app.Dispose();
            server.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ADeviceOnTheBinaryProtocolTakesTheSmartPacketsFirmware()
        {
            var container = new CCFileManager();
            // The binary's signature STUBFW01 matches the board's OS signature above, and its
            // version v1.2.034 is what the confirm dialog and the device later show.
            container.AddBlock(new CCBlock(5, 0, Targeting.TargetsAndBinariesTests.BuildBinary("STUBFW01", "v1.2.034", 3000)));
            container.Save(out byte[] packet);
            string file = Path.Combine(folder, "firmware.pack");
            File.WriteAllBytes(file, packet);
            // The file the app's file picker hands back when the update asks for a firmware.
            app.Host.Settings.PickFile = file;

            AppHost.Ui(() => ((ConnectionViewModel)app.ShownViewModel).CmdSelectWIFIDevice.Execute(new CommDiscovery.DeviceInfo { IPAddress = server.Host, TCPPort = server.Port }));
            // No application on the device: the app asks for a firmware, shows what changes and downloads it.
            PopupPage select = WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.PleaseSelectFirmware);
            app.Press(select, ((ShowMessageViewModel)select.BindingContext).PositiveButtonText);
            PopupPage confirm = WaitForPopup<ConfirmChangesDialogViewModel>();
            var changes = (ConfirmChangesDialogViewModel)confirm.BindingContext;
            // The packet's v1.2.034 is listed without its leading v.
            Assert.Equal(new[] { ApplicaStrings.FirmwareA + ": 1.2.034" }, changes.Elements2);
            // Beside the device's firmware 1.2.03, this pack is an update and an older one is not; the older sorts first.
            var older = new CCFileManager();
            older.AddBlock(new CCBlock(5, 0, Targeting.TargetsAndBinariesTests.BuildBinary("STUBFW01", "v1.0.001", 3000)));
            older.Save(out byte[] olderPacket);
            var workspace = ObvaVex.Commissioning.Mobile.Services.MobileWorkspace.Current;
            Assert.True(workspace.CheckUpdatedPackVersion(new SmartPacket(packet)));
            Assert.False(workspace.CheckUpdatedPackVersion(new SmartPacket(olderPacket)));
            // A negative result means the first packet is the older one.
            Assert.True(workspace.CompareVersions(new SmartPacket(olderPacket), new SmartPacket(packet)) < 0);
            app.Press(confirm, changes.PositiveButtonText);

            // The download gets 30 seconds instead of the default 10.
            PopupPage success = WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.UpdateSuccessfull, 30);
            app.Press(success, ((ShowMessageViewModel)success.BindingContext).PositiveButtonText);
            // The device's version after the download: 1.2.034 with its dots dropped reads 12034.
            Assert.Equal(12034u, server.Device.FirmwareVersion);
            // The app leaves the device, its loads ended.
            AppHost.WaitFor(() => app.ShownPage is ConnectionView && !ObvaVex.IoC.Instance.Resolve<ILoadingService>().Operations.Any());
        }

        private PopupPage WaitForPopup<T>(Func<T, bool> which = null, int seconds = 10)
        {
            // A popup matches when its binding context is a T and, if a predicate is given, the
            // predicate accepts it.
            Func<PopupPage, bool> match = p => p.BindingContext is T model && (which == null || which(model));
            // Polls every 100 ms up to seconds * 10 times, so the default 10 seconds gives up to
            // 100 polls.
            for (int i = 0; i < seconds * 10 && !app.Popups.Any(match); i++)
                Thread.Sleep(100);
            // On timeout the host log and every popup's binding context go to the test output;
            // Last then throws, since no popup matches.
            if (!app.Popups.Any(match))
                output.WriteLine(File.ReadAllText(Path.Combine(app.DataDirectory, "host.log")) + string.Join("\n", app.Popups.Select(p => p.BindingContext?.ToString())));
            // Returns the newest matching popup when several are open.
            return app.Popups.Last(match);
        }
    }
}
