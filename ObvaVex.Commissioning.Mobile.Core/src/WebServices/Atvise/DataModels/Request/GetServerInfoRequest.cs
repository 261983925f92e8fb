/*
 * Request model with the infoName and infoParam strings read by GetServerInfoDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetServerInfoRequest : AtviseRequest
    {
        public string infoName { get; set; }
        public string infoParam { get; set; }
    }
}
