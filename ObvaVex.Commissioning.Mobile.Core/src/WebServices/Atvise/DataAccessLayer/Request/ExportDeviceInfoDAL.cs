/*
 * Builds an ExportDeviceInfoRequest from the parsed body. showDialog is copied as a raw string,
 * and the checkbox entries are gathered into an array.
 */
using System.Linq;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class ExportDeviceInfoDAL : AtviseRequestLoader<ExportDeviceInfoRequest>
    {
        protected override ExportDeviceInfoRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new ExportDeviceInfoRequest();

            if (dataCollection.ContainsKey("showDialog"))
            {
                request.showDialog = dataCollection["showDialog"];
            }

            if (dataCollection.ContainsKey("checkboxes[]"))
            {
                // Reads the values stored under the literal key "checkboxes[]" and maps each
                // through AtviseUtilities.GetParameterTrimmedName, keeping their order. The array
                // stays null when the key is absent.
                request.checkboxes = dataCollection.GetValues("checkboxes[]").Select((s) => AtviseUtilities.GetParameterTrimmedName(s)).ToArray();
            }

            return request;
        }
    }
}
