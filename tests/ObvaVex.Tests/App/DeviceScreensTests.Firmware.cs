using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;

namespace ObvaVex.Tests.App
{
    /// <summary>The firmware update of the legacy device (Settings, update firmware) through its boot loader.</summary>
    public partial class DeviceScreensTests
    {
        [Fact]
        public void ALegacyDeviceTakesThePackagesFirmwareThroughItsBootLoader()
        {
            device.ConnectOverWifi();
            // The package: a firmware image for the device's hardware (0x0102, machine type 1), release 205.
            var image = new byte[] { 0x01, 0x02, 0x00, 0x01, 0x00, 205 }.Concat(Enumerable.Range(0, 30001).Select(i => (byte)(i * 7))).ToArray();
            // The image written here is 6 header bytes plus 30001 pattern bytes, so 30007 bytes in
            // all, large enough to be sent in several steps.
            string package = Path.Combine(app.DataDirectory, "firmware.pack");
            File.WriteAllBytes(package, Package(image));
            // The host's PickFile setting is filled before the update starts, so the file the
            // update takes is the package just written.
            app.Host.Settings.PickFile = package;

            // FullDownload runs on a worker task because it waits on popups that this thread must
            // find and answer.
            var upload = Task.Run(Resolve<UploadFirmwareViewModel>().FullDownload);
            PopupPage select = device.WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.PleaseSelectFirmware);
            app.Press(select, ((ShowMessageViewModel)select.BindingContext).PositiveButtonText);
            // The update shows how much of the image the device took.
            LoadingOperation operation = null;
            // The operation is captured by the wait so a handler can be attached to it. Progress
            // raised before that is not seen, so the later checks look for one middle value and
            // the last value, not the whole sequence.
            AppHost.WaitFor(() => (operation = Resolve<ILoadingService>().Operations.FirstOrDefault(o => o.Title == ApplicaStrings.Updating)) != null);
            var progress = new List<(double, double)>();
            // PropertyChanged may be raised on another thread, so the list is guarded by a lock,
            // and the same lock is taken when it is read below.
            operation.PropertyChanged += (s, e) => { lock (progress) progress.Add((operation.Progress, operation.Total)); };

            PopupPage success = device.WaitForPopup<ShowMessageViewModel>(m => m.Message == ApplicaStrings.UpdateSuccessfull);
            app.Press(success, ((ShowMessageViewModel)success.BindingContext).PositiveButtonText);
            AppHost.WaitFor(() => upload.IsCompleted);
            lock (progress)
            {
                // At least one report must sit strictly between 0 and 30007 with a total of 30007,
                // which shows that the progress advanced in steps.
                Assert.Contains(progress, p => p.Item1 > 0 && p.Item1 < image.Length && p.Item2 == image.Length);
                // The last report must be complete, with progress and total both equal to the
                // image length.
                Assert.Equal((image.Length, image.Length), progress.Last());
            }

            // The app left the device; connected again, the device reports the new firmware.
            AppHost.WaitFor(() => app.ShownViewModel is ConnectionViewModel && !Resolve<ILoadingService>().Operations.Any());
            Thread.Sleep(1000);
            // The slave id read on the new connection must give release 205, the sixth byte of the
            // image header.
            Assert.Equal(205, device.ConnectOverWifi().CurrentSlaveIdResponse.Data.FWRelease);
        }

        [Fact]
        public void AFileThatIsNotAZipFailsWithTheInvalidZipMessage()
        {
            device.ConnectOverWifi();

            // The bytes of a plain text are not a zip archive. Result blocks until OnUpdate
            // returns its error string.
            string error = Resolve<UploadFirmwareViewModel>().OnUpdate(Encoding.ASCII.GetBytes("release notes")).Result;

            // The error is the failure caption, a colon, and the reason.
            Assert.Equal($"{ApplicaStrings.UpdateFailed}: {ApplicaStrings.InvalidZipFile}", error);
            Assert.DoesNotContain(app.Popups, p => p.BindingContext is ShowMessageViewModel m && m.Message == ApplicaStrings.UpdateSuccessfull);
            Assert.False(device.Server.Device.Modbus.InBootLoader);
            // The app leaves the device after the update.
            AppHost.WaitFor(() => app.ShownPage is ConnectionView && !Resolve<ILoadingService>().Operations.Any());
        }

        [Fact]
        public void AFirmwareForAnotherMachineIsRefusedBeforeTheBootLoaderStarts()
        {
            device.ConnectOverWifi();
            // The release is read before the attempt so it can be compared afterwards.
            ushort release = device.Server.Device.Modbus.FirmwareRelease;

            // The image of machine type 2; the device is of type 1.
            string error = Resolve<UploadFirmwareViewModel>().OnUpdate(Package(new byte[] { 0x01, 0x02, 0x00, 0x02, 0x00, 205, 1, 2, 3, 4 })).Result;

            // The header bytes 0x00 0x02 give machine type 2 against the device's type 1. The
            // reason text comes from the targeting library's strings.
            Assert.Equal($"{ApplicaStrings.UpdateFailed}: {ObvaVex.Targeting.Resources.TargetingStrings.SysUpdateOSBinNotCompatible}", error);
            Assert.False(device.Server.Device.Modbus.InBootLoader);
            // The release is unchanged, since nothing was written to the device.
            Assert.Equal(release, device.Server.Device.Modbus.FirmwareRelease);
            AppHost.WaitFor(() => app.ShownPage is ConnectionView && !Resolve<ILoadingService>().Operations.Any());
        }

        /// <summary>A firmware package: a zip holding <paramref name="image"/>.</summary>
        private static byte[] Package(byte[] image)
        {
            var bytes = new MemoryStream();
            // leaveOpen is true so that the MemoryStream can still be read after the archive is
            // disposed. Disposing the archive finishes writing it, which is why ToArray comes
            // after the using block.
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
                using (Stream entry = zip.CreateEntry("chiller.bin").Open())
                    entry.Write(image);
            return bytes.ToArray();
        }
    }
}
