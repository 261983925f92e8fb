/*
 * Answers a server-info query. Only the name "ServerVersion" is handled; it returns the platform's
 * assembly version with returnCode 0. Any other name returns returnCode 501 with a message that
 * includes the name.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Components.Services;
using ObvaVex.IoC;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class GetServerInfoService: IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            GetServerInfoDAL getServerInfoDAL = new GetServerInfoDAL();
            GetServerInfoRequest getServerInfoRequest = getServerInfoDAL.ReadAtviseRequestData(request);

            // The comparison is exact and case-sensitive, so "serverversion" or a null name gets
            // the 501 reply.
            if (getServerInfoRequest.infoName == "ServerVersion") {
                return new {
                    value = IoC.Instance.Resolve<IPlatformService>().AssemblyVersion,
                    returnCode = 0,
                    returnMessage = "",
                };
            }
            else {
                return new {
                    returnCode = 501,
                    returnMessage = $"[GetServerInfoRequest] Unhanded infoName: {getServerInfoRequest.infoName}",
                };
            }
        }
    }
}
