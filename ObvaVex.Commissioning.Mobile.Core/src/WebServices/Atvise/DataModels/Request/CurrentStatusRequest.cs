/*
 * Request model holding the displayName that CurrentStatusDAL copies from the request body.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class CurrentStatusRequest : AtviseRequest
    {
        public string displayName { get; set; }
    }
}
