/*
 * Builds a WriteRequest by reading every "address[]" value and every "value[]" value as separate
 * arrays. Each array is set only when its key is present.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class WriteRequestDAL : AtviseRequestLoader<WriteRequest>
    {
        private static string KeyAddress = "address[]";
        private static string KeyValue = "value[]";

        protected override WriteRequest ReadData(HttpValueCollection dataCollection)
        {
            var data = new WriteRequest();

            if (dataCollection.ContainsKey(KeyAddress))
                data.address = dataCollection.GetValues(KeyAddress);

            if (dataCollection.ContainsKey(KeyValue))
                data.value = dataCollection.GetValues(KeyValue);

            return data;
        }
    }
}
