/*
 * Returns the value stored under the requested name in the workspace's AtviseVars, wrapped in a
 * GetVarResponse.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Commissioning.Mobile.Services;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class GetVarService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            GetVarRequestDAL getVarRequestDAL = new GetVarRequestDAL();
            GetVarRequest getVarRequest = getVarRequestDAL.ReadAtviseRequestData(request);

            return new GetVarResponse()
            {
                result = GetVar(getVarRequest)
            };
        }

        /// <summary>
        /// A name that is not present gives a null result rather than an error, so a caller cannot
        /// tell a missing variable from one stored as null.
        /// </summary>
        protected Object GetVar(GetVarRequest request)
        {
            if (!MobileWorkspace.Current.AtviseVars.TryGetValue(request.varName, out object ret)) {
                return null;
            }
            else {
                return ret;
            }
        }
    }
}
