#nullable enable
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Core;
using ObvaVex.Core.Compilers;
using System;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Communication;
using ObvaVex.Commissioning.NFC;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using System.Threading;
using Xamarin.Forms;
using File2CFNet;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Components.Views;
using ObvaVex.Targeting.Interfaces.ObjectListV2;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.ViewModels;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using ptolemaeus;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.UI.ViewModels;
using Xamarin.Essentials;
using ObvaVex.Targeting.Extensions;
using Plugin.BluetoothLE;
using static File2CFNet.FileHelper;
using ObvaVex.Commissioning.Services.Contracts;
using Resources = ObvaVex.Commissioning.Mobile.Resources;
using static ObvaVex.WaitHandleExtension;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    // Local type aliases
    using CommissioningOperation = ObvaVex.CloudServices.CommissioningService.API.Client.CommissioningOperation;
    using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
    using ObvaVex.Commissioning.Mobile.Communication;
    using ObvaVex.Commissioning.Mobile.NFC;
    using ObvaVex.Commissioning.Mobile.Services;
    using ObvaVex.Commissioning.Mobile.Models;
    using StoreService = ObvaVex.Commissioning.Services;
    
    public partial class ConnectionViewModel : BaseMobileNavigableViewModel
    {
        #region Handlers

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
                        PageIndex = 4;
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
                        $"{MobileWorkspace.Current.HWCode}|{MobileWorkspace.Current.MachineType}|{MobileWorkspace.Current.CurrentCommissioningInfo.Info.Guid}|{MobileWorkspace.Current.CurrentCommissioningInfo.Info.Version}",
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
