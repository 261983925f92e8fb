using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Reflection;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The NFC screens of the app the host starts, over its tag file: the tag read on the connection page loads the
    /// device, the NFC popup reads the tag again and writes an edited value to it.
    /// </summary>
    [Collection("IoC")]
    public class NfcScreensTests : IDisposable
    {
        private readonly BrandDevice device = new BrandDevice();
        private readonly AppHost app;
        private readonly string tag;

        public NfcScreensTests()
        {
            app = device.App;
            device.StartAtHome();
            tag = Path.Combine(app.DataDirectory, "nfc", "tag.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(tag));
        }

        public void Dispose() => device.Dispose();

        [Fact]
        public void ReadsTheTagThroughThePopupAndWritesAnEditedValueToIt()
        {
            // The project's content package, as the cloud download leaves it, and the tag: Level 300 at offset 2.
            MobileWorkspace workspace = MobileWorkspace.Current;
            SaveNfcPackage(workspace, OemId);
            File.WriteAllBytes(tag, TagImage(new byte[] { 0, 0, 0x01, 0x2C }, OemId));

            // The tag held to the phone on the connection page: its whole memory is read, the device loads; the
            // messages on the way (no cloud here) are answered OK.
            Task read = workspace.NfcManager.ReadHeaderAndCacheDataRequest();
            app.AnswerMessagesUntil(() => app.ShownViewModel is VariableListViewModel);
            Assert.True(read.Wait(5000));
            var list = device.Home();
            Func<string> level = () => MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.TextValue;
            AppHost.WaitFor(() => level() == "300");

            // The device changed the value: the popup reads the tag again.
            File.WriteAllBytes(tag, TagImage(new byte[] { 0, 0, 0x01, 0x90 }, OemId));
            AppHost.Ui(() => list.NFCRead.Execute(null));
            AppHost.WaitFor(() => level() == "400");
            AppHost.WaitFor(() => Operation() == NFCOperation.ReadParametersDataPerformed);

            // An edited value is written through the popup the write button opens.
            Assert.True(MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.Write(new ValueUnion(512L)));
            Assert.IsType<NfcPopupViewModel>(MasterPageViewModel.GetWriteParametersViewModel());
            var written = new byte[] { 0, 0, 0x02, 0x00 };
            AppHost.WaitFor(() => { try { return File.ReadAllBytes(tag).Skip(TagHeaderSize).Take(TagDataSize).SequenceEqual(written); } catch (IOException) { return false; } });
            AppHost.WaitFor(() => Operation() == NFCOperation.WritePerformed);
        }

        private static NFCOperation? Operation() => MobileWorkspace.Current.NfcManager.PendingRequest?.Operation;
    }
}
