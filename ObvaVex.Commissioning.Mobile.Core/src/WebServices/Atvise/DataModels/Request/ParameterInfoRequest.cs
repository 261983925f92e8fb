/*
 * Request model with the normalised paramName and the raw paramInfo string set by
 * ParameterInfoDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class ParameterInfoRequest : AtviseRequest
    {
        public string paramName { get; set; }
        public string paramInfo { get; set; }
    }
}
