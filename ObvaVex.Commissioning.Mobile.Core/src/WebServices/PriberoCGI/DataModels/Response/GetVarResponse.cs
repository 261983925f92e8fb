/*
 * Wrapper whose result list holds the parameter rows that GetVarService writes out as CSV.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response
{
    public class GetVarResponse
    {
        public IEnumerable<GetVarResult> result { get; set; }
    }
}
