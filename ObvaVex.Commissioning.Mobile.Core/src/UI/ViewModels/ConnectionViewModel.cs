#nullable enable
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Communication;
using System;
using System.Threading.Tasks;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using System.Threading;
using Xamarin.Forms;
using File2CFNet;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.ViewModels;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Xamarin.Essentials;
using Plugin.BluetoothLE;
using static File2CFNet.FileHelper;
using ObvaVex.Commissioning.Services.Contracts;
using Resources = ObvaVex.Commissioning.Mobile.Resources;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Commands;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    // Local type aliases
    using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
    using ObvaVex.Commissioning.Mobile.NFC;
    using ObvaVex.Commissioning.Mobile.Services;
    using StoreService = ObvaVex.Commissioning.Services;
    
    public partial class ConnectionViewModel : BaseMobileNavigableViewModel
    {
        #region Constants

        /// <summary>
        /// Time (ms) an automatic connection may take before it is given up.
        /// </summary>
        public const int AUTO_CONNECT_TIMEOUT = 60000;

        /// <summary>
        /// Company id that starts (little-endian) the manufacturer data the maker's BLE devices advertise.
        /// </summary>
        public const ushort PRIBERO_MANUFACTURER_KEY = 0x04D2;

        /// <summary>
        /// Seconds each Wi-Fi discovery round waits for answers.
        /// </summary>
        private const int WIFI_DISCOVERY_SECONDS = 2;

        #endregion

        #region Fields

        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
        private int pageIndex;
        private int subpageIndex;
        private string? title;
        private string? token;
        private double progress;
        private bool isConnecting;
        private bool isRedSelected;
        private string? tenant;
        private string? userName;
        private string? password;
        private string? buttonText;
        private string? url;
        private bool blePasswordAsked;
        private ICommand? cmdSelectBLEDevice;
        private ICommand? cmdSelectWIFIDevice;

        #endregion

        #region Properties

        /// <summary>
        /// Reset while an automatic connection runs, set when it ends (connected, failed or cancelled).
        /// </summary>
        public ManualResetEvent AutoConnectCompletedEvent { get; } = new ManualResetEvent(true);

        /// <summary>
        /// The running BLE scan; null when no scan runs.
        /// </summary>
        public IDisposable? BleScanHandler { get; private set; }

        /// <summary>
        /// The mDNS discovery of the devices with a web API (CPCO web, PGDX display) on the local network.
        /// </summary>
        public Tmds.MDns.ServiceBrowser ServiceBrowser { get; } = new Tmds.MDns.ServiceBrowser();

        /// <summary>
        /// The UDP discovery of the controllers on the binary protocol on the local network.
        /// </summary>
        public WifiServiceBrowser ControllerBrowser { get; } = new WifiServiceBrowser();

        /// <summary>
        /// The maker's BLE devices found by the scan.
        /// </summary>
        public ObservableCollection<CustomBleScanResult> DevicesBle { get; } = new ObservableCollection<CustomBleScanResult>();

        /// <summary>
        /// The devices found by the Wi-Fi discovery.
        /// </summary>
        public ObservableCollection<CommDiscovery.DeviceInfo> DevicesWifi { get; } = new ObservableCollection<CommDiscovery.DeviceInfo>();

        /// <summary>
        /// Whether the BLE list has devices to show.
        /// </summary>
        public bool ShowBleList => DevicesBle.Count > 0;

        /// <summary>
        /// Whether the BLE scan runs without having found any device (the page then shows the BLE tips).
        /// </summary>
        public bool ShowBleIssueMessage => BleScanHandler != null && DevicesBle.Count == 0;

        /// <summary>
        /// The channel to the chosen BLE device.
        /// </summary>
        public CommChannelBluetoothLE BleChannel { get; private set; } = new CommChannelBluetoothLE();

        /// <summary>
        /// The cloud plants and devices picker.
        /// </summary>
        public RemotePlantsViewModel RemotePlantsViewModel { get; } = new RemotePlantsViewModel();

        /// <summary>
        /// Whether a connection to a device is in progress.
        /// </summary>
        public bool IsConnecting
        {
            get => isConnecting;
            set => SetProperty(ref isConnecting, value);
        }

        /// <summary>
        /// The selected tab: 0 NFC, 1 BLE, 2 Wi-Fi, 3 remote plants (Tera, Welsalia), 4 Red.
        /// </summary>
        public int PageIndex
        {
            get => pageIndex;
            set
            {
                // Set before the change is told: a handler of the change (the Red tab's token refresh) reads it.
                IsRedSelected = value == 4;
                if (SetProperty(ref pageIndex, value))
                {
                    OnPropertyChanged(nameof(IsNFCSelected));
                    OnPropertyChanged(nameof(IsBleSelected));
                    OnPropertyChanged(nameof(IsWifiSelected));
                    OnPropertyChanged(nameof(IsTeraSelected));
                }
            }
        }

        /// <summary>
        /// The page shown inside a cloud tab: 0 login, 1 plants list, 2 login web view.
        /// </summary>
        public int SubpageIndex
        {
            get => subpageIndex;
            set => SetProperty(ref subpageIndex, value);
        }

        public bool IsNFCSelected => PageIndex == 0;

        public bool IsBleSelected => PageIndex == 1;

        public bool IsWifiSelected => PageIndex == 2;

        public bool IsTeraSelected => PageIndex == 3;

        /// <summary>
        /// Whether the cloud tab is the Red one.
        /// </summary>
        public bool IsRedSelected
        {
            get => isRedSelected;
            set => SetProperty(ref isRedSelected, value);
        }

        public string? Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// Progress (0-1) of the NFC read.
        /// </summary>
        public double Progress
        {
            get => progress;
            set => SetProperty(ref progress, value);
        }

        public string? Tenant
        {
            get => tenant;
            set => SetProperty(ref tenant, value?.Trim());
        }

        public string? UserName
        {
            get => userName;
            set => SetProperty(ref userName, value?.Trim());
        }

        public string? Password
        {
            get => password;
            set => SetProperty(ref password, value?.Trim());
        }

        public string? ButtonText
        {
            get => buttonText;
            set => SetProperty(ref buttonText, value);
        }

        /// <summary>
        /// The address the Red login web view loads.
        /// </summary>
        public string? URL
        {
            get => url;
            set => SetProperty(ref url, value);
        }

        /// <summary>
        /// The redirect that ends the Red login: the app's scheme, as the menu's login (MasterPageView) builds it.
        /// </summary>
        public string RedAuthRedirect => ApplicationConstants.RedAuthRedirect + "://home";

        /// <summary>
        /// The state and PKCE code verifier of the login that the web view shows.
        /// </summary>
        private (string state, string codeVerifier, string codeChallenge) redLoginRequest;

        /// <summary>
        /// Set by the view: adds the Red login web view.
        /// </summary>
        public Action? LoadRedLoginWebView { get; set; }

        /// <summary>
        /// Set by the view: removes the Red login web view.
        /// </summary>
        public Action? UnloadRedLoginWebView { get; set; }

        /// <summary>
        /// Connects to the tapped BLE device (a <see cref="CustomBleScanResult"/>).
        /// </summary>
        public ICommand CmdSelectBLEDevice => cmdSelectBLEDevice ??= new DelegateCommand<object>(item =>
        {
            if (item is CustomBleScanResult device)
                _ = SelectBleDeviceAsync(device);
        });

        /// <summary>
        /// Connects to the tapped Wi-Fi device (a <see cref="CommDiscovery.DeviceInfo"/>, or a web device's <see cref="Tmds.MDns.ServiceAnnouncement"/>).
        /// </summary>
        public ICommand CmdSelectWIFIDevice => cmdSelectWIFIDevice ??= new DelegateCommand<object>(item =>
        {
            if (item is CommDiscovery.DeviceInfo device)
                _ = SelectWifiDeviceAsync(device);
            else if (item is Tmds.MDns.ServiceAnnouncement service)
                _ = SelectWebDeviceAsync(service);
        });

        #endregion

        #region Constructors

        /// <summary>
        /// Opens on the first connection option the app supports.
        /// </summary>
        public ConnectionViewModel()
        {
            PageTitle = ApplicaStrings.Connect;
            if (ApplicationConstants.NfcSupport)
                PageIndex = 0;
            else if (ApplicationConstants.BleSupport)
                PageIndex = 1;
            else if (ApplicationConstants.WifiSupport)
                PageIndex = 2;
            else if (ApplicationConstants.TeraSupport)
                PageIndex = 3;
            else if (ApplicationConstants.RedSupport)
            {
                PageIndex = 4;
                IsRedSelected = true;
            }
        }

        #endregion

        #region Navigation

        /// <inheritdoc/>
        public override void Initialize()
        {
            base.Initialize();
            var nfcManager = MobileWorkspace.Current.NfcManager;
            if (nfcManager != null)
            {
                nfcManager.NfcReadHeaderCompleted -= NfcService_FoundNfcTagConnected;
                nfcManager.NfcReadHeaderCompleted += NfcService_FoundNfcTagConnected;
                nfcManager.NfcReadDataCompleted -= NfcService_NfcReadDataCompleted;
                nfcManager.NfcReadDataCompleted += NfcService_NfcReadDataCompleted;
            }
            MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
            MobileWorkspace.Current.LoadCompleted += MobileWorkspace_LoadCompleted;
        }

        /// <inheritdoc/>
        public override void Release()
        {
            var nfcManager = MobileWorkspace.Current.NfcManager;
            if (nfcManager != null)
            {
                nfcManager.NfcReadHeaderCompleted -= NfcService_FoundNfcTagConnected;
                nfcManager.NfcReadDataCompleted -= NfcService_NfcReadDataCompleted;
            }
            MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
            _ = StopBleScan();
            StopWifiScan();
            base.Release();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called by the view when it appears and when a tab is selected: starts the scan of the selected tab, and stops
        /// the scans on the tabs without one.
        /// </summary>
        public void OnAppear()
        {
            PageTitle ??= ApplicaStrings.Connect;
            if (IsBleSelected || IsWifiSelected)
                _ = ScanDevicesAsync();
            else
            {
                _ = StopBleScan();
                StopWifiScan();
            }
        }

        /// <summary>
        /// Connects again to the device of the last connection (registry AutoConnectType/AutoConnectDevice), and waits
        /// until that connection ends or <see cref="AUTO_CONNECT_TIMEOUT"/> passes.
        /// </summary>
        public async Task Reconnect(LoadingOperation operation)
        {
            RegistryService.TryGetValue("AutoConnectType", out ConnectionType connectionType, ConnectionType.NONE);
            RegistryService.TryGetValue("AutoConnectDevice", out string? device, null!);

            AutoConnectCompletedEvent.Reset();
            // Cancelling the operation ends the wait.
            EventHandler onCancelled = (sender, e) => AutoConnectCompletedEvent.Set();
            operation.Cancelled += onCancelled;
            switch (connectionType)
            {
                case ConnectionType.BLUETOOTH:
                    PageIndex = 1;
                    await ScanDevicesAsync(operation, true);
                    break;
                case ConnectionType.WIFI:
                    PageIndex = 2;
                    await ConnectToWifiDeviceAsync(device, operation, true);
                    break;
                case ConnectionType.TERA:
                    PageIndex = 3;
                    await RefreshToken(operation, true);
                    break;
                case ConnectionType.RED:
                    PageIndex = 4;
                    await ShowRedConnectionPage(operation, true);
                    break;
                case ConnectionType.WELSALIA:
                case ConnectionType.REMOTE_PLANT_CLOUD:
                case ConnectionType.REMOTE_PLANT_LOCAL:
                case ConnectionType.DEVICE_CLOUD:
                case ConnectionType.DEVICE_LOCAL:
                    PageIndex = 3;
                    await DoLoginWelsalia(operation, true);
                    break;
                default:
                    AutoConnectCompletedEvent.Set();
                    break;
            }

            if (!await AutoConnectCompletedEvent.WaitOneAsync(AUTO_CONNECT_TIMEOUT, CancellationToken.None))
            {
                await StopBleScan();
                StopWifiScan();
                if (!operation.IsCanceled)
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AutoConnectTimeout, DialogMessageType.Error, DialogButton.OK));
                AutoConnectCompletedEvent.Set();
            }
            operation.Cancelled -= onCancelled;
        }

        /// <summary>
        /// Starts the discovery of the selected tab (BLE scan, or Wi-Fi discovery); with <paramref name="autoConnect"/>,
        /// connects to the device saved in the registry as soon as it is found.
        /// </summary>
        public async Task ScanDevicesAsync(LoadingOperation? operation = null, bool autoConnect = false)
        {
            if (IsWifiSelected)
            {
                await StopBleScan();
                StartWifiScan();
                return;
            }

            StopWifiScan();
            await StopBleScan();
            IsConnecting = false;

            await DispatcherService.ExecuteOnUiThreadAsync(async () =>
            {
                DevicesBle.Clear();
                OnPropertyChanged(nameof(ShowBleList));
                await Task.CompletedTask;
            });

            IObservable<IScanResult> scan = CrossBleAdapter.Current.Scan();
            if (autoConnect)
            {
                // Only the saved device, once: the scan stops before the connection starts.
                RegistryService.TryGetValue("AutoConnectDevice", out string? autoConnectBleDevice, null!);
                scan = scan.Where(result => result.AdvertisementData?.LocalName == autoConnectBleDevice).Take(1);
            }

            BleScanHandler = scan.Subscribe(result =>
            {
                if (autoConnect)
                {
                    BleScanHandler = null;
                    Task.Run(async () =>
                    {
                        BleChannel = CreateBleChannel(result.Device);
                        await ManageDeviceDiscovered(result, operation, true);
                    });
                }
                else
                    _ = ManageDeviceDiscovered(result, operation, false);
            },
            exception =>
            {
                BleScanHandler = null;
                DebugLogsUtils.WriteLine(exception.Message);
                AutoConnectCompletedEvent.Set();
            });

            OnPropertyChanged(nameof(ShowBleIssueMessage));
        }

        /// <summary>
        /// Stops the BLE scan, if one runs.
        /// </summary>
        public Task StopBleScan()
        {
            IDisposable? handler = BleScanHandler;
            BleScanHandler = null;
            handler?.Dispose();
            OnPropertyChanged(nameof(ShowBleIssueMessage));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the Wi-Fi discovery of what the app supports: the controllers found are listed in <see cref="DevicesWifi"/>,
        /// the web devices in <see cref="DevicesWeb"/>.
        /// </summary>
        public void StartWifiScan()
        {
            DispatcherService.ExecuteOnUiThread(() =>
            {
                DevicesWifi.Clear();
                DevicesWeb.Clear();
            });
            if (ApplicationConstants.WifiSupport)
                ControllerBrowser.StartBrowse(WIFI_DISCOVERY_SECONDS, device => DispatcherService.ExecuteOnUiThread(() =>
                {
                    if (!DevicesWifi.Any(item => item.Id == device.Id && item.IPAddress == device.IPAddress))
                        DevicesWifi.Add(device);
                }));
            StartWebScan();
        }

        /// <summary>
        /// Stops the Wi-Fi discovery, if it runs.
        /// </summary>
        public void StopWifiScan()
        {
            ControllerBrowser.StopBrowse();
            ServiceBrowser.StopBrowse();
        }

        /// <summary>
        /// Refreshes the cloud token of the selected cloud (Red, or Tera with the saved credentials) and shows its plants.
        /// </summary>
        public async Task RefreshToken(LoadingOperation? operation = null, bool autoConnect = false, bool showsLoading = true)
        {
            if (IsRedSelected)
            {
                await ShowRedConnectionPage(operation, autoConnect);
                return;
            }

            RegistryService.TryGetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.TENANT_KEY), out string? savedTenant, null!);
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.USER_KEY), out string? savedUser, null!);
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.PASSWORD_KEY), out string? savedPassword, null!);
            Tenant = string.IsNullOrWhiteSpace(Tenant) ? savedTenant : Tenant;
            UserName = string.IsNullOrWhiteSpace(UserName) ? savedUser : UserName;
            Password = string.IsNullOrWhiteSpace(Password) ? savedPassword : Password;

            if (string.IsNullOrWhiteSpace(Tenant) || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
            {
                // Nothing saved: the login page asks for the credentials.
                SubpageIndex = 0;
                AutoConnectCompletedEvent.Set();
                return;
            }

            if (showsLoading)
                await LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.CheckingAuth, 0, -1),
                    async () => await AuthenticateTera(operation, autoConnect));
            else
                await AuthenticateTera(operation, autoConnect);
        }

        /// <summary>
        /// Handles the redirect caught by the Red login web view: exchanges the code for the tokens and shows the Red plants.
        /// </summary>
        public async Task OnRedRedirectDetected(Dictionary<string, string>? values)
        {
            UnloadRedLoginWebView?.Invoke();
            try
            {
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_RedLogin");

                if (values == null || !values.ContainsKey("code") || !values.TryGetValue("state", out string state) || state != redLoginRequest.state)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Warning));
                    SubpageIndex = 0;
                    return;
                }

                var userResponse = await RedAPI.PriberoJsonTokenFromCode(values["code"], RedAuthRedirect, redLoginRequest.codeVerifier);
                var authentication = string.IsNullOrWhiteSpace(userResponse.contentJson) ? null : JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(userResponse.contentJson);
                if (string.IsNullOrWhiteSpace(authentication?.AccessToken))
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Warning));
                    SubpageIndex = 0;
                    return;
                }

                RegistryService.TrySetValue<string>("RedAuthToken", authentication!.AccessToken);
                RegistryService.TrySetValue<string>("RedRefreshToken", authentication.RefreshToken);
                MobileWorkspace.Current.OnRedConnected(this);
            }
            catch (Exception exception)
            {
                DebugLogsUtils.WriteLine(exception.Message);
                SubpageIndex = 0;
            }
        }

        /// <summary>
        /// Red login done: shows the Red plants.
        /// </summary>
        public void OnRedConnected(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                await RemotePlantsViewModel.Init(false, null, false, ConnectionType.RED);
                SubpageIndex = RemotePlantsViewModel.IsContentAvailable ? 1 : 0;
            });
        }

        /// <summary>
        /// Red logout: back to the login page.
        /// </summary>
        public void OnRedDisconnected(object sender, EventArgs e)
        {
            if (IsRedSelected)
                SubpageIndex = 0;
        }

        #endregion

        #region Connection

        /// <summary>
        /// Creates the channel to a scanned BLE device; it asks the user for the channel password (until right or cancelled) when the device wants one.
        /// </summary>
        private CommChannelBluetoothLE CreateBleChannel(IDevice device)
        {
            blePasswordAsked = false;
            var channel = new CommChannelBluetoothLE();
            channel.BLEConfig.Device = device;
            channel.BLEConfig.DeviceGuid = device.Uuid;
            channel.BLEConfig.DeviceName = device.Name;
            channel.AuthFunc = (deviceGuid, checkPassword) =>
            {
                blePasswordAsked = true;
                string? value = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.InsertBluetoothPasswordRequest, device.Name, DialogInputType.Password));
                while (value != null)
                {
                    if (checkPassword(value))
                        return true;
                    value = DialogService.RequestInput(new DialogInputSettings(CommissioningStrings.WrongPassword, device.Name, DialogInputType.Password));
                }
                return false;
            };
            return channel;
        }

        /// <summary>
        /// Connects to the tapped BLE device.
        /// </summary>
        private async Task SelectBleDeviceAsync(CustomBleScanResult device)
        {
            if (IsConnecting)
                return;

            IsConnecting = true;
            try
            {
                await StopBleScan();
                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Connecting, 0, -1) { Cancelable = true };
                await LoadingService.ExecuteOperationAsync(operation, async () =>
                {
                    BleChannel = CreateBleChannel(device.Result.Device);
                    await ConnectToDeviceAsync(device.Result, operation, false);
                });
            }
            finally
            {
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Connects to the tapped Wi-Fi device.
        /// </summary>
        private Task SelectWifiDeviceAsync(CommDiscovery.DeviceInfo device) =>
            ConnectTappedAsync(operation => ConnectToWifiDeviceAsync($"{device.IPAddress}:{device.TCPPort}", operation, false));

        /// <summary>
        /// Stops the Wi-Fi scan and runs <paramref name="connect"/> under a cancelable "connecting" operation, once at a time.
        /// </summary>
        private async Task ConnectTappedAsync(Func<LoadingOperation, Task> connect)
        {
            if (IsConnecting)
                return;

            IsConnecting = true;
            try
            {
                StopWifiScan();
                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Connecting, 0, -1) { Cancelable = true };
                await LoadingService.ExecuteOperationAsync(operation, async () => await connect(operation));
            }
            finally
            {
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Connects over TCP to "host:port" (port 502, Modbus TCP, when missing): reads the device identity over Modbus,
        /// then loads the workspace by the standard or the legacy branch.
        /// </summary>
        private async Task ConnectToWifiDeviceAsync(string? address, LoadingOperation? operation, bool autoConnect)
        {
            if (string.IsNullOrWhiteSpace(address) || operation is not null && operation.IsCanceled)
            {
                AutoConnectCompletedEvent.Set();
                return;
            }

            string host = address!;
            int port = 502;
            int separator = address!.LastIndexOf(':');
            if (separator > 0 && int.TryParse(address.Substring(separator + 1), out int parsedPort))
            {
                host = address.Substring(0, separator);
                port = parsedPort;
            }

            MobileWorkspace.Current.IsAutoConnecting = autoConnect;
            MobileWorkspace.Current.ConnectionType = ConnectionType.WIFI;

            var channel = new CommChannelTcp { TcpConfig = new TcpCfg { HostName = host, HostPort = port } };
            Err errcode = await Task.Run(() => MobileWorkspace.Current.LegacyManager.Connect(channel));
            if (errcode != Err.Ok)
            {
                AutoConnectCompletedEvent.Set();
                DebugLogsUtils.WriteLine(ApplicaStrings.UnableToConnect + ":" + CommErr.GetErrDescr(errcode));
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToConnect + Environment.NewLine + ApplicaStrings.PleaseRetry, ApplicaStrings.Retry));
                return;
            }

            RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("ModbusNode", address), out string? savedNode, "1");
            byte node = byte.TryParse(savedNode, out byte parsedNode) ? parsedNode : (byte)LegacyManager.DEFAULT_MODBUS_SLAVE_ADDRESS;
            ModbusReportSlaveResponse? slaveIDResponse = await Task.Run(() => MobileWorkspace.Current.GetReportSlaveID(channel, node));

            if (operation is not null && operation.IsCanceled)
            {
                channel.Disconnect();
                AutoConnectCompletedEvent.Set();
                return;
            }

            if (slaveIDResponse is null || MobileWorkspace.Current.ConnectedDeviceType == Services.DeviceType.STONE)
            {
                MobileWorkspace.Current.LegacyTarget = false;
                // The runtime protocol opens its own connection to the device.
                channel.Disconnect();
                ManageStandardBranch(null, Guid.Empty, null, address, slaveIDResponse?.SlaveAddress ?? 0x01, host, port);
            }
            else
            {
                MobileWorkspace.Current.LegacyTarget = true;
                MobileWorkspace.Current.ConnectedDeviceType = Services.DeviceType.PCO;
                ManageLegacyBranch(channel, false, false, false, address, slaveIDResponse);
            }

            AutoConnectCompletedEvent.Set();
        }

        /// <summary>
        /// Notes how the device was unlocked: whether its BLE channel asked for a password, and its Modbus node for the next automatic connection.
        /// </summary>
        private Task UnlockBleDevice(ModbusReportSlaveResponse? slaveIDResponse)
        {
            MobileWorkspace.Current.IsChannelPasswordProtected = blePasswordAsked;

            string? alias = BleChannel?.BLEConfig?.DeviceName;
            if (slaveIDResponse is not null && !string.IsNullOrEmpty(alias))
                RegistryService.TrySetValue(RegistryKeys.GetProductKey("ModbusNode", alias!), slaveIDResponse.SlaveAddress.ToString());

            return Task.CompletedTask;
        }

        /// <summary>
        /// Standard branch: connects the runtime protocol (CommMaster) to the device through a target of the targets
        /// manager, which makes the workspace load from the device.
        /// </summary>
        /// <param name="channel">The open channel (BLE), or null for a TCP link to <paramref name="host"/>.</param>
        private void ManageStandardBranch(ICommChannel? channel, Guid deviceGuid, IDevice? device, string? deviceName, byte modbusNode, string? host = null, int port = 0)
        {
            string name = !string.IsNullOrWhiteSpace(deviceName) ? deviceName! : (device?.Name ?? deviceGuid.ToString());
            MobileWorkspace.Current.LegacyTarget = false;

            bool connected = channel is not null
                ? MobileWorkspace.Current.ConnectDeviceTarget(name, CommTypes.Bluetooth, channel, null, 0, modbusNode)
                : MobileWorkspace.Current.ConnectDeviceTarget(name, CommTypes.TcpIp, null, host, port, modbusNode);

            if (!connected)
            {
                channel?.Disconnect();
                DebugLogsUtils.WriteLine(ApplicaStrings.UnableToConnect + ":" + name);
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToConnect + Environment.NewLine + ApplicaStrings.PleaseRetry, ApplicaStrings.Retry));
                return;
            }

            SaveAutoConnect(channel is not null ? ConnectionType.BLUETOOTH : ConnectionType.WIFI, name);
        }

        /// <summary>
        /// Legacy branch: a Modbus device, read through the <see cref="LegacyManager"/> over <paramref name="channel"/>.
        /// </summary>
        private void ManageLegacyBranch(ICommChannel channel, bool priberoBleModeRequired, bool useDefaultProfile, bool useDelay, string deviceName, ModbusReportSlaveResponse? slaveIDResponse)
        {
            MobileWorkspace.Current.LegacyTarget = true;
            if (slaveIDResponse is not null)
                SaveAutoConnect(channel is CommChannelBluetoothLE ? ConnectionType.BLUETOOTH : ConnectionType.WIFI, deviceName);

            MobileWorkspace.Current.LoadWorkspaceModbus(channel, useDefaultProfile, useDelay, priberoBleModeRequired, slaveIDResponse);
        }

        /// <summary>
        /// Saves the device for the next automatic connection.
        /// </summary>
        private void SaveAutoConnect(ConnectionType connectionType, string deviceName)
        {
            RegistryService.TrySetValue<ConnectionType>("AutoConnectType", connectionType);
            RegistryService.TrySetValue("AutoConnectDevice", deviceName);
            OnPropertyChanged("IsReconnectVisible");
            OnPropertyChanged("ReconnectSubtitle");
        }

        /// <summary>
        /// Signs in to the Welsalia cloud with the saved credentials and shows its plants.
        /// </summary>
        private async Task DoLoginWelsalia(LoadingOperation? operation, bool autoConnect)
        {
            IsRedSelected = false;
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.TENANT_KEY), out string? savedTenant, null!);
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.USER_KEY), out string? savedUser, null!);
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.PASSWORD_KEY), out string? savedPassword, null!);
            Tenant = string.IsNullOrWhiteSpace(Tenant) ? savedTenant : Tenant;
            UserName = string.IsNullOrWhiteSpace(UserName) ? savedUser : UserName;
            Password = string.IsNullOrWhiteSpace(Password) ? savedPassword : Password;

            if (string.IsNullOrWhiteSpace(Tenant) || string.IsNullOrWhiteSpace(UserName) || string.IsNullOrWhiteSpace(Password))
            {
                SubpageIndex = 0;
                AutoConnectCompletedEvent.Set();
                return;
            }

            MobileWorkspace.Current.IsAutoConnecting = autoConnect;
            token = await MobileWorkspace.WelsaliaLogin(RegistryService, PlatformService, DialogService, Tenant!, UserName!, Password!);
            if (string.IsNullOrWhiteSpace(token))
            {
                AutoConnectCompletedEvent.Set();
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LoginFail, DialogMessageType.Warning));
                return;
            }

            RegistryService.TrySetValue("Token", token);
            ButtonText = ApplicaStrings.Connect;
            await RemotePlantsViewModel.Init(false, operation, autoConnect, ConnectionType.WELSALIA);
            SubpageIndex = RemotePlantsViewModel.IsContentAvailable ? 1 : 0;
            AutoConnectCompletedEvent.Set();
        }

        /// <summary>
        /// Shows the Red cloud: its plants when a Red token is saved, else the Red login web view.
        /// </summary>
        private async Task ShowRedConnectionPage(LoadingOperation? operation, bool autoConnect)
        {
            IsRedSelected = true;
            PageIndex = 4;
            RegistryService.TryGetValue("RedRefreshToken", out string? refreshToken, null!);
            if (!string.IsNullOrWhiteSpace(refreshToken))
            {
                var refreshed = await RedAPI.RefreshPriberoJsonToken(refreshToken!);
                var authentication = string.IsNullOrWhiteSpace(refreshed.contentJson) ? null : JsonConvert.DeserializeObject<PriberoAuthenticationResponse>(refreshed.contentJson);
                if (!string.IsNullOrWhiteSpace(authentication?.AccessToken))
                {
                    RegistryService.TrySetValue<string>("RedAuthToken", authentication!.AccessToken);
                    RegistryService.TrySetValue<string>("RedRefreshToken", authentication.RefreshToken);
                    MobileWorkspace.Current.IsAutoConnecting = autoConnect;
                    await RemotePlantsViewModel.Init(false, operation, autoConnect, ConnectionType.RED);
                    SubpageIndex = RemotePlantsViewModel.IsContentAvailable ? 1 : 0;
                    AutoConnectCompletedEvent.Set();
                    return;
                }
            }

            if (autoConnect)
            {
                // The login needs the user.
                AutoConnectCompletedEvent.Set();
                return;
            }

            await AuthenticateRed(operation, autoConnect);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// The manufacturer specific data of a BLE advertisement: the company id (little-endian), then the kind of device.
        /// </summary>
        public class ManufacturerSpecificData
        {
            /// <summary>
            /// The company id; 0 when the data is too short.
            /// </summary>
            public ushort CompanyId { get; }

            /// <summary>
            /// The kind of device (NONE when unknown or missing).
            /// </summary>
            public PriberoBleDeviceType Type { get; } = PriberoBleDeviceType.NONE;

            public ManufacturerSpecificData(byte[]? data)
            {
                if (data is null || data.Length < 2)
                    return;

                CompanyId = BitConverter.ToUInt16(data, 0);
                if (data.Length > 2 && Enum.IsDefined(typeof(PriberoBleDeviceType), (int)data[2]))
                    Type = (PriberoBleDeviceType)data[2];
            }
        }

        /// <summary>
        /// Discovers the devices on the local network (UDP discovery of <see cref="CommDiscovery"/>) in rounds, until stopped.
        /// </summary>
        public class WifiServiceBrowser
        {
            private CancellationTokenSource? cts;

            /// <summary>
            /// Whether the discovery runs.
            /// </summary>
            public bool IsBrowsing => cts != null;

            /// <summary>
            /// Starts the discovery: <paramref name="onFound"/> gets each device that answers.
            /// </summary>
            public void StartBrowse(int seconds, Action<CommDiscovery.DeviceInfo> onFound)
            {
                StopBrowse();
                var source = new CancellationTokenSource();
                cts = source;
                Task.Run(() =>
                {
                    while (!source.IsCancellationRequested)
                    {
                        foreach (var device in CommDiscovery.Discovery(seconds) ?? new CommDiscovery.DeviceInfo[0])
                        {
                            if (source.IsCancellationRequested)
                                break;
                            onFound(device);
                        }
                    }
                });
            }

            /// <summary>
            /// Stops the discovery.
            /// </summary>
            public void StopBrowse()
            {
                cts?.Cancel();
                cts = null;
            }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The workspace of the device connected to has loaded (then read for the first time): the home screen shows.
        /// </summary>
        private void MobileWorkspace_LoadCompleted(object sender, EventArgs e)
        {
            MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
        }

        private async void OnBleAdvertisementDeviceConnected(CustomBleScanResult dev)
        {
            if (await AutoConnectCompletedEvent.WaitOneAsync(AUTO_CONNECT_TIMEOUT, CancellationToken.None) == false)
            {
                if (BleScanHandler != null)
                {
                    await StopBleScan();
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AutoConnectTimeout, DialogMessageType.Error, DialogButton.OK));
                    AutoConnectCompletedEvent?.Set();
                }
            }
        }

        private async void OnBleDeviceConnected(string deviceName, LoadingOperation operation)
        {
            await DoLoginWelsalia(operation, true);
        }

        private async void OnRedDeviceConnected(string deviceName, LoadingOperation operation)
        {
            await ShowRedConnectionPage(operation, true);
        }

        /// <inheritdoc />
        protected override void OnPlatformServiceStateChanged(WirelessInterfaceState obj)
        {
            Task.Run(async () =>
            {
                var result = await AutoConnectCompletedEvent.WaitOneAsync(AUTO_CONNECT_TIMEOUT, CancellationToken.None);
                if (result == false)
                {
                    if (ServiceBrowser.IsBrowsing)
                    {
                        StopWifiScan();
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.AutoConnectTimeout, DialogMessageType.Error, DialogButton.OK));
                        AutoConnectCompletedEvent?.Set();
                    }
                }
            });
            base.OnPlatformServiceStateChanged(obj);
        }

        #endregion Handlers

        #region Private Methods

        private async Task DoLoginStonehenge(LoadingOperation operation, bool autoConnect)
        {
            if (IsRedSelected)
                return;
            if (await PlatformService.IsConnectedAsync(5000))
            {
                ObvaVex.IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                {
                    if (!autoConnect)
                    {
                        PageTitle = ApplicaStrings.Remote;
                        Title = ApplicaStrings.CloudLogin.ToUpper();
                        token = null;
                        PageIndex = 3;
                        SubpageIndex = 2;
                    }
                });
                await RefreshToken(operation, autoConnect);
            }
            else
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Network, DialogButton.OK));
        }

        #endregion

        #region NFC Handlers

        private async void NfcService_FoundNfcTagConnected(object sender, NFCHeaderEventArg e)
        {
            try
            {
                MobileWorkspace.Current.ConnectionType = ConnectionType.NFC;
                if (await MobileWorkspace.Current.LoadWorkspaceNFC(e.NfcHeader))
                {
                    await MobileWorkspace.Current.NfcManager.ReadCachedDataRequest();
                }
                else if (Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.iOS) // Read modules and cache 
                    await MobileWorkspace.Current.NfcManager.ReadHeaderAndCacheDataRequest((p, ti) => { Progress = p / ti; });
            }
            catch (Exception)
            {
            }
        }

        private async void NfcService_NfcReadDataCompleted(object sender, byte[] e)
        {
            if (e != default(byte[]) && string.IsNullOrWhiteSpace(MobileWorkspace.Current.SetProfile()))
            {
                var firebasePerformanceService = IoC.Instance.Resolve<IFirebasePerformanceService>();
                firebasePerformanceService?.StartTrace("Perf_ConnectSteps");
                MobileWorkspace.Current.NfcManager.NfcReadDataCompleted -= MobileWorkspace.Current.NfcService_NfcReadDataCompleted;
                MobileWorkspace.Current.NfcManager.NfcReadDataCompleted += MobileWorkspace.Current.NfcService_NfcReadDataCompleted;

                (MobileWorkspace.Current.ErrorWizard, MobileWorkspace.Current.Wizard) =
                    Pribero.Compiler.Helpers.WizardHelper.LoadAndValidate(MobileWorkspace.Current.Paths.WizardPath);

                // Firebase log event
                var firebaseAnalyticsService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                firebaseAnalyticsService?.PutString("pribero_Connect_connection_type",
                        $"{MobileWorkspace.Current.ConnectionType}");
                firebaseAnalyticsService?.PutString("pribero_Connect_autoconnection",
                        $"{MobileWorkspace.Current.IsAutoConnecting}");
                firebaseAnalyticsService?.PutString("pribero_Connect_channel_password",
                        $"{MobileWorkspace.Current.IsChannelPasswordProtected}");
                firebaseAnalyticsService?.PutString("pribero_Connect_hw_core", "STONE");
                firebaseAnalyticsService?.PutLong("pribero_Connect_hw_code", (long)MobileWorkspace.Current.HWCode);
                firebaseAnalyticsService?.PutLong("pribero_Connect_hw_type", MobileWorkspace.Current.MachineType);
                firebaseAnalyticsService?.PutString("pribero_Connect_hw_os", ((WorkspaceManagerViewModel)MobileWorkspace.Current).DeviceInfo?.FirmwareVersion);
                firebaseAnalyticsService?.PutString("pribero_Connect_oem_id", MobileWorkspace.Current.Paths?.OemId);
                firebaseAnalyticsService?.PutString("pribero_Connect_machine_code", MobileWorkspace.Current.Paths?.MachineCode);
                firebaseAnalyticsService?.PutString("pribero_Connect_project_guid", $"{MobileWorkspace.Current.CurrentCommissioningInfo.Info?.Guid}");
                firebaseAnalyticsService?.PutString("pribero_Connect_project_ver", MobileWorkspace.Current.CurrentCommissioningInfo.Info?.Version ?? "");
                var env = MobileWorkspace.Current.GetEnvironment();
                if (string.IsNullOrWhiteSpace(env))
                    env = "PUBLIC";
                firebaseAnalyticsService?.PutString("pribero_Connect_cm_env", env ?? "");
                firebaseAnalyticsService?.PutString("pribero_Connect_profile", ((WorkspaceManagerViewModel)MobileWorkspace.Current).ActiveProfile?.Name ?? "");
                firebaseAnalyticsService?.LogEvent("Action_Connect");

                firebasePerformanceService?.SendTrace(
                    new string[]
                    {
                        "pribero_ConnectSteps_deviceInfo",
                        "pribero_ConnectSteps_step1",
                        "pribero_ConnectSteps_step2",
                        "pribero_ConnectSteps_step3",
                        "pribero_ConnectSteps_step4"
                    },
                    new string[]
                    {
                        $"{MobileWorkspace.Current.HWCode}|{MobileWorkspace.Current.MachineType}|{MobileWorkspace.Current.CurrentCommissioningInfo.Info?.Guid}|{MobileWorkspace.Current.CurrentCommissioningInfo.Info?.Version}",
                        MobileWorkspace.Current.NFCDurationStep1,
                        MobileWorkspace.Current.NFCDurationStep2,
                        "0",
                        MobileWorkspace.Current.NFCDurationStep4
                    }
                );

                RegistryService.TrySetValue<ConnectionType>("AutoConnectType", ConnectionType.NFC);
                OnPropertyChanged("IsReconnectVisible");
                OnPropertyChanged("ReconnectSubtitle");

                MobileWorkspace.Current.OnLoadCompleted();
            }
            else
            {
                await MobileWorkspace.Current.Close(false);
                MobileWorkspace.Current.NfcManager.NfcReadDataCompleted += NfcService_NfcReadDataCompleted;
                await MobileWorkspace.Current.NfcManager.ReadHeaderAndCacheDataRequest((p, t) => { Progress = p / t; });
            }
        }
        #endregion
    }
}
