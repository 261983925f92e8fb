/*
 * Lets the user pick a cloud device and opens its workspace. Init stores the connection type, the
 * change-device flag and the loading operation, then fills Options with plant rows from the Red or
 * Welsalia API. Picking a plant row runs LoadDevicesAsync, which refills Options with an optional
 * Back row and the device rows; picking a device row marks it and stores it as selectedDevice.
 * ConnectAsync then fetches the device's model and metrics, hands them to the current workspace,
 * records the device and plant in the static properties and saves their IDs for the next automatic
 * connection.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// The cloud picker of the connection page: the plants of the signed-in cloud account (Welsalia, Tera, or the
    /// gateways of Red), then the devices of the chosen plant; Connect loads the workspace of the chosen device.
    /// </summary>
    public class RemotePlantsViewModel : BaseMobileNavigableViewModel
    {
        #region Fields

        private ConnectionType connectionType;
        /// <summary>
        /// Handed on unchanged to the workspace load that ConnectAsync starts.
        /// </summary>
        private LoadingOperation? operation;
        /// <summary>
        /// When set, the device list gets no Back row, and the open workspace is closed before a
        /// new one loads.
        /// </summary>
        private bool changeDevice;
        /// <summary>
        /// Set by LoadDevicesAsync before any fetch; ConnectAsync takes its plant ID from here.
        /// </summary>
        private IRemotePlant? currentPlant;
        /// <summary>
        /// Set by a tapped device row or by the auto-connect lookup, and cleared on every new
        /// device load so that an old choice cannot outlive its list.
        /// </summary>
        private IRemoteDevice? selectedDevice;
        private bool isContentAvailable;
        private bool isListLoaded;
        private string? buttonText;
        private ICommand? connectCommand;

        #endregion

        #region Properties

        /// <summary>
        /// The device of the current cloud connection.
        /// </summary>
        public static IRemoteDevice? RemoteDevice { get; private set; }

        /// <summary>
        /// The plant of <see cref="RemoteDevice"/>.
        /// </summary>
        public static IRemotePlant? RemotePlant { get; private set; }

        /// <summary>
        /// The rows shown: plants, or the devices of a plant.
        /// </summary>
        public ObservableCollection<OptionAdapter> Options { get; } = new ObservableCollection<OptionAdapter>();

        /// <summary>
        /// Whether the account has plants to show.
        /// </summary>
        public bool IsContentAvailable
        {
            get => isContentAvailable;
            private set => SetProperty(ref isContentAvailable, value);
        }

        /// <summary>
        /// Whether the devices of a plant are listed (the Connect button shows).
        /// </summary>
        public bool IsListLoaded
        {
            get => isListLoaded;
            private set => SetProperty(ref isListLoaded, value);
        }

        /// <summary>
        /// Init resets this to the Connect label.
        /// </summary>
        public string? ButtonText
        {
            get => buttonText;
            set => SetProperty(ref buttonText, value);
        }

        /// <summary>
        /// Connects to the selected device.
        /// </summary>
        public ICommand Connect => connectCommand ??= new DelegateCommand(() => _ = ConnectAsync(operation, false));

        #endregion

        #region Public Methods

        /// <summary>
        /// Lists the plants of the cloud of <paramref name="connectionType"/> (or, when changing device, the devices of the
        /// current plant). With <paramref name="autoConnect"/>, connects to the device saved for the automatic connection.
        /// </summary>
        public async Task Init(bool changeDevice, LoadingOperation? operation, bool autoConnect, ConnectionType connectionType)
        {
            // These values stay in place for the later loads and for the Connect command, which
            // reuses the stored operation.
            this.changeDevice = changeDevice;
            this.operation = operation;
            this.connectionType = connectionType;
            ButtonText = ApplicaStrings.Connect;
            selectedDevice = null;

            // When switching device inside a known plant, only that plant's devices are listed and
            // the auto-connect lookup is skipped.
            if (changeDevice && RemotePlant != null)
            {
                await LoadDevicesAsync(RemotePlant);
                IsContentAvailable = true;
                return;
            }

            await LoadPlantsAsync();

            if (autoConnect)
            {
                // The saved value has the form "plantID|deviceID", as written by ConnectAsync; for
                // example "P1|D7" splits into P1 and D7.
                RegistryService.TryGetValue("AutoConnectDevice", out string? saved, null!);
                string[] ids = saved?.Split('|') ?? new string[0];
                // Any value that does not split into exactly two parts leaves plant null and skips
                // auto-connect. The search runs over the plants that LoadPlantsAsync has just
                // fetched.
                IRemotePlant? plant = ids.Length == 2 ? plants.FirstOrDefault(p => p.ID == ids[0]) : null;
                if (plant != null)
                {
                    await LoadDevicesAsync(plant);
                    // If the saved device is no longer in the plant, nothing connects and the
                    // device list simply stays on screen.
                    selectedDevice = devices.FirstOrDefault(d => d.ID == ids[1]);
                    if (selectedDevice != null)
                        await ConnectAsync(operation, true);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each list is cleared and refilled by its own load method, so it always holds the latest
        /// fetch, which the ID lookups search.
        /// </summary>
        private readonly List<IRemotePlant> plants = new List<IRemotePlant>();
        private readonly List<IRemoteDevice> devices = new List<IRemoteDevice>();

        private bool Verbose => PlatformService.IsVerboseDebugEnabled;

        /// <summary>
        /// Read from the registry on every access, with a separate key for Red, so a sign-in made
        /// elsewhere is picked up on the next load; null when the key is absent.
        /// </summary>
        private string? Token => RegistryService.TryGetValue(connectionType == ConnectionType.RED ? "RedAuthToken" : "Token", out string? value, null!) ? value : null;

        private string? Tenant => RegistryService.TryGetValue(RegistryKeys.GetProductKey("Tenant", RegistryKeys.TENANT_KEY), out string? value, null!) ? value : null;

        private async Task LoadPlantsAsync()
        {
            IsListLoaded = false;
            plants.Clear();

            // Without a token no API is called and the list is emptied.
            if (string.IsNullOrWhiteSpace(Token))
            {
                // Not signed in to this cloud: nothing to list.
                IsContentAvailable = false;
                await ShowOptionsAsync(Enumerable.Empty<OptionAdapter>());
                return;
            }

            string? error;
            if (connectionType == ConnectionType.RED)
            {
                var result = await RedAPI.GetRedGateways(Token!, Verbose);
                error = result.error;
                // Red gateways are wrapped so that the rest of the class handles them like any
                // other plant.
                plants.AddRange(result.gateways?.Select(gateway => (IRemotePlant)new RedGatewayPlant(gateway)) ?? Enumerable.Empty<IRemotePlant>());
            }
            else
            {
                var result = await WelsaliaAPI.GetWelsaliaPlants(Token!, Tenant!, Verbose);
                error = result.error;
                plants.AddRange(result.result ?? Enumerable.Empty<IRemotePlant>());
            }

            // An error is shown, but whatever the call returned is still listed.
            if (!string.IsNullOrEmpty(error))
            {
                DebugLogsUtils.WriteLine(error);
                DialogService.ShowMessage(new DialogMessageSettings(error, DialogMessageType.Warning));
            }

            IsContentAvailable = plants.Count > 0;
            // Each plant row opens that plant's device list when it is tapped.
            await ShowOptionsAsync(plants.Select(plant => new OptionAdapter(plant.ID, plant.Name, string.Empty, _ => LoadDevicesAsync(plant))));
        }

        private async Task LoadDevicesAsync(IRemotePlant plant)
        {
            currentPlant = plant;
            selectedDevice = null;
            devices.Clear();

            string? error;
            if (connectionType == ConnectionType.RED)
            {
                // The Red device result reports its error through a differently cased member than
                // the other results.
                var result = await RedAPI.GetRedGatewayDevices(Token!, plant.ID, Verbose);
                error = result.Error;
                devices.AddRange(result.devices ?? Enumerable.Empty<IRemoteDevice>());
            }
            else
            {
                var result = await WelsaliaAPI.GetWelsaliaDevices(Token!, Tenant!, plant.ID, Verbose);
                error = result.error;
                devices.AddRange(result.result ?? Enumerable.Empty<IRemoteDevice>());
            }

            if (!string.IsNullOrEmpty(error))
            {
                DebugLogsUtils.WriteLine(error);
                DialogService.ShowMessage(new DialogMessageSettings(error, DialogMessageType.Warning));
            }

            var options = new List<OptionAdapter>();
            // The Back row has an empty key, and SelectDeviceAsync relies on that to recognise it;
            // it shows the plant name as its value.
            if (!changeDevice)
                options.Add(new OptionAdapter(string.Empty, ApplicaStrings.Back, plant.Name, _ => LoadPlantsAsync()));
            options.AddRange(devices.Select(device => new OptionAdapter(device.ID, device.Name, string.Empty, SelectDeviceAsync)));
            await ShowOptionsAsync(options);
            // Set only after the rows are shown, so the Connect button appears together with the
            // device list.
            IsListLoaded = true;
        }

        private Task SelectDeviceAsync(OptionAdapter option)
        {
            // Null when no device has this key, and ConnectAsync then shows a listing warning.
            selectedDevice = devices.FirstOrDefault(device => device.ID == option.Key);
            foreach (var item in Options)
                item.Value = item == option ? "\u2713" : (item.Key.Length == 0 ? currentPlant?.Name : string.Empty);
            return Task.CompletedTask;
        }

        private async Task ShowOptionsAsync(IEnumerable<OptionAdapter> options)
        {
            // The options are materialised on the calling thread, so the Select projections run
            // before the switch to the UI thread.
            var list = options.ToList();
            await DispatcherService.ExecuteOnUiThreadAsync(async () =>
            {
                // Options is bound to the view, so it is only cleared and refilled on the UI
                // thread.
                Options.Clear();
                foreach (var option in list)
                    Options.Add(option);
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// Loads the workspace of the selected device through its cloud.
        /// </summary>
        private async Task ConnectAsync(LoadingOperation? operation, bool autoConnect)
        {
            // The selection is copied into locals so that later changes to the fields during the
            // awaits below cannot change what is connected.
            IRemotePlant? plant = currentPlant;
            IRemoteDevice? device = selectedDevice;
            if (plant == null || device == null)
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DeviceListingFailed, DialogMessageType.Warning));
                return;
            }

            // The open workspace is closed before the new device's workspace loads.
            if (changeDevice)
                await MobileWorkspace.Current.Close(false);

            MobileWorkspace.Current.IsAutoConnecting = autoConnect;
            MobileWorkspace.Current.ConnectionType = connectionType;

            if (connectionType == ConnectionType.RED)
            {
                // A Red device gives no identity (cmd 17 data) that LoadWorkspaceRed could start from.
                DebugLogsUtils.WriteLine($"{ApplicaStrings.UnableToLoadWorkspace}: {device.ID}");
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                return;
            }

            string token = Token ?? string.Empty;
            string tenant = Tenant ?? string.Empty;

            var models = await WelsaliaAPI.GetWelsaliaModels(token, tenant, plant.ID, device.ID, Verbose);
            // The main model is preferred, then the first one returned; with no models at all the
            // connection stops below.
            Model? model = models.result?.FirstOrDefault(m => m.IsMain) ?? models.result?.FirstOrDefault();
            var metrics = await WelsaliaAPI.GetWelsaliaMetrics(token, tenant, plant.ID, device.ID, Verbose);
            // A models error takes precedence over a metrics error.
            string? error = models.error ?? metrics.error;
            if (model == null || !string.IsNullOrEmpty(error))
            {
                DebugLogsUtils.WriteLine(error ?? ApplicaStrings.UnableToLoadWorkspace);
                DialogService.ShowMessage(new DialogMessageSettings(error ?? ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                return;
            }

            var welsaliaDevice = device as WelsaliaDevice;
            // The override IDs win when they are not blank. For a device that is not a
            // WelsaliaDevice, both IDs end up null.
            string? oemID = string.IsNullOrWhiteSpace(welsaliaDevice?.OvOemId) ? welsaliaDevice?.OemId : welsaliaDevice!.OvOemId;
            string? machineCode = string.IsNullOrWhiteSpace(welsaliaDevice?.OvMachineCode) ? welsaliaDevice?.MachineCode : welsaliaDevice!.OvMachineCode;
            ParameterInfo[]? parameters = metrics.result?.Select(ToParameterInfo).ToArray();

            // The static properties and the auto-connect entry are only written once every check
            // has passed, so a failed attempt keeps the previous ones.
            RemoteDevice = device;
            RemotePlant = plant;
            RegistryService.TrySetValue<ConnectionType>("AutoConnectType", connectionType);
            // Written in the exact form that Init splits on '|'.
            RegistryService.TrySetValue("AutoConnectDevice", $"{plant.ID}|{device.ID}");

            MobileWorkspace.Current.LoadWorkspaceWelsalia(oemID, model.ID, model.Code, machineCode, parameters, null, token, tenant, plant.ID, device.ID, operation);
        }

        /// <summary>
        /// The parameter of a cloud metric.
        /// </summary>
        private static ParameterInfo ToParameterInfo(IRemoteMetric metric)
        {
            // Metric types other than REAL, BOOL and STRING all map to LINT. The description is
            // the first localized text, or the metric ID when there is none. A null alarm flag
            // counts as false.
            return new ParameterInfo
            {
                Name = metric.ID,
                Description = metric.Descriptions?.Values.FirstOrDefault() ?? metric.ID,
                // The kinds that WelsaliaWatch parses the values of.
                DataKind = metric.Type switch
                {
                    DType.REAL => DataKind.LREAL,
                    DType.BOOL => DataKind.BOOL,
                    DType.STRING => DataKind.STRING,
                    _ => DataKind.LINT,
                },
                ReadOnly = metric.ReadOnly,
                Alarm = metric.IsAlarm ?? false,
                Min = metric.Min,
                Max = metric.Max,
                UoM = metric.UoMLabel,
            };
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// A Red gateway shown as a plant: its devices are those behind it.
        /// </summary>
        private class RedGatewayPlant : IRemotePlant
        {
            public RedGatewayPlant(RedGateway gateway)
            {
                ID = gateway.ID;
                // A gateway without a name is listed under its ID.
                Name = gateway.Name ?? gateway.ID;
            }

            public string ID { get; }

            public string Name { get; }
        }

        #endregion
    }
}
