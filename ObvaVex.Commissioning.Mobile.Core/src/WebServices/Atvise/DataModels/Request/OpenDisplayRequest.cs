/*
 * Request model with the displayName and navBarTitle strings read by OpenDisplayDAL.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class OpenDisplayRequest : AtviseRequest
    {
        public string displayName { get; set; }

        public string navBarTitle { get; set; }
    }
}
