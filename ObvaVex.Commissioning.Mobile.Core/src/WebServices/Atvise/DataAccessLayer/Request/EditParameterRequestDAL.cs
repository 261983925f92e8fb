/*
 * Builds an EditParameterRequest that holds just the parameter name, or null when "paramName" is
 * missing.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class EditParameterRequestDAL : AtviseRequestLoader<EditParameterRequest>
    {
        protected override EditParameterRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new EditParameterRequest();

            if (dataCollection.ContainsKey("paramName"))
            {
                // Uses the same normalisation as the other parameter loaders: "a/b" becomes "b",
                // and "/a/b" is kept as it is.
                request.paramName = ParameterInfoDAL.GetParameterNameFromAtviseString(dataCollection["paramName"]);
            }

            return request;
        }
    }
}
