/*
 * Tests the NFC manager against a tag kept as a file and read and written through NFCFileSource.
 * The constructor resets the container and the workspace, records every dialog message and binds
 * two NFCWatch objects to the data area: a Setpoint at offset 0 and an Enable flag in bit 3 of
 * byte 2. Each test writes a tag image with TagImage and then follows the order the app uses: read
 * the header and cache the whole tag, set the data model size and serial, read the data from the
 * cache, and only then write or read again. A changed data area or another serial stops a write
 * and leaves the file as it was, while a wrong CRC or a disabled tag keeps a read from changing
 * the values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.NFC;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Mobile
{
    [Collection("IoC")]
    public class NFCManagerTests : IDisposable
    {
        /// <summary>
        /// The serial TagImage writes by default; tests pass Serial + 1 to build the tag of another
        /// device.
        /// </summary>
        private const ulong Serial = TagSerial;
        /// <summary>Header version 2: general 4, device 24, OEM 128, project 40, application 4 bytes; then the data area and its CRC16.</summary>
        private const int HeaderSize = TagHeaderSize, DataSize = TagDataSize;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string tag;
        /// <summary>
        /// Refers to the static list of DialogRecorder, which the constructor clears so each test
        /// sees only its own messages.
        /// </summary>
        private readonly List<string> messages = DialogRecorder.Messages;
        private readonly BaseNFCManager manager;
        private readonly NFCWatch setpoint, enable;

        public NFCManagerTests()
        {
            Directory.CreateDirectory(folder);
            tag = Path.Combine(folder, "tag.bin");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Container.Reset();
            // Reset both here and in Dispose so each test starts with a fresh workspace and leaves
            // one behind.
            DeviceWorkspace.ResetWorkspace();
            Container.Register<IPlatformService, DefaultPlatformService>();
            DialogRecorder.Messages.Clear();
            Container.Register<IDialogService, DialogRecorder>();
            Container.Register<IDispatcherService, DeviceWorkspace.InlineDispatcher>();
            Container.Register<ILoadingService, MobileLoadingService>(true);
            Container.Register<BaseNFCManager, DefaultNFCManager>();

            manager = MobileWorkspace.Current.NfcManager;
            // The source is set before the watches are built, so every request reads and writes
            // the file at tag.
            manager.SetNfcSource(new NFCFileSource(tag));
            // As MobileWorkspace.EnsureWorkspace joins the parameters of the layout to the manager.
            setpoint = new NFCWatch(manager, new ObvaVex.Targeting.ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "-500", Max = "5000" },
                new ParameterLayoutInfo { Name = "Setpoint", Offset = 0 }) { IsMonitored = true };
            enable = new NFCWatch(manager, new ObvaVex.Targeting.ParameterInfo { Name = "Enable", DataKind = DataKind.BOOL },
                new ParameterLayoutInfo { Name = "Enable", Offset = 2, Bit = 3 }) { IsMonitored = true };
        }

        public void Dispose()
        {
            manager.Dispose();
            DeviceWorkspace.ResetWorkspace();
            Container.Reset();
            // Resets the default thread cultures, which the language set-up in the workspace test
            // can change, so they do not carry into later tests.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task ReadsTheTagAndWritesAValueBackWithItsCrc()
        {
            // Setpoint 500 big-endian (the layout's default order), Enable in bit 3 of byte 2.
            File.WriteAllBytes(tag, TagImage(new byte[] { 0x01, 0xF4, 0x08, 0 }));
            NFCHeader header = null;
            manager.NfcReadHeaderCompleted += (s, e) => header = e.NfcHeader;

            // As ConnectionViewModel does: the whole tag is read and cached, the workspace loaded, then the data read from the cache.
            await manager.ReadHeaderAndCacheDataRequest();
            // The header fields come back as TagImage wrote them: this serial, the BrandDevice
            // project id, version 1.4 and the geometry value.
            Assert.Equal(Serial, header.DeviceInfoNfcHeader.SerialNumber);
            Assert.Equal(ProjectId, header.StoneNfcHeader.ProjectGuid);
            Assert.Equal("1.4", header.StoneNfcHeader.ProjectVersion);
            Assert.Equal(0xCAFEu, header.StoneNfcHeader.VariablesGeometry);
            // Size and serial are set from the header just read, as the app does before it reads
            // the data.
            manager.SetNfcDataModel(DataSize, header.DeviceInfoNfcHeader.SerialNumber);
            await manager.ReadCachedDataRequest();
            Assert.Equal(500, setpoint.Value?.LINT);
            Assert.True(enable.Value?.BOOL);

            // Write checks the range and keeps the value in the watch; the tag is only written by
            // WriteRequest.
            Assert.True(setpoint.Write(new ValueUnion(1234L)));
            await manager.WriteRequest();

            byte[] image = File.ReadAllBytes(tag);
            // 1234 is 0x04D2, stored high byte first; byte 2 keeps 0x08, so Enable stays set.
            Assert.Equal(new byte[] { 0x04, 0xD2, 0x08, 0 }, image.Skip(HeaderSize).Take(DataSize));
            // The two bytes after the data area must be the CRC16 of the new data, computed here
            // with the same Crc16 class.
            Assert.Equal(new Crc16().ComputeChecksumBytes(new byte[] { 0x04, 0xD2, 0x08, 0 }, 0), image.Skip(HeaderSize + DataSize).Take(2));
            Assert.Equal(1, image[197]); // written from RF
            // The success message goes through the dialog service, which is where the recorder
            // collects it.
            Assert.Contains(ApplicaStrings.WriteCompleted, messages);

            // A new read of the tag takes the value back.
            File.WriteAllBytes(tag, TagImage(new byte[] { 0x00, 0x07, 0x00, 0 }));
            // ReadRequest reads the tag again rather than the cache: the new image gives 7 and
            // clears bit 3 of byte 2.
            await manager.ReadRequest();
            Assert.Equal(7, setpoint.Value?.LINT);
            Assert.False(enable.Value?.BOOL);
        }

        [Fact]
        public async Task RefusesATagWhoseCrcDoesNotMatch()
        {
            File.WriteAllBytes(tag, TagImage(new byte[] { 0x01, 0xF4, 0x08, 0 }));
            await manager.ReadHeaderAndCacheDataRequest();
            manager.SetNfcDataModel(DataSize, Serial);
            await manager.ReadCachedDataRequest();

            // The device changed the data since the read: the write is refused until the tag is read again.
            byte[] changed = TagImage(new byte[] { 0x00, 0x64, 0x00, 0 });
            // Same serial and a valid CRC, but data that differ from the cached read.
            File.WriteAllBytes(tag, changed);
            bool readNeeded = false;
            manager.NfcReadNeededBeforeWrite += (s, e) => readNeeded = true;
            Assert.True(setpoint.Write(new ValueUnion(1234L)));
            await manager.WriteRequest();
            Assert.True(readNeeded);
            // The file is byte for byte the changed image, so nothing was written.
            Assert.Equal(changed, File.ReadAllBytes(tag));

            // A data area whose CRC is wrong gives no values.
            changed[HeaderSize + DataSize] ^= 0xFF;
            File.WriteAllBytes(tag, changed);
            // Starts non-null, so the null check below proves the event fired with no data and not
            // that it never fired.
            byte[] read = { 1 };
            manager.NfcReadDataCompleted += (s, e) => read = e;
            await manager.ReadRequest();
            Assert.Null(read);
            Assert.Contains(ApplicaStrings.WrongDataCRC, messages);
            // The watch keeps the 1234 given earlier: neither the refused write nor the bad read
            // changed it.
            Assert.Equal(1234, setpoint.Value?.LINT);
        }

        [Fact]
        public async Task RefusesTheTagOfAnotherDeviceOrADisabledOne()
        {
            File.WriteAllBytes(tag, TagImage(new byte[] { 0x01, 0xF4, 0x08, 0 }));
            await manager.ReadHeaderAndCacheDataRequest();
            manager.SetNfcDataModel(DataSize, Serial);
            await manager.ReadCachedDataRequest();
            bool changed = false, blocked = false;
            // Set only when the event carries the header of the new tag, whose serial is that of
            // the other device.
            manager.ProjectChanged += (s, e) => changed = e.NfcHeader.DeviceInfoNfcHeader.SerialNumber == Serial + 1;
            manager.BlockDetected += (s, e) => blocked = true;

            // Same data and project with a different serial: the write raises ProjectChanged and
            // leaves the file as it is.
            byte[] other = TagImage(new byte[] { 0x01, 0xF4, 0x08, 0 }, serial: Serial + 1);
            File.WriteAllBytes(tag, other);
            Assert.True(setpoint.Write(new ValueUnion(1234L)));
            await manager.WriteRequest();
            Assert.True(changed);
            Assert.Equal(other, File.ReadAllBytes(tag));

            // Reading a disabled tag raises BlockDetected, and its values (7, Enable off) are not
            // taken.
            File.WriteAllBytes(tag, TagImage(new byte[] { 0x00, 0x07, 0x00, 0 }, disabled: 1));
            await manager.ReadRequest();
            Assert.True(blocked);
            Assert.Equal(1234, setpoint.Value?.LINT);
        }

        [Fact]
        public async Task LoadsTheWorkspaceOfTheTagAndReadsItsParameters()
        {
            // The fixture's watches are disposed so that the only watches on the manager are those
            // the workspace creates.
            setpoint.Dispose(); enable.Dispose(); // the workspace joins its own parameters
            // Reports no network connection, so the test depends only on the package saved
            // locally.
            Container.Register<IPlatformService, OfflinePlatformService>();
            Container.Register<IRegistryService, MobileSettingsService>(true);
            Container.Register<LanguageService, DeviceWorkspace.English>();
            Container.Resolve<LanguageService>().SetLanguage();
            // As the application head sets them at start.
            ApplicationConstants.ContentManagerApp = "app";
            ApplicationConstants.ContentManagerDefaultUrl = "";
            ApplicationConstants.ContentManagerDefaultAutoFill = "";
            // The content package of the project, as the cloud download leaves it.
            MobileWorkspace workspace = MobileWorkspace.Current;
            SaveNfcPackage(workspace, Guid.Empty);
            // Data bytes 2 and 3 hold 0x012C, which is 300, the Level value asserted at the end.
            File.WriteAllBytes(tag, TagImage(new byte[] { 0, 0, 0x01, 0x2C }));

            NFCHeader header = null;
            manager.NfcReadHeaderCompleted += (s, e) => header = e.NfcHeader;
            await manager.ReadHeaderAndCacheDataRequest();
            // The recorded messages are joined into the failure text so a refused load shows why.
            Assert.True(await workspace.LoadWorkspaceNFC(header), string.Join(" | ", messages));
            // The cached read runs after the workspace is loaded, so the data reach the
            // workspace's own watches.
            await manager.ReadCachedDataRequest();

            Assert.Equal("300", workspace.Workspace.Parameters.Single(p => p.Name == "Level").Watch.TextValue);
        }

        private class OfflinePlatformService : DefaultPlatformService
        {
            /// <summary>
            /// Answers at once with false, whatever the timeout.
            /// </summary>
            public override Task<bool> IsConnectedAsync(int timeout = 5000) => Task.FromResult(false);
        }

        /// <summary>A dialog service that keeps the messages shown and answers every dialog with its default.</summary>
        private class DialogRecorder : IDialogService
        {
            public static readonly List<string> Messages = new List<string>();
            /// <summary>
            /// The list is locked so messages added from several threads are not lost; every
            /// message dialog answers None.
            /// </summary>
            private static DialogResult Keep(DialogMessageSettings settings) { lock (Messages) Messages.Add(settings.Message); return DialogResult.None; }
            public DialogResult ShowMessage(DialogMessageSettings settings) => Keep(settings);
            public Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMillis) { Keep(settings); return Task.CompletedTask; }
            public IDialog NonModalShowMessage(DialogMessageSettings settings) { Keep(settings); return null; }
            /// <summary>
            /// The other dialogs return null, false or None, so any prompt is declined without
            /// blocking the test.
            /// </summary>
            public DialogResult ShowTroubleshootingMessage(DialogTroubleshootingSettings settings) => DialogResult.None;
            public string RequestInput(DialogInputSettings settings) => null;
            public T[] SelectInput<T>(DialogInputSettings<T> settings) => null;
            public string[] BrowseFile(DialogFileSettings settings) => null;
            public string SaveFile(DialogFileSettings settings) => null;
            public LoadingOperation BeginLoadingOperation(BeginLoadingOperationSettings settings) => null;
            public bool StillOpen(LoadingOperation operation) => false;
        }
    }
}
