/*
 * Wrapper whose result list holds the active-alarm rows that AlarmsCGIService writes out as CSV.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response
{
    public class AlarmsGetActiveResponse
    {
        public IEnumerable<AlarmsGetActiveResult> result { get; set; }
    }
}
