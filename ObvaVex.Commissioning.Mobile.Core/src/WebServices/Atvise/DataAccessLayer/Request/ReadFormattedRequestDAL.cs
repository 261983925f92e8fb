/*
 * Builds a ReadFormattedRequest from parsed request values. It copies the single "address" value
 * when that key is present and otherwise leaves the field at its default.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class ReadFormattedRequestDAL : AtviseRequestLoader<ReadFormattedRequest>
    {
        /// <summary>
        /// This key has no brackets and is read as one value, unlike the "address[]" arrays read by
        /// the other request loaders.
        /// </summary>
        private static string KeyAddress = "address";
        
        protected override ReadFormattedRequest ReadData(HttpValueCollection dataCollection)
        {
            var data = new ReadFormattedRequest();

            if (dataCollection.ContainsKey(KeyAddress))
                data.address = dataCollection.Get(KeyAddress);

            return data;
        }
    }
}
