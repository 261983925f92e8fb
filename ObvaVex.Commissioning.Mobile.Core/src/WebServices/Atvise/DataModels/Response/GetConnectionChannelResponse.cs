/*
 * Reply model with a result string and a detail string.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class GetConnectionChannelResponse
    {
        public string result { get; set; }
        public string detail { get; set; }
    }
}
