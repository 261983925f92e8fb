/*
 * Log group for one timestamp. It takes its type and name from the first associated log, giving 0
 * or an empty string when there are none, and adds a settable description.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.ViewModels;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class TimestampGroup : LogsForTimestamp
    {
        public int LogType => AssociatedLogs.FirstOrDefault()?.LogType ?? 0;

        public string LogName => AssociatedLogs.FirstOrDefault()?.LogName ?? string.Empty;

        public string LogDescription { get; set; }
    }
}
