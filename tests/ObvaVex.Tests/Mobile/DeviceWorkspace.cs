using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using K4os.Compression.LZ4;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.WebServices;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Messages;
using ObvaVex.Targeting.Services;
using ObvaVex.Utils;
using Container = ObvaVex.IoC.Instance;
using ParameterInfo = ObvaVex.Targeting.ParameterInfo;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>
    /// The controller stand-in serving (unless told not to) a commissioning info as file record 11, with two parameters
    /// in holding registers, and <see cref="MobileWorkspace.Current"/> loaded from it over TCP as the connection page's
    /// legacy branch does, with the services the app registers.
    /// </summary>
    public sealed class DeviceWorkspace : IDisposable
    {
        public const uint SetpointRegister = 10, LimitRegister = 11;

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        private readonly Controller.ControllerServer server;

        /// <summary>The controller stand-in serving the device.</summary>
        public Controller.ControllerServer Server => server;

        /// <summary>The messages the workspace showed (the test popup service keeps them).</summary>
        public static List<string> Messages { get; } = new List<string>();

        /// <param name="files">Files the device serves besides its commissioning info (or in its place), by file number.</param>
        public DeviceWorkspace(bool withCommissioningInfo = true, IDictionary<ushort, byte[]> files = null)
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Container.Reset();
            ResetWorkspace();
            Container.Register<IPlatformService, DefaultPlatformService>();
            Messages.Clear();
            // As the Android head sets them at start.
            ObvaVex.Commissioning.Mobile.ApplicationConstants.ContentManagerApp = "app";
            ObvaVex.Commissioning.Mobile.ApplicationConstants.ContentManagerDefaultUrl = "";
            ObvaVex.Commissioning.Mobile.ApplicationConstants.ContentManagerDefaultAutoFill = string.Empty;
            ObvaVex.Commissioning.Mobile.ApplicationConstants.SupportedLanguages = new[] { "en-US" };
            Container.Register<LanguageService, English>(false);
            Container.Resolve<LanguageService>().SetLanguage(null);
            Container.Register<IDispatcherService, InlineDispatcher>(true);
            Container.Register<IDialogService, DialogService>(true);
            // As App.InitIoC registers them.
            Container.Register<LocalServersManager>(true);
            Container.Register<IRegistryService, MobileSettingsService>(true);
            Container.Register<ILoadingService, MobileLoadingService>(true);
            Container.Register<ITargetsManager, TargetsManager>(true);
            Container.Register<IConnectivityProfilesService, DefaultConnectivityProfilesService>();

            CommissioningInfo info = Info();
            string stc = Path.Combine(folder, "info.stc");
            info.Save(stc);
            string file11 = Path.Combine(folder, "file11.bin");
            File.WriteAllBytes(file11, CompressedBlock(File.ReadAllBytes(stc)));

            var settings = new Controller.ControllerSettings { Port = 0 };
            if (withCommissioningInfo)
                settings.Files[11] = file11;
            foreach (var file in files ?? new Dictionary<ushort, byte[]>())
            {
                settings.Files[file.Key] = Path.Combine(folder, $"file{file.Key}.bin");
                File.WriteAllBytes(settings.Files[file.Key], file.Value);
            }
            server = new Controller.ControllerServer(settings);
            server.Start();
        }

        /// <summary>
        /// The commissioning info the stand-in serves: Setpoint and Limit in their holding registers (layout "Modbus"),
        /// then the layouts <paramref name="more"/>.
        /// </summary>
        public static CommissioningInfo Info(params CommissioningLayoutInfo[] more) => new CommissioningInfo
        {
            Info = new ApplicationInfo { Name = "Chiller", Version = "1.2.3", Guid = Guid.NewGuid() },
            Parameters = new[]
            {
                new ParameterInfo { Name = "Setpoint", DataKind = DataKind.INT, Min = "-500", Max = "5000" },
                new ParameterInfo { Name = "Limit", DataKind = DataKind.INT, Min = "-100", Max = "100" },
            },
            Layouts = new[]
            {
                new CommissioningLayoutInfo
                {
                    Name = "Modbus", Type = CommissioningLayoutType.Custom,
                    Parameters = new[]
                    {
                        new ParameterLayoutInfo { Name = "Setpoint", Kind = 2, Offset = SetpointRegister },
                        new ParameterLayoutInfo { Name = "Limit", Kind = 2, Offset = LimitRegister },
                    },
                },
            }.Concat(more).ToArray(),
        };

        /// <summary>Puts <paramref name="value"/> in holding register <paramref name="register"/> of the stand-in.</summary>
        public void SetRegister(uint register, short value) => SetRegister(server, register, value);

        /// <summary>The value of holding register <paramref name="register"/> of the stand-in.</summary>
        public short GetRegister(uint register) => GetRegister(server, register);

        /// <summary>Puts <paramref name="value"/> in holding register <paramref name="register"/> of <paramref name="server"/>.</summary>
        public static void SetRegister(Controller.ControllerServer server, uint register, short value)
        {
            lock (server.Device.Memory)
            {
                server.Device.Memory[register * 2] = (byte)(value >> 8);
                server.Device.Memory[register * 2 + 1] = (byte)value;
            }
        }

        /// <summary>The value of holding register <paramref name="register"/> of <paramref name="server"/>.</summary>
        public static short GetRegister(Controller.ControllerServer server, uint register)
        {
            lock (server.Device.Memory)
                return (short)(server.Device.Memory[register * 2] << 8 | server.Device.Memory[register * 2 + 1]);
        }

        /// <summary>
        /// Connects and loads as ConnectionViewModel's Wi-Fi connection does for a legacy device: TCP channel, report slave id,
        /// then <see cref="MobileWorkspace.LoadWorkspaceModbus"/>. True once the workspace has loaded and read its parameters,
        /// false when it closed instead.
        /// </summary>
        public bool Load()
        {
            MobileWorkspace workspace = MobileWorkspace.Current;
            bool loaded = false;
            var done = new ManualResetEventSlim();
            // Monitoring starts right after the load completes; its first round reads every parameter.
            workspace.LoadCompleted += (s, e) => workspace.LegacyManager.ModbusManager.FirstMonitoringCompleted += (m, a) => { loaded = true; done.Set(); };
            workspace.Disconnected += (s, e) => done.Set();
            workspace.IsAutoConnecting = false;
            workspace.ConnectionType = ObvaVex.Commissioning.ConnectionType.WIFI;
            var channel = new CommChannelTcp { TcpConfig = new TcpCfg { HostName = server.Host, HostPort = server.Port } };
            if (workspace.LegacyManager.Connect(channel) != Err.Ok)
                throw new InvalidOperationException("no connection");
            ModbusReportSlaveResponse slave = workspace.GetReportSlaveID(channel, 1);
            workspace.LegacyTarget = true;
            workspace.ConnectedDeviceType = DeviceType.PCO;
            workspace.LoadWorkspaceModbus(channel, false, false, false, slave);
            if (!done.Wait(TimeSpan.FromSeconds(10)))
                throw new TimeoutException("neither loaded nor closed: " + string.Join(" | ", Messages));
            if (loaded)
                WaitForValues();
            return loaded;
        }

        /// <summary>
        /// Waits (a few seconds at most) until every monitored parameter of the loaded workspace has its value: a watch
        /// registered while a monitoring round runs is read in the next one.
        /// </summary>
        public static void WaitForValues() =>
            SpinWait.SpinUntil(() => MobileWorkspace.Current.Workspace?.Parameters?.All(p => p.Watch == null || !p.Watch.IsMonitored || p.Watch.TextValue != null) ?? true,
                TimeSpan.FromSeconds(5));

        public void Dispose()
        {
            if (MobileWorkspace.IsInitialized)
            {
                MobileWorkspace.Current.LegacyManager.ModbusManager?.StopMonitoring();
                MobileWorkspace.Current.LegacyManager.Disconnect(null);
            }
            server.Dispose();
            ResetWorkspace();
            Container.Reset();
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = null;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Resets the process's workspace (<see cref="MobileWorkspace.Current"/>): the next use builds a new one. The old
        /// one no longer hears the targets' and workspaces' messages, as when its process ended (else it would load the
        /// devices that later apps connect too).
        /// </summary>
        internal static void ResetWorkspace()
        {
            FieldInfo current = typeof(MobileWorkspace).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static);
            Messenger.Instance.Unregister<TargetMessage>(current.GetValue(null));
            Messenger.Instance.Unregister<WorkspaceMessage>(current.GetValue(null));
            current.SetValue(null, null);
        }

        /// <summary>A file as the device keeps it: the compression header, then the LZ4 block, padded to whole registers.</summary>
        internal static byte[] CompressedBlock(byte[] file)
        {
            var encoded = new byte[LZ4Codec.MaximumOutputSize(file.Length)];
            byte[] data = encoded.Take(LZ4Codec.Encode(file, 0, file.Length, encoded, 0, encoded.Length)).ToArray();
            var crc = new Crc32();
            crc.Update(data);
            var header = new byte[CompressionHeader.MinSize];
            Encoding.ASCII.GetBytes("CMPH").CopyTo(header, 0);
            header[20] = (byte)CompressionType.LZ4;
            header[21] = (byte)CompressionHeader.FileTypes.Xml;
            BitConverter.GetBytes((uint)file.Length).CopyTo(header, 24);
            BitConverter.GetBytes((uint)data.Length).CopyTo(header, 28);
            BitConverter.GetBytes(crc.Value).CopyTo(header, 32);
            byte[] block = header.Concat(data).ToArray();
            return block.Length % 2 == 0 ? block : block.Concat(new byte[1]).ToArray();
        }

        /// <summary>The platform's language service: the system speaks English.</summary>
        internal sealed class English : LanguageService
        {
            public override string GetSystemLanguage() => "en-US";
        }

        /// <summary>Runs the "UI thread" work on the calling thread.</summary>
        internal sealed class InlineDispatcher : IDispatcherService
        {
            public void ExecuteOnUiThread(Action action) => action();
            public T ExecuteOnUiThread<T>(Func<T> action) => action();
            public void ExecuteOnUiThreadAsync(Action action) => action();
            public Task ExecuteOnUiThreadAsync(Func<Task> action) => action();
        }

        /// <summary>The app's dialog service over a popup service that keeps the messages shown.</summary>
        private sealed class DialogService : MobileDialogService
        {
            public DialogService(IDispatcherService dispatcher, ILoadingService loading)
                : base(dispatcher, loading, DispatchProxy.Create<IPopupService, Popups>()) { }
        }

        /// <summary>Keeps the messages shown and answers every popup with its default.</summary>
        public class Popups : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (args.FirstOrDefault() is DialogMessageSettings settings)
                    lock (Messages)
                        Messages.Add(settings.Message);
                Type type = method.ReturnType;
                if (!type.IsGenericType)
                    return Task.CompletedTask;
                Type result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }
        }
    }
}
