/*
 * Request model whose rights set holds the trimmed, non-empty, distinct names from the "rights"
 * field.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{
    public class GetAccessRightRequest : AtviseRequest
    {
        public ISet<string> rights { get; set; }
    }
}
