/*
 * Builds an AuthorizeRequest from the parsed body by copying the "data" field. When the key is
 * absent, data stays null and no error is raised.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class AuthorizeRequestDAL : AtviseRequestLoader<AuthorizeRequest>
    {
        protected override AuthorizeRequest ReadData(HttpValueCollection dataCollection)
        {
            AuthorizeRequest request = new AuthorizeRequest();

            if (dataCollection.ContainsKey("data"))
            {
                request.data = dataCollection["data"];
            }

            return request;
        }
    }
}
