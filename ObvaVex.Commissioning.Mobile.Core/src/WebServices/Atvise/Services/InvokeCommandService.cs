/*
 * Runs a command named in the request. The NFC commands issue write or read requests through the
 * workspace's NfcManager, and the export commands run the report command of a new
 * AlarmListViewModel. An unknown command throws ArgumentException instead of producing a response.
 * Every path that returns marks the result executed.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    /// <summary>
    /// Service that manages the invokeCommand command
    /// </summary>
    public class InvokeCommandService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            InvokeCommandDAL invokeCommandDAL = new InvokeCommandDAL();
            InvokeCommandRequest invokeCommandRequest = invokeCommandDAL.ReadAtviseRequestData(request);

            return ComposeAtviseResponse(invokeCommandRequest);
        }

        /// <summary>
        /// The initial notExcecuted value is replaced before every return, because an unknown
        /// command throws rather than breaking out of the switch.
        /// </summary>
        protected InvokeCommandResponse ComposeAtviseResponse(InvokeCommandRequest invokeCommandRequest)
        {
            InvokeCommandResponse response = new InvokeCommandResponse()
            {
                result = InvokeCommandResponseResult.notExcecuted
            };

            switch (invokeCommandRequest.command) {
                case "nfcWrite":
                    MobileWorkspace.Current.NfcManager.WriteRequest();
                    break;
                case "nfcRead":
                    MobileWorkspace.Current.NfcManager.ReadRequest();
                    break;
                case "exportAlarmsLog":
                    AlarmListViewModel activeAlarmsViewModel = new AlarmListViewModel();
                    // If SendReportCommand is null, nothing is exported, but the response still
                    // reports executed.
                    activeAlarmsViewModel.SendReportCommand?.Execute(null);
                    break;
                case "exportAlarmsLogHistory":
                    AlarmListViewModel alarmsHistoryViewModel = new AlarmListViewModel();
                    // This export differs from the active-alarms export only by calling
                    // ShowHistoryPage on the new view model before running its report command.
                    alarmsHistoryViewModel.ShowHistoryPage();
                    alarmsHistoryViewModel.SendReportCommand?.Execute(null);
                    break;
                default:
                    throw new ArgumentException($"Command {invokeCommandRequest.command} not managed");
            }

            response.result = InvokeCommandResponseResult.executed;

            return response;
        }
    }
}
