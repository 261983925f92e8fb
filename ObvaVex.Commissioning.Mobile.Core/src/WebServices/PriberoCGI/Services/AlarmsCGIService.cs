/*
 * Serves the alarm endpoint by reading the "action" query value. It can return active alarms,
 * alarm history, or both as CSV tables, and it can reset one alarm or all alarms or wipe the
 * history. Each action reads or changes MobileWorkspace.Current directly. The action fills zero,
 * one or two response wrappers, and WriteCsvReponse then concatenates whatever is non-null into
 * the response body. The reset and wipe actions, and any unknown action, answer with an empty CSV
 * body.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Targeting;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.Services
{
    public class AlarmsCGIService : IPriberoCGIResponseService
    {
        private const string ACTION = "action";
        private const string ID = "id";

        private const string GET_ACTIVE = "getActive";
        private const string GET_HISTORY = "getHistory";
        private const string GET_ALL = "getAll";

        private const string RESET_ALARM = "resetAlarm";
        private const string WIPE_HISTORY = "wipeHistory";


        /// <summary>
        /// ToList enumerates the workspace's active alarms once, while building the response,
        /// rather than later during CSV writing.
        /// </summary>
        private AlarmsGetActiveResponse GetAlarmsGetActiveResponse()
            => new AlarmsGetActiveResponse
            {
                result = MobileWorkspace.Current.GetActiveAlarms().Select((alarm) => 
                    new AlarmsGetActiveResult(alarm)).ToList()
            };

        private AlarmsGetHistoryResponse GetAlarmsGetHistoryResponse()
        {
            var resultList = new List<AlarmsGetHistoryResult>();
            // Sorts by TimeStamp.Value in descending order so the most recent event is the first
            // row.
            foreach (var alarm in MobileWorkspace.Current.GetAlarmsHistory().OrderByDescending((alarm) => alarm.TimeStamp.Value))
            {
                resultList.Add(new AlarmsGetHistoryResult(alarm)); 
            }
            return new AlarmsGetHistoryResponse { result = resultList };
        }
        /// <summary>
        /// Each ToCsv call writes its own header row, so getAll yields two independent CSV tables.
        /// A blank line made of two CRLFs is placed between them only if the active block produced
        /// some text. When both arguments are null, an empty string is written.
        /// </summary>
        private void WriteCsvReponse(AlarmsGetActiveResponse responseActive, AlarmsGetHistoryResponse responseHistory, TextWriter writer)
        {
            var all = new StringBuilder();
            var config = CsvUtils.GetDefaultConfiguration();
            config.HasHeaderRecord = true;
            // the rows are only written: mapping their constructor's Alarm argument recurses without end
            config.ShouldUseConstructorParameters = args => false;
            if (responseActive != null)
            {
                all.Append(responseActive.result.ToCsv(config));
            }
            if (responseHistory != null)
            {
                if (all.Length > 0)
                {
                    all.Append("\r\n\r\n");
                }
                all.Append(responseHistory.result.ToCsv(config));
            }
            writer.Write(all.ToString());
        }
        public void ComposePriberoCGIResponse(HttpListenerContext context)
        {
            // Only GET requests get a response here. Any other method returns without setting a
            // content type or writing a body.
            if (context.Request.HttpMethod == "GET" && context.Request.QueryString.Count >= 0)
            {
                AlarmsGetActiveResponse responseActive = null;
                AlarmsGetHistoryResponse responseHistory = null;
                // A missing or unknown action leaves both wrappers null, so the headers are still
                // set but the body is empty.
                switch (context.Request.QueryString[ACTION])
                {
                    case GET_ACTIVE:
                        responseActive = GetAlarmsGetActiveResponse();
                        break;
                    case GET_HISTORY:
                        responseHistory = GetAlarmsGetHistoryResponse();
                        break;
                    case GET_ALL:
                        responseActive = GetAlarmsGetActiveResponse();
                        responseHistory = GetAlarmsGetHistoryResponse();
                        break;
                    case RESET_ALARM:
                        {
                            // With no id, every alarm is reset. With a non-integer id such as
                            // "id=abc", nothing is reset. With "id=12", alarm code 12 is reset.
                            var id = context.Request.QueryString[ID];
                            if (id == null)
                            {
                                MobileWorkspace.Current.ResetAlarms();
                                break;
                            }

                            if (!int.TryParse(id, out int code))
                                break;

                            MobileWorkspace.Current.ResetAlarm(code);
                        }
                        break;
                    case WIPE_HISTORY:
                        {
                            MobileWorkspace.Current.WipeHistory();
                        }
                        break;
                }

                context.Response.ContentType = WebServicesConstants.CSV_CONTENT_TYPE;
                context.Response.ContentEncoding = Encoding.UTF8;
                // Disposing the writer flushes the CSV text and closes the response output stream,
                // which ends the response.
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream, Encoding.UTF8))
                {
                    WriteCsvReponse(responseActive, responseHistory, writer);
                }
            }
        }
    }
}
