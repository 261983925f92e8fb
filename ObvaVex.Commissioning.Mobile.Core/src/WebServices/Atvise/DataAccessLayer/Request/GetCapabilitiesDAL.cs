/*
 * Builds a GetCapabilitiesRequest by copying the "capability" field as a raw string. When the key
 * is absent the property stays null, and other entries are ignored.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetCapabilitiesDAL : AtviseRequestLoader<GetCapabilitiesRequest>
    {
        protected override GetCapabilitiesRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new GetCapabilitiesRequest();

            if (dataCollection.ContainsKey("capability"))
            {
                request.capability = dataCollection["capability"];
            }

            return request;
        }
    }
}
