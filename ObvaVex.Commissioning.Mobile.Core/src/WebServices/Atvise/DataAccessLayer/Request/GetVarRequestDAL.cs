/*
 * Builds a GetVarRequest by copying the "varName" field unchanged. When the key is missing,
 * varName stays null and no error is raised.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetVarRequestDAL : AtviseRequestLoader<GetVarRequest>
    {
        protected override GetVarRequest ReadData(HttpValueCollection dataCollection)
        {

            var request = new GetVarRequest();

            if (dataCollection.ContainsKey("varName"))
            {
                request.varName = dataCollection["varName"];
            }

            return request;
        }
    }
}
