/*
 * Writes the current time to the device and returns whether the write succeeded. It first refuses
 * if any watched parameter in the active profile has unapplied changes, and it asks for
 * confirmation when the call is manual. The write runs inside a loading operation. After a 250 ms
 * pause, the connection state picks the follow-up: an NFC write popup if the connection is gone,
 * otherwise a saved or error message.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SetTimeViewModel : BaseMobileNavigableViewModel
    {
        public async Task<bool> SetTime(bool isManual = true)
        {
            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_SetDateTime");

            // Blocks when any parameter is both modified and has a Watch, returning false before
            // any confirmation or write.
            if (MobileWorkspace.Current.ActiveProfile.Parameters.Where(parameter => parameter.IsModified && parameter.Watch != null).ToList().Count() > 0)
            {
                DialogService.ShowMessage(new DialogMessageSettings(
                    ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, null, DialogMessageType.Information, DialogButton.OK));
                return false;
            }

            if (isManual)
            {
                // Callers passing isManual false skip this prompt; any answer other than Yes
                // returns false.
                if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.SetTimeRequest, null, DialogMessageType.Question, DialogButton.YesNo)) != DialogResult.Yes) return false;
            }

            bool success = false;

            var op = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 100);

            await LoadingService.ExecuteOperationAsync(op, () =>
            {
                // The lambda captures success, which is read only after the awaited operation
                // finishes.
                success = MobileWorkspace.Current.SetCurrentTime();
            });

            await Task.Delay(250);

            // When the connection is no longer alive, the NFC write popup replaces the result
            // dialog, but success is still returned.
            if (!MobileWorkspace.Current.IsConnectionAlive)
            {
                var page = IoC.Instance.Resolve<NfcPopupViewModel>();
                page.Title = ApplicaStrings.ApproachNFCToWrite;
                page.NfcRequest = NfcRequest.Write;
                page.Appear();
            }
            else DialogService.ShowMessageAsync(new DialogMessageSettings(success ? ApplicaStrings.Saved : ApplicaStrings.UnknownError, null,
                    success ? DialogMessageType.Information : DialogMessageType.Error, DialogButton.OK), 2000);

            return success;
        }
    }
}
