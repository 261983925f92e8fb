/*
 * Asks the user, through a question dialog, whether to disconnect and closes the current mobile
 * workspace only when the answer is Yes.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class LogoutViewModel : BaseMobileNavigableViewModel
    {
        #region Public
        /// <summary>
        /// Returns the dialog's answer to the caller whatever it is, so the caller can act on every
        /// other button as well.
        /// </summary>
        public DialogResult Logout()
        {
            var result = DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DisconnectRequest,
                                                                       ApplicaStrings.Warning,
                                                                       DialogMessageType.Question,
                                                                       DialogButton.CancelNowLater));
            if (result == DialogResult.Yes)
                MobileWorkspace.Current.Close(true).ConfigureAwait(false);

            return result;
        }
        #endregion
    }
}
