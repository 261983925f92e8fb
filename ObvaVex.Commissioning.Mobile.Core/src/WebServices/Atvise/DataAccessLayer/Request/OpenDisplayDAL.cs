/*
 * Builds an OpenDisplayRequest from the parsed body, copying "displayName" and "navBarTitle" as
 * raw strings. Each is set only when its key is present, so a request without one keeps that
 * property null.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class OpenDisplayDAL : AtviseRequestLoader<OpenDisplayRequest>
    {
        protected override OpenDisplayRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new OpenDisplayRequest();

            if (dataCollection.ContainsKey("displayName"))
            {
                request.displayName = dataCollection["displayName"];
            }

            if (dataCollection.ContainsKey("navBarTitle"))
            {
                request.navBarTitle = dataCollection["navBarTitle"];
            }

            return request;
        }
    }
}
