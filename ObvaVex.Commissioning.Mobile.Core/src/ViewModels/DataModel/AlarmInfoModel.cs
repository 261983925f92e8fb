using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public class AlarmInfoModel
    {
        /// <summary>
        /// Any alarms reported by the HMI(warnings, faults, etc).
        /// </summary>
        public string AlarmCode { get; set; }
        /// <summary>
        /// Name of the alarm message.
        /// </summary>
        public string AlarmName { get; set; }
        /// <summary>
        /// Detailed description of the alarm.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Start of the alarm.
        /// </summary>
        public DateTime? DateTimeStart { get; set; }
        /// <summary>
        /// End of the alarm.
        /// </summary>
        public DateTime? DateTimeEnd { get; set; }
        /// <summary>
        /// Start of the alarm formated text.
        /// </summary>
        public string DateTimeStartText => DateTimeStart?.ToString(DateUtils.DateTimeFormat) ?? string.Empty;
        /// <summary>
        /// End of the alarm formated text.
        /// </summary>
        public string DateTimeEndText => DateTimeEnd?.ToString(DateUtils.DateTimeFormat) ?? string.Empty;
        public string DateTimeStartTextLineBreak => DateUtils.LineBreak(DateTimeStart?.ToString(DateUtils.DateTimeFormat) ?? string.Empty);
        public string DateTimeEndTextLineBreak => DateUtils.LineBreak(DateTimeEnd?.ToString(DateUtils.DateTimeFormat) ?? string.Empty);
        /// <summary>
        /// If the alams is active or has ended.
        /// </summary>
        public bool IsActive { get; set; }
        /// <summary>
        /// Define if the name must be show when enabled this display is disabled for more compact displays.
        /// </summary>
        public bool ShowName => !string.IsNullOrWhiteSpace(AlarmName);

        public string? TroubleshootingMessage
        {
            get
            {
                if (!MobileWorkspace.Current.AlarmsTroubleshooting.IsNullOrEmpty())
                {
                    MobileWorkspace.Current.AlarmsTroubleshooting.TryGetValue(AlarmName, out List<string>? alarmMessages);

                    if (alarmMessages != null && MobileWorkspace.Current.TroubleshootingLanguageIndex > -1)
                    {
                        return alarmMessages[MobileWorkspace.Current.TroubleshootingLanguageIndex];
                    }
                }

                return string.Empty;
            }
        }

        public bool ShowTroubleshootingIcon => !string.IsNullOrWhiteSpace(TroubleshootingMessage);
    }
}
