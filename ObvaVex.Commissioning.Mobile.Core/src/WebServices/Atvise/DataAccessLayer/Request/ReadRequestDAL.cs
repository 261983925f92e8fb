/*
 * Builds a ReadRequest by copying every "address[]" value into its address field, or by leaving
 * the field at its default when the key is absent.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class ReadRequestDAL : AtviseRequestLoader<ReadRequest>
    {
        private static string KeyAddress = "address[]";
        
        protected override ReadRequest ReadData(HttpValueCollection dataCollection)
        {
            var data = new ReadRequest();

            if (dataCollection.ContainsKey(KeyAddress))
                data.address = dataCollection.GetValues(KeyAddress);

            return data;
        }
    }
}
