/*
 * Reply model wrapping one ReadFormattedResult together with an integer error code.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class ReadFormattedResponse
    {
        public ReadFormattedResult result { get; set; }
        public int error { get; set; }
    }
}
