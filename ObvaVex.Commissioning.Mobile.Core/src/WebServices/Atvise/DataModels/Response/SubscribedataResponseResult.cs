/*
 * Per-item subscription result with a numeric error and its text.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class SubscribedataResponseResult
    {
        public int error { get; set; }
        public string errorstring { get; set; }
    }
}
