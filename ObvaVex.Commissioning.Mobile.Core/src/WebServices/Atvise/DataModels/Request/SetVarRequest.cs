/*
 * Request model naming a variable and an untyped value to assign to it.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class SetVarRequest : AtviseRequest
    {
        public string varName { get; set; }
        public object varValue { get; set; }
    }
}
