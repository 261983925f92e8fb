using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Components.Services.Contracts;
using ObvaVex.Core.Exceptions;
using ObvaVex.Targeting.TargetLayers;
using ObvaVex.Targeting.Utilitites;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SetBlePasswordViewModel : BaseMobileNavigableViewModel
    {

        public void SetBlePassword()
        {
            if (!(MobileWorkspace.Current.Channel is CommChannelBluetoothLE ble)) return;

            LoadingService.ExecuteOperationAsync(new LoadingOperation(RendarelStrings.PleaseWait, RendarelStrings.Bluetooth), () =>
            {
                var blePasswordResult = ble.SetChannelPassword(MobileWorkspace.Current.SetBlePassword);
                if (blePasswordResult != null)
                {
                    if (blePasswordResult.Value)
                    {
                        MobileWorkspace.Current.Close(true).ConfigureAwait(false);
                        DialogService.ShowMessage(new DialogMessageSettings(RendarelStrings.OperationComplete, DialogMessageType.Alert, DialogButton.Ok));
                    }
                    else DialogService.ShowMessage(new DialogMessageSettings(RendarelStrings.UnableToCompleteOperation, DialogMessageType.Alert, DialogButton.Ok));
                }
            });

        }

    }
}
