/*
 * Request model for a multistate edit: the normalised parameter name, plus index and values kept
 * as raw strings.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class EditMultistateParameterRequest : AtviseRequest
    {
        public string paramName { get; set; }
        public string index { get; set; }
        public string values { get; set; }
    }
}
