/*
 * Builds a GetAlarmsRequest with two boolean flags. A missing key leaves its flag at false.
 */
using System;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class GetAlarmsRequestDAL : AtviseRequestLoader<GetAlarmsRequest>
    {
        protected override GetAlarmsRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new GetAlarmsRequest();

            if (dataCollection.ContainsKey("getActive"))
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case, with surrounding
                // spaces. A value such as "1" or "on" throws FormatException out of ReadData.
                request.getActive = Convert.ToBoolean(dataCollection["getActive"]);
            }

            if (dataCollection.ContainsKey("getHistory"))
            {
                request.getHistory = Convert.ToBoolean(dataCollection["getHistory"]);
            }

            return request;
        }
    }
}
