/*
 * Builds a GetDeviceInfoRequest from the parsed body, copying "infoName" and "infoParam"
 * independently as raw strings. Either may be missing, which leaves that property null.
 * GetServerInfoDAL reads the same two keys.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetDeviceInfoDAL : AtviseRequestLoader<GetDeviceInfoRequest>
    {
        protected override GetDeviceInfoRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new GetDeviceInfoRequest();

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
