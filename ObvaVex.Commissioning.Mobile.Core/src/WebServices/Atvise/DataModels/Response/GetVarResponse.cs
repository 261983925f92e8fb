/*
 * Reply model whose result is typed as object, so it can carry any value type.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class GetVarResponse
    {
        public object result { get; set; }
    }
}
