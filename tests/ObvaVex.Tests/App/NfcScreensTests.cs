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

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The NFC screens of the app the host starts, over its tag file: the tag read on the connection page loads the
    /// device, the NFC popup reads the tag again and writes an edited value to it.
    /// </summary>
    [Collection("IoC")]
    public class NfcScreensTests : IDisposable
    {
        /// <summary>Header version 2 (200 bytes), then the data area of 4 bytes and its CRC16.</summary>
        private const int HeaderSize = 200, DataSize = 4;
        private static readonly Guid ProjectId = Guid.Parse("0b4c3a52-96f0-4f3c-9d62-3f1a3c7d2e11");
        /// <summary>The brand's OEM: the app loads only its devices.</summary>
        private static readonly Guid OemId = Guid.Parse("77444ade-cb14-404c-acc2-3ba012412ef2");

        private readonly AppHost app = new AppHost();
        private readonly string tag;

        public NfcScreensTests()
        {
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            app.StartAtHome();
            // The connection page finishes appearing 900 ms after it shows.
            Thread.Sleep(1000);
            tag = Path.Combine(app.DataDirectory, "nfc", "tag.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(tag));
        }

        public void Dispose()
        {
            if (MobileWorkspace.IsInitialized)
                MobileWorkspace.Current.Close(false).Wait(5000);
            app.Dispose();
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void ReadsTheTagThroughThePopupAndWritesAnEditedValueToIt()
        {
            // The project's content package, as the cloud download leaves it, and the tag: Level 300 at offset 2.
            var info = new CommissioningInfo
            {
                Info = new ApplicationInfo { Name = "Chiller", Version = "1.4", Guid = ProjectId },
                Parameters = new[] { new ObvaVex.Targeting.ParameterInfo { Name = "Level", DataKind = DataKind.INT, Min = "0", Max = "1000" } },
                Layouts = new[]
                {
                    new CommissioningLayoutInfo
                    {
                        Name = "NFC", Type = CommissioningLayoutType.VariablesGeometry, Crc = 0xCAFE, Size = DataSize,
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
            File.WriteAllBytes(tag, Image(new byte[] { 0, 0, 0x01, 0x2C }));

            // The tag held to the phone on the connection page: its whole memory is read, the device loads; the
            // messages on the way (no cloud here) are answered OK.
            Task read = workspace.NfcManager.ReadHeaderAndCacheDataRequest();
            for (int i = 0; i < 100 && !(app.ShownViewModel is VariableListViewModel); i++)
                if (app.Host.Popups.LastOrDefault() is PopupPage { BindingContext: ShowMessageViewModel message } popup)
                    app.Press(popup, message.PositiveButtonText);
                else
                    Thread.Sleep(100);
            Assert.True(read.Wait(5000));
            var list = Home();
            Func<string> level = () => MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.TextValue;
            AppHost.WaitFor(() => level() == "300");

            // The device changed the value: the popup reads the tag again.
            File.WriteAllBytes(tag, Image(new byte[] { 0, 0, 0x01, 0x90 }));
            list.NFCRead.Execute(null);
            AppHost.WaitFor(() => level() == "400");
            AppHost.WaitFor(() => Operation() == NFCOperation.ReadParametersDataPerformed);

            // An edited value is written through the popup the write button opens.
            Assert.True(MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == "Level").Watch.Write(new ValueUnion(512L)));
            Assert.IsType<NfcPopupViewModel>(MasterPageViewModel.GetWriteParametersViewModel());
            var written = new byte[] { 0, 0, 0x02, 0x00 };
            AppHost.WaitFor(() => { try { return File.ReadAllBytes(tag).Skip(HeaderSize).Take(DataSize).SequenceEqual(written); } catch (IOException) { return false; } });
            AppHost.WaitFor(() => Operation() == NFCOperation.WritePerformed);
        }

        private static NFCOperation? Operation() => MobileWorkspace.Current.NfcManager.PendingRequest?.Operation;

        private VariableListViewModel Home()
        {
            AppHost.WaitFor(() => app.ShownViewModel is VariableListViewModel && app.ShownPage is BaseNavigableContentPage { IsDisappeared: false });
            return (VariableListViewModel)app.ShownViewModel;
        }

        /// <summary>A tag image: header version 2 of the project, <paramref name="data"/>, its CRC16, spare bytes.</summary>
        private static byte[] Image(byte[] data)
        {
            var image = new byte[256];
            image[0] = 2;
            BitConverter.GetBytes(0x1122334455667788UL).CopyTo(image, 4);
            OemId.ToByteArray().CopyTo(image, 28);
            ProjectId.ToByteArray().CopyTo(image, 156);
            image[172] = (byte)'1'; image[173] = (byte)'.'; image[174] = (byte)'4';
            BitConverter.GetBytes(0xCAFEu).CopyTo(image, 188);
            data.CopyTo(image, HeaderSize);
            new Crc16().ComputeChecksumBytes(data, 0).CopyTo(image, HeaderSize + data.Length);
            return image;
        }
    }
}
