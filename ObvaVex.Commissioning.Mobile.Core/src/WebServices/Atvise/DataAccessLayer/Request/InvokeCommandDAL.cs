/*
 * Builds an InvokeCommandRequest by copying the "command" field unchanged. Without the key the
 * command stays null, and other entries in the body are ignored.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class InvokeCommandDAL : AtviseRequestLoader<InvokeCommandRequest>
    {
        protected override InvokeCommandRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new InvokeCommandRequest();

            if (dataCollection.ContainsKey("command"))
            {
                request.command = dataCollection["command"];
            }

            return request;
        }
    }
}
