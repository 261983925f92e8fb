/*
 * Flattens an Alarm into the three string columns of an active-alarm CSV row: the code's value,
 * the code's name, and the timestamp's DATE rendered with ToString.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response
{
    public class AlarmsGetActiveResult
    {
        /// <summary>
        /// Alarm Code
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Alarm Name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Alarm timestamp
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// Reads alarm.Code and alarm.TimeStamp without checks, so the alarm and both of those
        /// members must be non-null.
        /// </summary>
        public AlarmsGetActiveResult(Alarm alarm)
        {
            id = alarm.Code.Value;
            name = alarm.Code.Name;
            timestamp = alarm.TimeStamp.ValueUnion.Value.DATE.ToString();
        }
    }
}
