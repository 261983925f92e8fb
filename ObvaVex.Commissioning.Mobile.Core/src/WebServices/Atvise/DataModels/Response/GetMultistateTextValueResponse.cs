/*
 * Reply model whose only member is a result string.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class GetMultistateTextValueResponse
    {
        public string result { get; set; }
    }
}
