using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response
{
    public class AlarmsGetHistoryResult
    {

        /// <summary>
        /// Timestamp: date and time
        /// </summary>
        public string TIME { get; set; }

        /// <summary>
        /// Alarm code
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Alarm name
        /// </summary>
        public string NAME { get; set; }

        /// <summary>
        /// Alarm status
        /// </summary>
        public string EVENT { get; set; }

        /// <summary>
        /// Alarm variable 1
        /// </summary>
        public string VAR1 { get; set; }

        /// <summary>
        /// Alarm variable 2
        /// </summary>
        public string VAR2 { get; set; }

        public AlarmsGetHistoryResult(Alarm alarm)
        {
            TIME = alarm.TimeStamp.ValueUnion.Value.DATE.ToString();
            ID = alarm.Code.Value;
            NAME = alarm.Code.Name;
            EVENT = ((AlarmStatus)alarm.Status.ValueUnion.Value.INT).ToString();
        }
    }
}
