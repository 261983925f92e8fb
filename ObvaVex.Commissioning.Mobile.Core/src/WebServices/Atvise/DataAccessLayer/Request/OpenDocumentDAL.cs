/*
 * Builds an OpenDocumentRequest from the parsed body. The four fields keyword, path, bookmark and
 * navBarTitle are copied unchanged, each only when its key exists, so missing ones stay null.
 * Unlike in the parameter loaders, no field is normalised, so path keeps all of its segments.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;


namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class OpenDocumentDAL : AtviseRequestLoader<OpenDocumentRequest>
    {
        protected override OpenDocumentRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new OpenDocumentRequest();

            if (dataCollection.ContainsKey("keyword"))
            {
                request.keyword = dataCollection["keyword"];
            }

            if (dataCollection.ContainsKey("path"))
            {
                request.path = dataCollection["path"];
            }

            if (dataCollection.ContainsKey("bookmark"))
            {
                request.bookmark = dataCollection["bookmark"];
            }

            if (dataCollection.ContainsKey("navBarTitle"))
            {
                request.navBarTitle = dataCollection["navBarTitle"];
            }

            return request;
        }
    }
}
