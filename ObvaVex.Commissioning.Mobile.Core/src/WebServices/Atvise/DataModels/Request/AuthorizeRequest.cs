/*
 * Request model whose single data string is filled by AuthorizeRequestDAL from the "data" field.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class AuthorizeRequest : AtviseRequest
    {
        public string data { get; set; }
    }
}
