/*
 * Wrapper whose result list holds the alarm history rows, newest first, that AlarmsCGIService
 * writes out as CSV.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response
{
    public class AlarmsGetHistoryResponse
    {
        public IEnumerable<AlarmsGetHistoryResult> result { get; set; }
    }
}
