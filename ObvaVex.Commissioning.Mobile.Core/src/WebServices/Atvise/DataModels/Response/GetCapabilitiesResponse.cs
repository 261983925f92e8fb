/*
 * Reply model whose only member is a boolean result.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class GetCapabilitiesResponse
    {
        public bool result { get; set; }
    }
}
