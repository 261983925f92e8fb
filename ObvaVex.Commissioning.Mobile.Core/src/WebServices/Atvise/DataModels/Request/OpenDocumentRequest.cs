/*
 * Request model with path, keyword, bookmark and navBarTitle, each copied unchanged by
 * OpenDocumentDAL and null when absent.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class OpenDocumentRequest : AtviseRequest
    {
        public string path { get; set; }
        public string keyword { get; set; }
        public string bookmark { get; set; }
        public string navBarTitle { get; set; }
    }
}
