/*
 * Extends ReadRequest, so it holds the inherited address array alongside its own value array.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class WriteRequest : ReadRequest
    {
        public object[] value { get; set; }
    }
}
