/*
 * Renames the connected Bluetooth LE device. It asks the user for a name, logs an analytics event,
 * then writes the name inside a loading operation and reports the result in a dialog. Legacy
 * targets get the write directly. Other targets run it through the active RuntimeTarget's
 * Master.ExectuteSafeProtoAction.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.BusinessModels;
using System;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SetDeviceNameViewModel : BaseMobileNavigableViewModel
    {

        public void SetDeviceName()
        {
            if (!(MobileWorkspace.Current.Channel is CommChannelBluetoothLE ble)) return;

            // Validate is handed to the input dialog as its checker; it returns an error string or
            // null.
            string deviceName = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.NewDeviceNameRequest, null, DialogInputType.Default, ApplicaStrings.Name, Validate));

            // A null reply ends the method before any logging or writing happens.
            if (deviceName == null) return;

            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ChangeBleName");

            LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading), () =>
            {
                // Stays false if the non-legacy null-conditional chain finds no active
                // RuntimeTarget, because the action then never runs and the dialog reports
                // failure.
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

                DialogService.ShowMessageAsync(new DialogMessageSettings(operationResult ? ApplicaStrings.OperationComplete : ApplicaStrings.UnableToCompleteOperation, DialogMessageType.Information, DialogButton.OK), 2000);
            }); 
        }

        private string Validate(string name)
        {
            // The limit is 16 UTF-8 bytes, not characters: six 3-byte characters are 18 bytes and
            // are rejected. A null name counts as empty and passes.
            if (Encoding.UTF8.GetByteCount(name ?? String.Empty) > 16) return ApplicaStrings.NameTooLong;
            return null;
        }
    }
}
