/*
 * Builds a GetAppConfigRequest by copying the "key" field, which stays null when absent. Only that
 * one field is read from the body, and every other entry is ignored.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetAppConfigDAL : AtviseRequestLoader<GetAppConfigRequest>
    {
        protected override GetAppConfigRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new GetAppConfigRequest();

            if (dataCollection.ContainsKey("key"))
            {
                request.key = dataCollection["key"];
            }

            return request;
        }
    }
}
