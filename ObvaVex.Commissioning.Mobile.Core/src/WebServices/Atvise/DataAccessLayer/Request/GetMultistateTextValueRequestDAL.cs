/*
 * Builds a GetMultistateTextValueRequest that holds only the parameter name, or null when
 * "paramName" is missing.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetMultistateTextValueRequestDAL : AtviseRequestLoader<GetMultistateTextValueRequest>
    {
        protected override GetMultistateTextValueRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new GetMultistateTextValueRequest();

            if (dataCollection.ContainsKey("paramName"))
            {
                // Normalised like the other loaders: "x | y" yields "y", and "ns/Motor" yields
                // "Motor".
                request.paramName = ParameterInfoDAL.GetParameterNameFromAtviseString(dataCollection["paramName"]);
            }

            return request;
        }
    }
}
