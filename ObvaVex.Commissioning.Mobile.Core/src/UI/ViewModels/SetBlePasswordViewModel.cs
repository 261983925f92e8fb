/*
 * Sets a new password on the workspace's Bluetooth LE channel, using the value held in
 * MobileWorkspace.Current.SetBlePassword. The write runs inside a loading operation, and its
 * result decides which dialog the user sees.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SetBlePasswordViewModel : BaseMobileNavigableViewModel
    {

        public void SetBlePassword()
        {
            // Returns without feedback unless the current channel is CommChannelBluetoothLE, so
            // the password is only ever set over BLE.
            if (!(MobileWorkspace.Current.Channel is CommChannelBluetoothLE ble)) return;

            LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Bluetooth), () =>
            {
                var blePasswordResult = ble.SetChannelPassword(MobileWorkspace.Current.SetBlePassword);
                // A null result shows no dialog at all; only true or false produce a message.
                if (blePasswordResult != null)
                {
                    if (blePasswordResult.Value)
                    {
                        // On success the workspace is closed with true before the completion
                        // message appears.
                        MobileWorkspace.Current.Close(true).ConfigureAwait(false);
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.OperationComplete, DialogMessageType.Information, DialogButton.OK));
                    }
                    else DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation, DialogMessageType.Information, DialogButton.OK));
                }
            });

        }

    }
}
