/*
 * Turns the form-encoded body of an HttpListenerRequest into a typed request model.
 * ReadAtviseRequestData reads the body as text, parses it into an HttpValueCollection, and passes
 * that collection to the subclass's ReadData, which builds the model.
 */
using System.IO;
using System.Net;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public abstract class AtviseRequestLoader<TAtviseRequest> 
        where TAtviseRequest : AtviseRequest
    {
        protected abstract TAtviseRequest ReadData(HttpValueCollection dataCollection);
        public TAtviseRequest ReadAtviseRequestData(HttpListenerRequest request)
        {
            string requestData = null;

            // Disposing the reader also closes the request's input stream, so the body can be read
            // only once.
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                requestData = reader.ReadToEnd();
            }

            var dataCollection = HttpUtility.ParseQueryString(requestData);
            return this.ReadData(dataCollection);
        }
    }
}
