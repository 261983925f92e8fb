/*
 * Request model carrying the normalised parameter name set by GetMultistateTextValueRequestDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetMultistateTextValueRequest : AtviseRequest
    {
        public string paramName { get; set; }
    }
}
