/*
 * Handles Bluetooth LE devices found by a scan and the connection to one of them.
 * ManageDeviceDiscovered either connects straight away to the device remembered for auto-connect,
 * or adds or updates advertising devices in DevicesBle for the user to pick. ConnectToDeviceAsync
 * connects the legacy manager over BleChannel and settles the Modbus node: remembered, fixed at 1
 * for PJ and ACU, or asked from the user. It then reads the report slave ID, unlocks the device
 * and takes the standard or the legacy branch, checking LoadingOperation cancellation between
 * steps.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Modbus.Message;
using Newtonsoft.Json.Linq;
using Plugin.BluetoothLE;

using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DeviceType = ObvaVex.Commissioning.Mobile.Services.DeviceType;


#nullable enable

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class ConnectionViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Scan results are ignored while a connection is under way or after the loading operation
        /// was canceled.
        /// </summary>
        public async Task ManageDeviceDiscovered(IScanResult result, LoadingOperation? operation, bool autoconnect)
        {
            if (IsConnecting || operation is not null && operation.IsCanceled)
                return;

            // In auto-connect mode a result is only matched by local name against the
            // "AutoConnectDevice" registry value. Non-matching devices are ignored and none is
            // added to the list.
            if (autoconnect)
            {
                RegistryService.TryGetValue<string>("AutoConnectDevice", out string? autoConnectBleDevice, null!);

                if (result.AdvertisementData.LocalName == autoConnectBleDevice)
                {
                    await ConnectToDeviceAsync(result, operation, autoconnect);
                }

                return;
            }

            // Prima di elaborare messaggio advertising, attendo disponibilità lock
            await semaphoreSlim.WaitAsync();

            // The semaphore taken above handles one scan result at a time, so two reports of the
            // same device cannot both miss it in DevicesBle and add it twice. It is released in
            // finally even when processing fails.
            try
            {
                // Estrazione opzionale chiave Pribero da dati advertising
                // In questo caso controllo anche che il device contenga almeno un LocalName
                if (
                        result.AdvertisementData.ManufacturerData is not null &&
                        BitConverter.ToUInt16(result.AdvertisementData.ManufacturerData, 0) == PRIBERO_MANUFACTURER_KEY &&
                        !string.IsNullOrEmpty(result.AdvertisementData.LocalName)
                    )
                {
                    // Only devices that advertise a local name, and whose manufacturer data starts
                    // with PRIBERO_MANUFACTURER_KEY (read as a UInt16 from its first two bytes),
                    // get here. They are matched to list entries by device UUID. Data shorter than
                    // two bytes makes BitConverter throw, and the empty catch leaves that device
                    // out.
                    CustomBleScanResult? customScanResult = DevicesBle.FirstOrDefault(t => t.Result.Device.Uuid == result.Device.Uuid);

                    if (customScanResult is null)
                    {
                        // Additions to the list happen on the UI thread. Later reports of the same
                        // device only refresh the existing entry.
                        await DispatcherService.ExecuteOnUiThreadAsync(async () =>
                        {
                            // Se non contenuto, aggiungo
                            DevicesBle.Add(new CustomBleScanResult(result));

                            OnPropertyChanged(nameof(ShowBleList));

                            await Task.Delay(100);
                        });
                    }
                    else
                    {
                        // Ho trovato il campo. Lo aggiorno e basta
                        customScanResult.Update(result);
                    }

                    OnPropertyChanged(nameof(ShowBleIssueMessage));
                }

            }
            catch
            {
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        public async Task ConnectToDeviceAsync(IScanResult bleDevice, LoadingOperation? operation, bool autoConnect)
        {
            // The manufacturer data gives the device type, which later chooses the Modbus node and
            // the branch. The connection itself goes through BleChannel, not bleDevice.
            ManufacturerSpecificData manufacturerSpecificData = new ManufacturerSpecificData(bleDevice.AdvertisementData.ManufacturerData);

            if (operation is not null && operation.IsCanceled)
            {
                AutoConnectCompletedEvent?.Set();
                return;
            }

            MobileWorkspace.Current.IsAutoConnecting = autoConnect;
            MobileWorkspace.Current.ConnectionType = ConnectionType.BLUETOOTH;

            // Actually connect from the completed device advertisements.
            var errcode = MobileWorkspace.Current.LegacyManager.Connect(BleChannel);

            // On failure the event is set and the manager disconnected before any message is
            // shown. Verbose mode shows the error description with a Help button that runs
            // ShowBleTips. A missing pairing shows the pairing notice, an authentication error
            // shows nothing, and any other error asks the user to retry.
            if (errcode != Err.Ok)
            {
                AutoConnectCompletedEvent?.Set();
                MobileWorkspace.Current.LegacyManager.Disconnect(null);

                if (PlatformService.IsVerboseDebugEnabled)
                {
                    DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + Environment.NewLine + CommErr.GetErrDescr(errcode));

                    await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(
                        new DialogMessageSettings(
                            message: Environment.NewLine + CommErr.GetErrDescr(errcode),
                            title: CommissioningStrings.DiagnosisInfo,
                            new Action[] { null!, ShowBleTips },
                            DialogMessageType.Error,
                            buttons: DialogButton.OK | DialogButton.OkHelp));
                }
                else if (errcode == Err.Bluetooth_NotPaired)
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.CheckPairingNotify ?? "");

                    await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(
                        new DialogMessageSettings(
                            message: ApplicaStrings.CheckPairingNotify ?? "",
                            title: ApplicaStrings.Error));
                }
                else if (errcode != Err.Bluetooth_Auth)
                {
                    DebugLogsUtils.WriteLine(ApplicaStrings.UnableToConnect + ":" + ApplicaStrings.PleaseRetry);
                    await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(
                        new DialogMessageSettings(
                            message: ApplicaStrings.UnableToConnect + Environment.NewLine + ApplicaStrings.PleaseRetry,
                            title: ApplicaStrings.Retry));
                }

                // A manual attempt restarts scanning without awaiting it, so the list refills; an
                // auto-connect does not restart it.
                if (!autoConnect)
                    // Relaunch soon
                    ScanDevicesAsync();

                return;

            }
            else
            {

                // Cancellation is checked again now that a channel is open, so the channel is
                // disconnected before leaving.
                if(operation is not null && operation.IsCanceled)
                {               
                    BleChannel?.Disconnect();
                    AutoConnectCompletedEvent?.Set();
                    return;
                }

                string? bleSystemAlias = bleDevice.AdvertisementData.LocalName;
                byte? nodeAutoconnect = null;

                // The node is chosen in order. For auto-connect, the node stored under this
                // device's name is used if it parses as a byte. Otherwise PJ and ACU devices use
                // node 1, and any other device asks the user.
                if (autoConnect){

                   RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("ModbusNode", bleSystemAlias ?? string.Empty), out var cParam, null!);
                   if (byte.TryParse(cParam, out var c))
                   {
                        nodeAutoconnect = c;
                   }
                }

                if (nodeAutoconnect is null)
                nodeAutoconnect = (manufacturerSpecificData.Type == PriberoBleDeviceType.PJ || manufacturerSpecificData.Type == PriberoBleDeviceType.ACU) ? 1 : null;
   
                // Ask Modbus node to interact
                if (nodeAutoconnect is null)
                {
                    RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("ModbusNode", bleSystemAlias ?? string.Empty), out string? valueDefault, "1");

                    // The validator accepts only 1 to 247, the Modbus slave address range: "0"
                    // fails the range test and "300" fails byte parsing. The default shown is the
                    // node remembered for this device name, or "1".
                    string? valueModbus = DialogService.RequestInput(new("(1-247)", ApplicaStrings.DigitModbusNode, DialogInputType.NumberOnly, null, (s) =>
                            {
                                if(!byte.TryParse(s, out var b) || b<1 || b>247)
                                   return string.Format(ApplicaStrings.ValueMustBeBetween, 1, 247);

                                return null;
                            })
                        {DefaultValue=valueDefault});

                    // An empty answer ends the attempt. Scanning restarts here even for
                    // auto-connect, and the verbose message is waited on synchronously.
                    if (string.IsNullOrWhiteSpace(valueModbus) || !byte.TryParse(valueModbus, out var modbus_node))
                    {
                        AutoConnectCompletedEvent?.Set();
                        MobileWorkspace.Current.LegacyManager.Disconnect(null);

                        if (PlatformService.IsVerboseDebugEnabled)
                        {
                            string errorDescr = Environment.NewLine + "Blank or incorrect modbus node";
                            DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + errorDescr);
                            ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(
                            new DialogMessageSettings(
                                message: errorDescr,
                                title: CommissioningStrings.DiagnosisInfo)).GetAwaiter().GetResult();
                        }

                        ScanDevicesAsync();
                        return;
                    }

                    // Else save host node for the vendor specific modem 
                    RegistryService.TrySetValue(RegistryKeys.GetProductKey("ModbusNode", bleSystemAlias ?? string.Empty), valueModbus);
                    nodeAutoconnect = modbus_node;
                }

                try
                {
                    // Failing to take the wake lock ends the attempt. When no wake lock service
                    // resolves, the call is skipped and connecting goes on.
                    IoC.Instance.Resolve<IWakeLockService>()?.Acquire("connection");
                }
                catch
                {
                    BleChannel?.Disconnect();
                    AutoConnectCompletedEvent?.Set();
                    return;
                }

                // The report slave ID request goes to the chosen node. A null result is not
                // handled here; it is passed to UnlockBleDevice as is and decides the branch
                // below.
                ModbusReportSlaveResponse? slaveIDResponse = MobileWorkspace.Current.GetReportSlaveID(BleChannel, nodeAutoconnect.Value);

                if(operation is not null && operation.IsCanceled)
                {               
                    BleChannel?.Disconnect();
                    AutoConnectCompletedEvent?.Set();
                    return;
                }

                await UnlockBleDevice(slaveIDResponse);

                // No slave ID response, or a connected device type of STONE, takes the standard
                // branch with LegacyTarget false. That branch uses slave address 1 when there is
                // no response; anything else takes the legacy branch.
                if (slaveIDResponse is null || MobileWorkspace.Current.ConnectedDeviceType == DeviceType.STONE)
                {  
                    MobileWorkspace.Current.LegacyTarget = false;

                    ManageStandardBranch(
                        BleChannel,
                        BleChannel.BLEConfig.DeviceGuid,
                        bleDevice.Device,
                        bleDevice.AdvertisementData?.LocalName,
                        slaveIDResponse?.SlaveAddress ?? 0x01);

                }
                else {

                    MobileWorkspace.Current.LegacyTarget = true;

                    // Only PJ becomes DeviceType.PJ, while ACU and every other type become PCO.
                    // The PJ check is passed as both of the two arguments after false.
                    if (manufacturerSpecificData.Type == PriberoBleDeviceType.PJ)
                     MobileWorkspace.Current.ConnectedDeviceType = DeviceType.PJ;
                    else
                     MobileWorkspace.Current.ConnectedDeviceType = DeviceType.PCO;

                    ManageLegacyBranch(
                        BleChannel,
                        false, // Not PriberoBleModeRequired
                        manufacturerSpecificData.Type == PriberoBleDeviceType.PJ,
                        manufacturerSpecificData.Type == PriberoBleDeviceType.PJ,
                        bleDevice.AdvertisementData?.LocalName ?? string.Empty,
                        slaveIDResponse);


                }

               
                // Reached after either branch returns, marking the connection attempt as finished.
                AutoConnectCompletedEvent?.Set();

            } // Connection OK.
        }

        /// <summary>
        /// Disconnects BleChannel only when the user answers Yes to the warning.
        /// </summary>
        protected async Task RequestBleDisconnectAsync()
        {
            DialogResult answer = await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(
                new DialogMessageSettings(
                    message: ApplicaStrings.DisconnectRequest,
                    title: ApplicaStrings.Warning,
                    DialogMessageType.Warning,
                    buttons: DialogButton.YesNo));

            if (answer == DialogResult.Yes)
                BleChannel.Disconnect();
        }

        /// <summary>
        /// Runs from the Help button of the verbose connection-error dialog, showing the cause of a
        /// failed connection and a suggestion.
        /// </summary>
        protected void ShowBleTips()
        {
            DialogService.ShowTroubleshootingMessage(
                new DialogTroubleshootingSettings(
                    TroubleshootingStrings.UnableToConnectCause,
                    TroubleshootingStrings.UnableToConnectSuggestion));
        }
    }
}
