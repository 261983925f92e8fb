using ObvaVex.Commissioning.Mobile.Features.ProfilePages;
using ObvaVex.Commissioning.Mobile.Features.ProtocolPages;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Core.IO.Contract.Dtos;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Components.Services.Contracts;
using ObvaVex.Core.Profile.Enums;
using ObvaVex.Core.Utils.Extensions;
using ObvaVex.Protocol.TransferLayer.Contract.Dtos;
using ObvaVex.Targeting.TargetLayers;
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

            if (MobileWorkspace.Current.ActiveProfile.Parameters.Where(parameter => parameter.IsModified && parameter.Watch != null).ToList().Count() > 0)
            {
                DialogService.ShowMessage(new DialogMessageSettings(
                    RendarelStrings.UnableToCompleteOperation + Environment.NewLine + RendarelStrings.PleaseApplyOrRevertChanges, null, DialogMessageType.Alert, DialogButton.Ok));
                return false;
            }

            if (isManual)
            {
                if (DialogService.ShowMessage(new DialogMessageSettings(RendarelStrings.SetTimeRequest, null, DialogMessageType.Question, DialogButton.YesNo)) != DialogResult.Yes) return false;
            }

            bool success = false;

            var op = new LoadingOperation(RendarelStrings.PleaseWait, RendarelStrings.Loading, 100);

            await LoadingService.ExecuteOperationAsync(op, () =>
            {
                success = MobileWorkspace.Current.SetCurrentTime();
            });

            await Task.Delay(250);

            if (!MobileWorkspace.Current.IsConnectionAlive)
            {
                var page = IoC.Instance.Resolve<NfcPopupViewModel>();
                page.Title = RendarelStrings.ApproachNFCToWrite;
                page.NfcRequest = NfcRequest.Write;
                page.Appear();
            }
            else DialogService.ShowMessageAsync(new DialogMessageSettings(success ? RendarelStrings.Saved : RendarelStrings.UnknownError, null,
                    success ? DialogMessageType.Information : DialogMessageType.Error, DialogButton.Ok), 2000);

            return success;
        }
    }
}
