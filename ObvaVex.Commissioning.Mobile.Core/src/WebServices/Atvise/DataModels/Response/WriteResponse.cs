/*
 * Write reply models: an array of WriteResult entries, each with a numeric and a text error, plus
 * an overall error code.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class WriteResponse
    {
        public WriteResult[] result { get; set; }
        public int error { get; set; }
    }
    public class WriteResult
    {
        public int error { get; set; }
        public string errorstring { get; set; }
    }
}
