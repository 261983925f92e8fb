/*
 * Builds a SetVarRequest by copying the "varName" and "varValue" entries when they are present;
 * any missing entry leaves its field at its default.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class SetVarRequestDAL : AtviseRequestLoader<SetVarRequest>
    {
        protected override SetVarRequest ReadData(HttpValueCollection dataCollection)
        {
            var data = new SetVarRequest();

            if (dataCollection.ContainsKey("varName"))
                data.varName = dataCollection["varName"];

            if (dataCollection.ContainsKey("varValue"))
                data.varValue = dataCollection["varValue"];

            return data;
        }
    }
}
