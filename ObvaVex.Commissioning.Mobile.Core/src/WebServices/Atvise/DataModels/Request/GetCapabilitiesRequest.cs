/*
 * Request model holding the capability name read by GetCapabilitiesDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetCapabilitiesRequest : AtviseRequest
    {
        public string capability { get; set; }
    }
}
