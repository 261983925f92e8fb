/*
 * Request model with two flags parsed by GetAlarmsRequestDAL; both default to false.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetAlarmsRequest : AtviseRequest
    {
        public bool getActive { get; set; }
        public bool getHistory { get; set; }
    }
}
