/*
 * Request model with the raw showDialog string and the trimmed checkbox names set by
 * ExportDeviceInfoDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class ExportDeviceInfoRequest : AtviseRequest
    {
        public string showDialog { get; set; }
        public string[] checkboxes { get; set; }
    }
}
