/*
 * Builds a CurrentStatusRequest from the parsed body, copying only the "displayName" field.
 * Without that key the property stays null, and any other entries in the body are ignored.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class CurrentStatusDAL : AtviseRequestLoader<CurrentStatusRequest>
    {
        protected override CurrentStatusRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new CurrentStatusRequest();

            if (dataCollection.ContainsKey("displayName"))
            {
                request.displayName = dataCollection["displayName"];
            }

            return request;
        }
    }
}
