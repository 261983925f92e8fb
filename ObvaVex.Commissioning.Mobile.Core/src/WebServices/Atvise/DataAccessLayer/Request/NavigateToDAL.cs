/*
 * Builds a NavigateToRequest from the parsed body. Each of the eight fields is filled only when
 * its key is present, so missing ones stay null. Seven are copied as raw strings; the parameter
 * list is the only one that is transformed.
 */
using System.Linq;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class NavigateToDAL : AtviseRequestLoader<NavigateToRequest>
    {
        protected override NavigateToRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new NavigateToRequest();

            if (dataCollection.ContainsKey("page"))
            {
                request.page = dataCollection["page"];
            }

            if (dataCollection.ContainsKey("title"))
            {
                request.title = dataCollection["title"];
            }

            if (dataCollection.ContainsKey("tags"))
            {
                request.tags = dataCollection["tags"];
            }

            if (dataCollection.ContainsKey("search"))
            {
                request.search = dataCollection["search"];
            }

            if (dataCollection.ContainsKey("paramList[]"))
            {
                    // The key includes the brackets literally. Every value that GetValues returns
                    // for it is passed through AtviseUtilities.GetParameterTrimmedName, in order,
                    // and the results form an array.
                    request.paramList = dataCollection.GetValues("paramList[]").Select((s) => AtviseUtilities.GetParameterTrimmedName(s)).ToArray();
            }

            if (dataCollection.ContainsKey("presetList"))
            {
                // Unlike paramList, presetList is read as one plain string, not as an array.
                request.presetList = dataCollection["presetList"];
            }

            if (dataCollection.ContainsKey("path"))
            {
                request.path = dataCollection["path"];
            }

            if (dataCollection.ContainsKey("multiTagManagement"))
            {
                request.multiTagManagement = dataCollection["multiTagManagement"];
            }

            return request;
        }
    }
}
