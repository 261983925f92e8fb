/*
 * Reply model with an array of per-item results and one overall integer error.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class SubscribedataResponse
    {
        public SubscribedataResponseResult[] result { get; set; }
        public int error { get; set; }
    }
}
