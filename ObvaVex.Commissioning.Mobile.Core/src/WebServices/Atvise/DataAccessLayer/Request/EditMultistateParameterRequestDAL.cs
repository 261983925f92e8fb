/*
 * Builds an EditMultistateParameterRequest from the parsed body. Each of the three fields is set
 * only when its key is present, so any that are absent remain null.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class EditMultistateParameterRequestDAL : AtviseRequestLoader<EditMultistateParameterRequest>
    {
        protected override EditMultistateParameterRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new EditMultistateParameterRequest();

            if (dataCollection.ContainsKey("paramName"))
            {
                // Normalises the name through ParameterInfoDAL.GetParameterNameFromAtviseString,
                // so "group | Speed" is stored as "Speed". The index and values fields below are
                // copied unchanged.
                request.paramName = ParameterInfoDAL.GetParameterNameFromAtviseString(dataCollection["paramName"]);
            }

            if (dataCollection.ContainsKey("index"))
            {
                request.index = dataCollection["index"];
            }

            if (dataCollection.ContainsKey("values"))
            {
                request.values = dataCollection["values"];
            }

            return request;
        }
    }
}
