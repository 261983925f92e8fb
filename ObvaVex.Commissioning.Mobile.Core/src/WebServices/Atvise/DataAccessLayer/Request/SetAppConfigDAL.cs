/*
 * Builds a SetAppConfigRequest by copying the "key" and "value" entries when they are present; any
 * missing entry leaves its field at its default.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class SetAppConfigDAL : AtviseRequestLoader<SetAppConfigRequest>
    {
        protected override SetAppConfigRequest ReadData(HttpValueCollection dataCollection)
        {
            var data = new SetAppConfigRequest();

            if (dataCollection.ContainsKey("key"))
                data.key = dataCollection["key"];

            if (dataCollection.ContainsKey("value"))
                data.value = dataCollection["value"];

            return data;
        }
    }
}
