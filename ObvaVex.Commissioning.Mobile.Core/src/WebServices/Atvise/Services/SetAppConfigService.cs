/*
 * Applies one key/value setting sent by the client. It replies with an empty header object on
 * success, or with a 501 object naming the key and value otherwise. Only the key
 * "background-color" is handled, and its value is stored on the current workspace once it passes
 * hex-color parsing. Any other key, a null workspace, a rejected color or any exception makes the
 * setting fail.
 */
using System.Net;
using System.Xml.Serialization;

using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
	public class SetAppConfigService : IAtviseResponseService
	{
        /// <summary>
        /// Gets an Atvise compatible response based od the specified request
        /// </summary>
        public object ComposeAtviseResponse(HttpListenerRequest request)
        {
            SetAppConfigDAL req = new SetAppConfigDAL();
            SetAppConfigRequest xmlreq = req.ReadAtviseRequestData(request);

            // Success carries no secondary content, so an empty header with statusCode 0 is
            // returned.
            if (CreateRequestedViewModel(xmlreq))
            {
                //No secundary Content Exists. Return empty header.
                return new
                {
                    contentType = "",
                    statusCode = 0,
                    secondaryContent = ""
                };
            }

            return new
            {
                statusCode = 501,
                message = "[SetAppConfigRequest] Unhandled key: " + xmlreq.key + " or value: " + xmlreq.value
            };
        }

        /// <summary>
        /// Sets the clients accepted app configuration
        /// </summary>
        /// <returns>True if app configuration are set succesfully</returns>
        protected bool CreateRequestedViewModel(SetAppConfigRequest setAppConfigRequest)
        {
            try
            {
                if (MobileWorkspace.Current == null)
                    return false;


                // The key must match exactly and is case-sensitive, so "Background-Color" is
                // refused.
                if (setAppConfigRequest.key == "background-color")
                {
                    try
                    {
                        // Parsed only as a check and the result is discarded; if parsing throws,
                        // the inner catch returns false and nothing is stored.
                        Xamarin.Forms.Color.FromHex(setAppConfigRequest.value);
                        // Stores the client's string as sent, e.g. "#FF0000", not the parsed
                        // color.
                        MobileWorkspace.Current.UIBackgroundColor = setAppConfigRequest.value;
                        return true;
                    }
                    catch { return false; }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
