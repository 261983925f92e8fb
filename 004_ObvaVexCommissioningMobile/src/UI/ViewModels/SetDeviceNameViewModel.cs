using ObvaVex.Commissioning.Mobile.Features.ProfilePages;
using ObvaVex.Commissioning.Mobile.Features.ProtocolPages;
using ObvaVex.Commissioning.Mobile.Helpers;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Core.IO.Contract.Dtos;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Components.Services.Contracts;
using ObvaVex.Core.Utils.Extensions;
using ObvaVex.Protocol.Services;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.TargetLayers;
using System;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SetDeviceNameViewModel : BaseMobileNavigableViewModel
    {

        public void SetDeviceName()
        {
            if (!(MobileWorkspace.Current.Channel is CommChannelBluetoothLE ble)) return;

            string deviceName = DialogService.RequestInput(new DialogInputSettings(RendarelStrings.NewDeviceNameRequest, null, DialogInputType.Text, RendarelStrings.Name, Validate));

            if (deviceName == null) return;

            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ChangeBleName");

            LoadingService.ExecuteOperationAsync(new LoadingOperation(RendarelStrings.PleaseWait, RendarelStrings.Loading), () =>
            {
                bool operationResult = false;
                if (MobileWorkspace.Current.LegacyTarget)
                {
                    operationResult = MobileWorkspace.Current.SetBleName(deviceName);
                }
                else
                {
                    ((MobileWorkspace.Current as WorkspaceManagerViewModel)?.TargetsManager?.ActiveTarget as RuntimeTarget)?.Master.ExectuteSafeProtoAction(() =>
                    {
                        operationResult = MobileWorkspace.Current.SetBleName(deviceName);
                    });
                }

                DialogService.ShowMessageAsync(new DialogMessageSettings(operationResult ? RendarelStrings.OperationComplete : RendarelStrings.UnableToCompleteOperation, DialogMessageType.Alert, DialogButton.Ok), 2000);
            }); 
        }

        private string Validate(string name)
        {
            if (Encoding.UTF8.GetByteCount(name ?? String.Empty) > 16) return RendarelStrings.NameTooLong;
            return null;
        }
    }
}
