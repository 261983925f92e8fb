/*
 * Reply model whose only member is a boolean result.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class SetVarResponse
    {
        public bool result { get; set; }
    }
}
