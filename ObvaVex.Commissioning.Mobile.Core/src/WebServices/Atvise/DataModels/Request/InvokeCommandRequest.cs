/*
 * Request model holding the command string read by InvokeCommandDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class InvokeCommandRequest : AtviseRequest
    {
        public string command { get; set; }
    }
}
