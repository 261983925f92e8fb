/*
 * Request model with a subscription id string and an array of address strings.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class SubscribedataRequest : AtviseRequest
    {
        public string subscriptionid { get; set; }
        public string[] address { get; set; }
    }
}
