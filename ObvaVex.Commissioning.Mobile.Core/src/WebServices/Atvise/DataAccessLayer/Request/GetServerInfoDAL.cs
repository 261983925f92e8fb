/*
 * Builds a GetServerInfoRequest from the parsed body, copying "infoName" and "infoParam"
 * independently as raw strings. Either may be missing, which leaves that property null. It has the
 * same shape as GetDeviceInfoDAL.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetServerInfoDAL : AtviseRequestLoader<GetServerInfoRequest>
    {
        protected override GetServerInfoRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new GetServerInfoRequest();

            if (dataCollection.ContainsKey("infoName"))
            {
                request.infoName = dataCollection["infoName"];
            }

            if (dataCollection.ContainsKey("infoParam"))
            {
                request.infoParam = dataCollection["infoParam"];
            }

            return request;
        }
    }
}
