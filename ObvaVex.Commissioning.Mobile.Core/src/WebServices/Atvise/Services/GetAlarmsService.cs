/*
 * Answers an alarms request by reading its two flags and then filling the active and/or history
 * arrays of the response from the current mobile workspace. Each array is left unset when its flag
 * is false. Every alarm is converted by CreateAtviseAlarm, which takes its start from the alarm's
 * own timestamp and looks up its end among the workspace's full alarm list.
 */
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.IoC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services
{
    public class GetAlarmsService : IAtviseResponseService
    {
        public Object ComposeAtviseResponse(HttpListenerRequest request)
        {
            GetAlarmsRequestDAL getAlarmsRequestDAL = new GetAlarmsRequestDAL();
            GetAlarmsRequest getAlarmsRequest = getAlarmsRequestDAL.ReadAtviseRequestData(request);

            GetAlarmsResponse getAlarmsResponse = new GetAlarmsResponse();

            if (getAlarmsRequest.getActive)
            {
                IEnumerable<Alarm> activeAlarms = MobileWorkspace.Current.GetActiveAlarms();
                List<AtviseAlarm> list = new List<AtviseAlarm>(activeAlarms.Count());

                foreach (Alarm alarm in activeAlarms)
                {
                    // The workspace's full alarm list is passed in so CreateAtviseAlarm can search
                    // it for the record that closes this alarm.
                    list.Add(CreateAtviseAlarm(alarm, MobileWorkspace.Current.GetAlarms()));
                }

                getAlarmsResponse.active = list.ToArray();
            }

            if (getAlarmsRequest.getHistory)
            {
                IEnumerable<Alarm> alarmsHistory = MobileWorkspace.Current.GetAlarmsHistory();
                List<AtviseAlarm> list = new List<AtviseAlarm>(alarmsHistory.Count());

                foreach (Alarm alarm in alarmsHistory)
                {
                    list.Add(CreateAtviseAlarm(alarm, MobileWorkspace.Current.GetAlarms()));
                }

                getAlarmsResponse.history = list.ToArray();
            }

            return getAlarmsResponse;
        }

        /// <summary>
        /// The end is the earliest record, after sorting by TimeStamp.Value, that has the same
        /// code, a TimeStamp.Value ordering after this alarm's by string.Compare, and Status INT
        /// equal to 1. If one exists, its DATE seconds are added to DateAndTime.MinValue. If none
        /// matches, the null-conditional yields null, the uint pattern fails and end is
        /// DateAndTime.MinValue. For example, an alarm with code 5 followed by a later code-5
        /// record with status 1 at DATE 1000 gets end MinValue plus 1000 seconds. The start is
        /// always MinValue plus this alarm's own DATE seconds.
        /// </summary>
        private static AtviseAlarm CreateAtviseAlarm(Alarm alarm, IEnumerable<Alarm> alarms)
        {
            AtviseAlarm result = new AtviseAlarm
            {
                code = Convert.ToInt32(alarm.Code.Value),
                end = alarms
                    .OrderBy(a => a.TimeStamp.Value)
                    .FirstOrDefault(a => a.Code.Value == alarm.Code.Value
                                         && string.Compare(a.TimeStamp.Value, alarm.TimeStamp.Value) >= 1 // The time is greater than the alarm
                                         && a.Status.ValueUnion.Value.INT == 1)?.TimeStamp.ValueUnion.Value.DATE is uint endSeconds ? DateAndTime.MinValue.AddSeconds(endSeconds) : DateAndTime.MinValue,
                start = DateAndTime.MinValue.AddSeconds(alarm.TimeStamp.ValueUnion.Value.DATE)
            };

            return result;
        }
    }
}
