/*
 * Request model carrying one address string, unlike ReadRequest, which takes an array.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class ReadFormattedRequest : AtviseRequest
    {
        public string address { get; set; }
    }
}
