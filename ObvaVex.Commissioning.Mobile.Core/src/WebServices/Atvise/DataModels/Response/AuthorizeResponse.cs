/*
 * JSON reply for an authorize call, holding one string result.
 */
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class AuthorizeResponse
    {
        public string result { get; set; }
    }
}
