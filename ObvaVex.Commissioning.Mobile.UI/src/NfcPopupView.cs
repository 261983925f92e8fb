/*
 * Popup that starts an NFC scan when it appears, choosing the prompt from the view model's
 * request: a read prompt, a write prompt, or an empty one.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class NfcPopupView : CustomPopupView
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The static pause flag is cleared first, so the manager started below is not left
            // paused.
            NFCManager.IsPaused = false;

            switch ((BindingContext as NfcPopupViewModel)?.NfcRequest)
            {
                case NfcRequest.Read:
                    IoC.Instance.Resolve<BaseNFCManager>().Start(ApplicaStrings.ApproachNFCToRead);
                    break;

                case NfcRequest.Write:
                    IoC.Instance.Resolve<BaseNFCManager>().Start(ApplicaStrings.ApproachNFCToWrite);
                    break;

                // Also reached when the context is not an NfcPopupViewModel, because the null
                // request matches no case.
                default:
                    IoC.Instance.Resolve<BaseNFCManager>().Start(string.Empty);
                    break;
            }

        }
    }
}
