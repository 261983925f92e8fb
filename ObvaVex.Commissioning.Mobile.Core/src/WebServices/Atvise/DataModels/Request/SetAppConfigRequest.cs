/*
 * Request model pairing a configuration key with its new string value.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class SetAppConfigRequest : AtviseRequest
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
