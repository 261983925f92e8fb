/*
 * Builds a SubscribedataRequest from parsed values. It takes every "address[]" value as an array
 * and the single "subscriptionid" value; either field keeps its default when its key is absent.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class SubscribedataRequestDAL : AtviseRequestLoader<SubscribedataRequest>
    {
        private static string KeyAddress = "address[]";
        
        protected override SubscribedataRequest ReadData(HttpValueCollection dataCollection)
        {
            var data = new SubscribedataRequest();

            if (dataCollection.ContainsKey(KeyAddress))
                data.address = dataCollection.GetValues(KeyAddress);

            if (dataCollection.ContainsKey("subscriptionid"))
                data.subscriptionid =  dataCollection["subscriptionid"];

            return data;
        }
    }
}
