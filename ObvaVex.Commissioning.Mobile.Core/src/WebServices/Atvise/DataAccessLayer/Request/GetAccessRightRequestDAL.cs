/*
 * Builds a GetAccessRightRequest whose rights set comes from a single semicolon-separated "rights"
 * field. Without that key, rights stays null.
 */
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetAccessRightRequestDAL : AtviseRequestLoader<GetAccessRightRequest>
    {
        protected override GetAccessRightRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new GetAccessRightRequest();

            if (dataCollection.ContainsKey("rights"))
            {
                // Splits on ';', trims each piece, drops empty ones and lets the set remove
                // duplicates, so "read; write;;read " gives {"read", "write"}. The default HashSet
                // comparison is case-sensitive.
                ISet<string> set = new HashSet<string>(dataCollection["rights"].Split(';').Select((right) => right.Trim()).Where((right) => !string.IsNullOrEmpty(right)));

                request.rights = set;
            }

            return request;
        }
    }

}
