/*
 * Wrapper whose result list holds one SetVarResult row for each parameter.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response
{
    public class SetVarResponse
    {
        public IEnumerable<SetVarResult> result { get; set; }
    }
}
