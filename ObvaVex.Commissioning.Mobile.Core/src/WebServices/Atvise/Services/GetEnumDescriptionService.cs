/*
 * Returns the multistate text of a named profile parameter. The request is read, its parameter
 * name is replaced with the form returned by AtviseUtilities, and that name is looked up in the
 * workspace's active profile. The parameter's MultistateValue is then copied into the response.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using System;
using System.Net;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.ViewModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class GetEnumDescriptionService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            GetMultistateTextValueResponse response = new GetMultistateTextValueResponse();
            GetMultistateTextValueRequestDAL getMultistateTextValueRequestDAL = new GetMultistateTextValueRequestDAL();
            GetMultistateTextValueRequest getMultistateTextValueRequest = getMultistateTextValueRequestDAL.ReadAtviseRequestData(request);

            // The request object is updated in place, so the lookup uses the converted name rather
            // than the raw one.
            getMultistateTextValueRequest.paramName = AtviseUtilities.GetParameterTrimmedName(getMultistateTextValueRequest.paramName);

            // When the name is not found or maps to null, result keeps its default and the
            // response is still returned.
            if (MobileWorkspace.Current.ActiveProfile.TryGetParameter(getMultistateTextValueRequest.paramName, out ProfileParameter param) && param != null) {
                response.result = param.MultistateValue;
            }

            return response;
        }
    }
}
