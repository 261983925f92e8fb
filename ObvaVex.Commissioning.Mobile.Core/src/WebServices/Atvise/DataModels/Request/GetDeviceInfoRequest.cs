/*
 * Request model with the infoName and infoParam strings read by GetDeviceInfoDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetDeviceInfoRequest : AtviseRequest
    {
        public string infoName { get; set; }
        public string infoParam { get; set; }
    }
}
