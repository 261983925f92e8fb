using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.Mobile
{
    [Collection("IoC")]
    public class NFCManagerTests : IDisposable
    {
        private const ulong Serial = 0x1122334455667788;
        /// <summary>Header version 2: general 4, device 24, OEM 128, project 40, application 4 bytes; then the data area and its CRC16.</summary>
        private const int HeaderSize = 200, DataSize = 4;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string tag;
        private readonly List<string> messages = DialogRecorder.Messages;
        private readonly BaseNFCManager manager;
        private readonly NFCWatch setpoint, enable;

        public NFCManagerTests()
        {
            Directory.CreateDirectory(folder);
            tag = Path.Combine(folder, "tag.bin");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Container.Reset();
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Container.Register<IPlatformService, DefaultPlatformService>();
            DialogRecorder.Messages.Clear();
            Container.Register<IDialogService, DialogRecorder>();
            Container.Register<IDispatcherService, InlineDispatcher>();
            Container.Register<ILoadingService, MobileLoadingService>(true);
            Container.Register<BaseNFCManager, DefaultNFCManager>();

            manager = MobileWorkspace.Current.NfcManager;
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
            typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Container.Reset();
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task ReadsTheTagAndWritesAValueBackWithItsCrc()
        {
            // Setpoint 500 big-endian (the layout's default order), Enable in bit 3 of byte 2.
            File.WriteAllBytes(tag, Image(Serial, new byte[] { 0x01, 0xF4, 0x08, 0 }));
            NFCHeader header = null;
            manager.NfcReadHeaderCompleted += (s, e) => header = e.NfcHeader;

            // As ConnectionViewModel does: the whole tag is read and cached, the workspace loaded, then the data read from the cache.
            await manager.ReadHeaderAndCacheDataRequest();
            Assert.Equal(Serial, header.DeviceInfoNfcHeader.SerialNumber);
            Assert.Equal(ProjectId, header.StoneNfcHeader.ProjectGuid);
            Assert.Equal("1.4", header.StoneNfcHeader.ProjectVersion);
            Assert.Equal(0xCAFEu, header.StoneNfcHeader.VariablesGeometry);
            manager.SetNfcDataModel(DataSize, header.DeviceInfoNfcHeader.SerialNumber);
            await manager.ReadCachedDataRequest();
            Assert.Equal(500, setpoint.Value?.LINT);
            Assert.True(enable.Value?.BOOL);

            Assert.True(setpoint.Write(new ValueUnion(1234L)));
            await manager.WriteRequest();

            byte[] image = File.ReadAllBytes(tag);
            Assert.Equal(new byte[] { 0x04, 0xD2, 0x08, 0 }, image.Skip(HeaderSize).Take(DataSize));
            Assert.Equal(new Crc16().ComputeChecksumBytes(new byte[] { 0x04, 0xD2, 0x08, 0 }, 0), image.Skip(HeaderSize + DataSize).Take(2));
            Assert.Equal(1, image[197]); // written from RF
            Assert.Contains(ApplicaStrings.WriteCompleted, messages);

            // A new read of the tag takes the value back.
            File.WriteAllBytes(tag, Image(Serial, new byte[] { 0x00, 0x07, 0x00, 0 }));
            await manager.ReadRequest();
            Assert.Equal(7, setpoint.Value?.LINT);
            Assert.False(enable.Value?.BOOL);
        }

        [Fact]
        public async Task RefusesATagWhoseCrcDoesNotMatch()
        {
            File.WriteAllBytes(tag, Image(Serial, new byte[] { 0x01, 0xF4, 0x08, 0 }));
            await manager.ReadHeaderAndCacheDataRequest();
            manager.SetNfcDataModel(DataSize, Serial);
            await manager.ReadCachedDataRequest();

            // The device changed the data since the read: the write is refused until the tag is read again.
            byte[] changed = Image(Serial, new byte[] { 0x00, 0x64, 0x00, 0 });
            File.WriteAllBytes(tag, changed);
            bool readNeeded = false;
            manager.NfcReadNeededBeforeWrite += (s, e) => readNeeded = true;
            Assert.True(setpoint.Write(new ValueUnion(1234L)));
            await manager.WriteRequest();
            Assert.True(readNeeded);
            Assert.Equal(changed, File.ReadAllBytes(tag));

            // A data area whose CRC is wrong gives no values.
            changed[HeaderSize + DataSize] ^= 0xFF;
            File.WriteAllBytes(tag, changed);
            byte[] read = { 1 };
            manager.NfcReadDataCompleted += (s, e) => read = e;
            await manager.ReadRequest();
            Assert.Null(read);
            Assert.Contains(ApplicaStrings.WrongDataCRC, messages);
            Assert.Equal(1234, setpoint.Value?.LINT);
        }

        [Fact]
        public async Task RefusesTheTagOfAnotherDeviceOrADisabledOne()
        {
            File.WriteAllBytes(tag, Image(Serial, new byte[] { 0x01, 0xF4, 0x08, 0 }));
            await manager.ReadHeaderAndCacheDataRequest();
            manager.SetNfcDataModel(DataSize, Serial);
            await manager.ReadCachedDataRequest();
            bool changed = false, blocked = false;
            manager.ProjectChanged += (s, e) => changed = e.NfcHeader.DeviceInfoNfcHeader.SerialNumber == Serial + 1;
            manager.BlockDetected += (s, e) => blocked = true;

            byte[] other = Image(Serial + 1, new byte[] { 0x01, 0xF4, 0x08, 0 });
            File.WriteAllBytes(tag, other);
            Assert.True(setpoint.Write(new ValueUnion(1234L)));
            await manager.WriteRequest();
            Assert.True(changed);
            Assert.Equal(other, File.ReadAllBytes(tag));

            File.WriteAllBytes(tag, Image(Serial, new byte[] { 0x00, 0x07, 0x00, 0 }, disabled: 1));
            await manager.ReadRequest();
            Assert.True(blocked);
            Assert.Equal(1234, setpoint.Value?.LINT);
        }

        [Fact]
        public async Task LoadsTheWorkspaceOfTheTagAndReadsItsParameters()
        {
            setpoint.Dispose(); enable.Dispose(); // the workspace joins its own parameters
            Container.Register<IPlatformService, OfflinePlatformService>();
            Container.Register<IRegistryService, MobileSettingsService>(true);
            Container.Register<LanguageService, EnglishLanguageService>();
            Container.Resolve<LanguageService>().SetLanguage();
            // As the application head sets them at start.
            ApplicationConstants.ContentManagerApp = "app";
            ApplicationConstants.ContentManagerDefaultUrl = "";
            ApplicationConstants.ContentManagerDefaultAutoFill = "";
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
            // The content package of the project, as the cloud download leaves it.
            MobileWorkspace workspace = MobileWorkspace.Current;
            workspace.Paths.SetProductPath(Guid.Empty, ProjectId, "1.4", null);
            Directory.CreateDirectory(workspace.Paths.MemoryLayoutFolder);
            info.Save(Path.Combine(workspace.Paths.MemoryLayoutFolder, "layout.stc"));
            ProductManifest.Create().Save(workspace.Paths.ManifestFilePath);
            new ProfileData("Service") { Info = info.Info, Parameters = new[] { new ParameterData("Level") } }
                .Save(Path.Combine(workspace.Paths.ProfilesFolder, "service.stprofile"));
            File.WriteAllBytes(tag, Image(Serial, new byte[] { 0, 0, 0x01, 0x2C }));

            NFCHeader header = null;
            manager.NfcReadHeaderCompleted += (s, e) => header = e.NfcHeader;
            await manager.ReadHeaderAndCacheDataRequest();
            Assert.True(await workspace.LoadWorkspaceNFC(header), string.Join(" | ", messages));
            await manager.ReadCachedDataRequest();

            Assert.Equal("300", workspace.Workspace.Parameters.Single(p => p.Name == "Level").Watch.TextValue);
        }

        /// <summary>A tag image: header version 2 at the offsets NFCHeader documents, <paramref name="data"/>, its CRC16 (little-endian), spare bytes.</summary>
        private static byte[] Image(ulong serial, byte[] data, byte disabled = 0)
        {
            var image = new byte[256];
            image[0] = 2;
            BitConverter.GetBytes(serial).CopyTo(image, 4);
            ProjectId.ToByteArray().CopyTo(image, 156);
            image[172] = (byte)'1'; image[173] = (byte)'.'; image[174] = (byte)'4';
            BitConverter.GetBytes(0xCAFEu).CopyTo(image, 188);
            image[196] = disabled;
            data.CopyTo(image, HeaderSize);
            new Crc16().ComputeChecksumBytes(data, 0).CopyTo(image, HeaderSize + data.Length);
            return image;
        }

        private static readonly Guid ProjectId = Guid.Parse("0b4c3a52-96f0-4f3c-9d62-3f1a3c7d2e11");

        private class OfflinePlatformService : DefaultPlatformService
        {
            public override Task<bool> IsConnectedAsync(int timeout = 5000) => Task.FromResult(false);
        }

        private class EnglishLanguageService : LanguageService
        {
            public override string GetSystemLanguage() => "en-US";
        }

        private class InlineDispatcher : IDispatcherService
        {
            public void ExecuteOnUiThread(Action action) => action();
            public T ExecuteOnUiThread<T>(Func<T> action) => action();
            public void ExecuteOnUiThreadAsync(Action action) => action();
            public Task ExecuteOnUiThreadAsync(Func<Task> action) => action();
        }

        /// <summary>A dialog service that keeps the messages shown and answers every dialog with its default.</summary>
        private class DialogRecorder : IDialogService
        {
            public static readonly List<string> Messages = new List<string>();
            private static DialogResult Keep(DialogMessageSettings settings) { lock (Messages) Messages.Add(settings.Message); return DialogResult.None; }
            public DialogResult ShowMessage(DialogMessageSettings settings) => Keep(settings);
            public Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMillis) { Keep(settings); return Task.CompletedTask; }
            public IDialog NonModalShowMessage(DialogMessageSettings settings) { Keep(settings); return null; }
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
