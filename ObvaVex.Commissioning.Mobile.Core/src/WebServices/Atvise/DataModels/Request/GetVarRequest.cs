/*
 * Request model holding the variable name read by GetVarRequestDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetVarRequest : AtviseRequest
    {
        public string varName { get; set; }
    }
}
