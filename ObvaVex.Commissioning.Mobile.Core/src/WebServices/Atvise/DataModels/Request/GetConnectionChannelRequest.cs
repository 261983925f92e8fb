/*
 * Request model carrying a single parameter name as a string.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetConnectionChannelRequest : AtviseRequest
    {
        public string paramName { get; set; }
    }
}
