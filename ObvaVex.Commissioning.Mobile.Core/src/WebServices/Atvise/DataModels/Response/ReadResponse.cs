/*
 * Reply model holding an array of ReadResult entries plus an overall integer error code.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class ReadResponse
    {
        public ReadResult[] result { get; set; }
        public int error { get; set; }
    }
}
