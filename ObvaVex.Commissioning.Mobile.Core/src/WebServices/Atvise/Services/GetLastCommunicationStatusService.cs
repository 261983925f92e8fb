/*
 * Reports the last communication status and its edit time from the CommunicationStatusService
 * resolved from the container. The result is always marked processed, whatever that status is.
 */
using System;
using System.Net;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using ObvaVex.Commissioning.Services;
using ObvaVex.IoC;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class GetLastCommunicationStatusService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            CommunicationStatusService communicationStatusService = IoC.Instance.Resolve<CommunicationStatusService>();

            return new GetLastCommunicationStatusResponse() {
                result = CurrentStatusResult.processed,
                status = communicationStatusService.LastStatus,
                date = communicationStatusService.LastEditTime
            };
        }
    }
}
