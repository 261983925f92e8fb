/*
 * JSON reply listing active and historical alarms. Each alarm has a code and start and end times,
 * and both times are read and written through AtviseDateConverter.
 */
using System;

using Newtonsoft.Json;

using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Converters;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public class GetAlarmsResponse
    {
		public AtviseAlarm[] active { get; set; }
        public AtviseAlarm[] history { get; set; }
        /// <summary>
        /// Starts both lists as empty arrays, so a reply with no alarms sends [] rather than null.
        /// </summary>
        public GetAlarmsResponse()
        {
            active = new AtviseAlarm[0];
            history = new AtviseAlarm[0];
        }
    }

	public class AtviseAlarm
	{
		public int code { get; set; }

		[JsonConverter(typeof(AtviseDateConverter))]
		public DateTime start { get; set; }

		[JsonConverter(typeof(AtviseDateConverter))]
		public DateTime end { get; set; }
	}
}
