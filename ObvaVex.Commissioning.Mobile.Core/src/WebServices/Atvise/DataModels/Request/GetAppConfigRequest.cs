/*
 * Request model holding the configuration key read by GetAppConfigDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetAppConfigRequest : AtviseRequest
    {
        public string key { get; set; }
    }
}
