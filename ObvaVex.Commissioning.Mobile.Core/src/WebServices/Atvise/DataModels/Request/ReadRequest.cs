/*
 * Request model carrying an array of address strings; WriteRequest extends it.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class ReadRequest : AtviseRequest
    {
        public string[] address { get; set; }
    }
}
