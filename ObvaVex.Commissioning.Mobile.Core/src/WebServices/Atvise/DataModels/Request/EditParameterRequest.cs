/*
 * Request model carrying the normalised parameter name set by EditParameterRequestDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class EditParameterRequest : AtviseRequest
    {
        public string paramName { get; set; }
    }
}
