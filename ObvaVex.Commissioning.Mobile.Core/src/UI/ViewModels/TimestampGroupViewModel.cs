/*
 * Holds one TimestampGroup's logs and exposes the group's local-time formatted timestamp, raw
 * timestamp and description for display.
 */
using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class TimestampGroupViewModel : List<LogItem>
    {
        /// <summary>
        /// Converts the timestamp to local time and formats it with the shared date-time format.
        /// </summary>
        public string TimestampString => timestampLogSamples?.Timestamp.ToLocalTime().ToString(DateUtils.DateTimeFormat) ?? string.Empty;
        public string ElementDescription => timestampLogSamples?.LogDescription ?? null;
        public DateTime? TimeStamp => timestampLogSamples?.Timestamp ?? null;

        private TimestampGroup timestampLogSamples;

        public TimestampGroupViewModel(TimestampGroup logSamples)
        {
            // The logs are copied at construction, so later changes to the group's list are not
            // reflected here.
            AddRange(logSamples.AssociatedLogs);
            timestampLogSamples = logSamples;
        }
    }
}
