using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Targeting;
using ObvaVex.Tests.Mobile;
using ObvaVex.Utils;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The screens over a loaded device (the workspace loaded over the controller stand-in, whose two parameters its log
    /// "Trend" samples): their view models resolved from the container, driven as the user drives them.
    /// </summary>
    [Collection("IoC")]
    public class DeviceDataTests : IDisposable
    {
        private readonly DeviceWorkspace device;

        /// <summary>When the stand-in's log sampled the parameters: two hours and one hour ago.</summary>
        private static readonly DateTime[] Samples = { Now().AddHours(-2), Now().AddHours(-1) };

        public DeviceDataTests()
        {
            device = new DeviceWorkspace(files: ServedFiles());
            // As App.InitIoC registers it.
            ObvaVex.IoC.Instance.Register<ILogsDbService, LogsDatabase>(true);
            device.SetRegister(DeviceWorkspace.SetpointRegister, 300);
            device.SetRegister(DeviceWorkspace.LimitRegister, -7);
            Assert.True(device.Load(), string.Join(" | ", DeviceWorkspace.Messages));
            // The values read reach the parameters on the UI thread.
            AppHost.WaitFor(() => new[] { "Setpoint", "Limit" }.All(name => MobileWorkspace.Current.Workspace.Parameters.Single(p => p.Name == name).ValueUnion.HasValue));
        }

        public void Dispose()
        {
            Resolve<ILogsDbService>().CloseSQLConnection().Wait();
            ObvaVex.Commissioning.Mobile.ApplicationConstants.EventSupport = false;
            device.Dispose();
        }

        private static DateTime Now() => DateTime.SpecifyKind(DateTime.UtcNow.Date.AddHours(DateTime.UtcNow.Hour), DateTimeKind.Utc);

        /// <summary>
        /// Has the stand-in serve a commissioning info whose log layout 1 ("Trend") samples both parameters, and the log
        /// file (file 1000): after 40 bytes, the logs header, then log 1 (periodic, 4-byte samples of Setpoint and
        /// Limit), its sample times, its samples (Setpoint 100 then 200, Limit -1 then -2).
        /// </summary>
        private static Dictionary<ushort, byte[]> ServedFiles()
        {
            CommissioningInfo info = DeviceWorkspace.Info(new CommissioningLayoutInfo
            {
                Name = "Trend", Type = CommissioningLayoutType.Log, Id = 1,
                Parameters = new[] { new ParameterLayoutInfo { Name = "Setpoint", Offset = 0 }, new ParameterLayoutInfo { Name = "Limit", Offset = 2 } },
            });
            string stc = Path.GetTempFileName();
            info.Save(stc);

            byte[] WithCrc(IEnumerable<byte> data) => data.Concat(BitConverter.GetBytes(new Crc16().ComputeChecksum(data.ToArray(), 0))).ToArray();
            var log = new List<byte>(new byte[40]);
            log.AddRange(WithCrc(new byte[] { 1, 11, 0, 1, 0, 0, 0, 0, 0 }));
            log.AddRange(WithCrc(BitConverter.GetBytes(0x00C0FFEE00000001UL).Concat(new byte[] { 1, 1, 26, 0, 1, 0, 4, 0 })
                .Concat(BitConverter.GetBytes(2u)).Concat(BitConverter.GetBytes(2u))));
            foreach (DateTime sample in Samples)
                log.AddRange(BitConverter.GetBytes((uint)(sample - DateAndTime.MinValue).TotalSeconds));
            foreach (short value in new short[] { 100, -1, 200, -2 })
                log.AddRange(BitConverter.GetBytes(value));

            var files = new Dictionary<ushort, byte[]>
            {
                [11] = DeviceWorkspace.CompressedBlock(File.ReadAllBytes(stc)),
                [1000] = log.Count % 2 == 0 ? log.ToArray() : log.Concat(new byte[1]).ToArray(),
            };
            File.Delete(stc);
            return files;
        }

        /// <summary>A stored configuration over the device's parameters: Setpoint 1234 (the device has 300), Limit -7 (as the device).</summary>
        private static Configuration StoredConfiguration() => new Configuration(new ConfigurationData
        {
            Name = "Summer",
            Parameters = new[] { new ParameterData { Name = "Setpoint", Value = "1234" }, new ParameterData { Name = "Limit", Value = "-7" } },
        }, MobileWorkspace.Current.Workspace);

        [Fact]
        public void ChangesListShowsTheConfigurationsNewValuesAndWritesThemToTheDevice()
        {
            var changes = Resolve<ChangesListViewModel>();
            changes.CurrentConfiguration = StoredConfiguration();
            Assert.Equal(new[] { ("Setpoint", "300", "1234") }, changes.Changes.Select(c => (c.Alias, c.OldValue, c.NewValue)));

            ObvaVex.IoC.Instance.Register<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator, Navigator>(true);
            AppHost.Ui(() => changes.WriteNfc.Execute(null));

            AppHost.WaitFor(() => device.GetRegister(DeviceWorkspace.SetpointRegister) == 1234);
            // Then the app leaves the changes list and the configuration it came from.
            AppHost.WaitFor(() => ((Navigator)Resolve<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator>()).Backs == 2);
        }

        /// <summary>Counts the pages the app leaves.</summary>
        private sealed class Navigator : ObvaVex.Commissioning.Mobile.UI.IMobileNavigator
        {
            private int backs;
            public int Backs => backs;
            public void GoBackAsync(bool hideModal = false) => Interlocked.Increment(ref backs);
            public void GoBack(bool hideModal = false) => GoBackAsync(hideModal);
            public void NavigateTo(object view, bool showModal = false) { }
            public void GestureMenu(bool isActivated = true) { }
        }

        [Fact]
        public void ParametersCompareListsOnlyTheValuesThatDifferFromTheDevice()
        {
            var compare = Resolve<ParametersCompareViewModel>();
            compare.CurrentConfiguration = StoredConfiguration();

            compare.UpdateChanges(false);

            Assert.Equal(new[] { ("Setpoint", "300", "1234") }, compare.Changes.Select(c => (c.Alias, c.ParameterValue, c.ConfigurationValue)));
            Assert.False(compare.IsVisibleEmptyMessage);
        }

        [Fact]
        public void ManualsListShowsThePackagesDocumentsAndBrowsesItsFolders()
        {
            string docs = MobileWorkspace.Current.Paths.DocumentsFolder;
            Directory.CreateDirectory(Path.Combine(docs, "Wiring"));
            File.WriteAllText(Path.Combine(docs, "Guide.pdf"), "%PDF");
            File.WriteAllText(Path.Combine(docs, "Wiring", "Board.pdf"), "%PDF");

            // The page lists the root folder when it first appears.
            var manuals = Resolve<ManualsListViewModel>();
            manuals.Appear();
            Assert.Equal(new[] { "Wiring", "Guide" }, manuals.Manuals.Select(m => m.Name));

            manuals.ExecuteOpenFolder(manuals.Manuals[0]);
            Assert.Equal(new[] { "..", "Board" }, manuals.Manuals.Select(m => m.Name));
            Assert.Equal(Path.Combine(docs, "Wiring", "Board.pdf"), manuals.Manuals[1].Manual.Path);
        }

        [Fact]
        public void LogManagementDownloadsTheDeviceLogAndShowsItsRecordsInTheEventsTable()
        {
            // The content package's preset: an events table of the log "Trend".
            string presets = MobileWorkspace.Current.Paths.DataPresentationFolder;
            Directory.CreateDirectory(presets);
            File.WriteAllLines(Path.Combine(presets, ObvaVex.Commissioning.Mobile.Constants.DATA_INI_FILE_NAME), new[] { "[Events]", "type=EVENT", "log=Trend", "vars=Setpoint,Limit" });
            // As the Android head sets it.
            ObvaVex.Commissioning.Mobile.ApplicationConstants.EventSupport = true;

            var logs = Resolve<LogManagementViewModel>();
            logs.Appear();
            AppHost.WaitFor(() => logs.Timestamps != null);
            AppHost.Ui(() => logs.CmdRefreshData.Execute(null));

            AppHost.WaitFor(() => logs.Timestamps?.Count == 2);
            Assert.Equal(Samples.Reverse().Cast<DateTime?>(), logs.Timestamps.Select(t => t.TimeStamp));
            Assert.Equal(new[] { ("Setpoint", (double?)200), ("Limit", -2) }, logs.Timestamps[0].Select(l => (l.VarName, l.ConvertedDoubleValue)));
        }
    }
}
