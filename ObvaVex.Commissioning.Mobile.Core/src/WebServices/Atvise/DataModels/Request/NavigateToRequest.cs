/*
 * Request model filled by NavigateToDAL. Every member is a string except paramList, which is an
 * array of trimmed parameter names.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class NavigateToRequest : AtviseRequest
    {
        public string page { get; set; }
        public string title { get; set; }
        public string tags { get; set; }
        public string search { get; set; }
        /// <summary>
        /// Null when the body has no "paramList[]" key.
        /// </summary>
        public string[] paramList { get; set; }
        public string presetList { get; set; }
        public string path { get; set; }
        public string multiTagManagement { get; set; }
    }
}
