namespace ObvaVex.Targeting
{
    /// <summary>
    /// The attributes of an application parameter. Each is one bit of the <see cref="ParameterInfo.Attributes"/> mask
    /// (value = 1 &lt;&lt; bit: 512 = <see cref="Input"/>, 1024 = <see cref="Configurable"/>, 16384 = <see cref="Alarm"/>);
    /// the commissioning models hold them as arrays of members. Names that the callers spell two ways for one meaning
    /// share one value.
    /// </summary>
    public enum ParameterAttributes : ulong
    {
        /// <summary>The parameter is copied when a device is cloned.</summary>
        Cloneable = 1UL << 0,
        /// <summary>Same as <see cref="Cloneable"/>.</summary>
        IsClonableParameter = Cloneable,
        /// <summary>The parameter holds a user password.</summary>
        PasswordUser = 1UL << 1,
        /// <summary>A system variable of the device.</summary>
        SystemVariable = 1UL << 2,
        /// <summary>A boolean parameter that shows or hides other parameters (their visibility parameter).</summary>
        Visible = 1UL << 3,
        /// <summary>Same as <see cref="Visible"/>.</summary>
        Visibility = Visible,
        /// <summary>Receives the date and time to set.</summary>
        DateSet = 1UL << 4,
        /// <summary>Triggers the setting of the date and time.</summary>
        DateTrigger = 1UL << 5,
        /// <summary>Holds the time zone of the device clock.</summary>
        DateTimeZone = 1UL << 6,
        /// <summary>Resets all the alarms.</summary>
        AlarmMasterReset = 1UL << 7,
        /// <summary>Resets the alarm log.</summary>
        LogAlarmReset = 1UL << 8,
        /// <summary>An input of the application.</summary>
        Input = 1UL << 9,
        /// <summary>The parameter can be part of a configuration.</summary>
        Configurable = 1UL << 10,
        /// <summary>Same as <see cref="Configurable"/>.</summary>
        IsConfigurationParameter = Configurable,
        /// <summary>A node of the application tree, not a value to show.</summary>
        ARTree = 1UL << 11,
        /// <summary>Gives the date and time of the device.</summary>
        Time = 1UL << 12,
        /// <summary>Same as <see cref="Time"/>.</summary>
        DateTimeGet = Time,
        /// <summary>The parameter has a default value.</summary>
        HasDefaultValue = 1UL << 13,
        /// <summary>An alarm.</summary>
        Alarm = 1UL << 14,
        /// <summary>Same as <see cref="Alarm"/>.</summary>
        ATTRIB_ALARM = Alarm,
        /// <summary>Receives the time to set (seconds of the day and zone).</summary>
        SetTime = 1UL << 15,
        /// <summary>Receives the year (date) to set.</summary>
        SetTimeYear = 1UL << 16,
        /// <summary>Receives the daylight saving setting.</summary>
        SetTimeDst = 1UL << 17,
        /// <summary>A CAL3 setting used by the set-time function.</summary>
        IsParameterCAL3Setting = 1UL << 18,
        /// <summary>A CAN addressing parameter used by the set-time function.</summary>
        IsParameterCANAddressing = 1UL << 19,
        /// <summary>A time parameter used by the set-time function.</summary>
        IsTimeParameter = 1UL << 20,
        /// <summary>Resets the active alarms.</summary>
        ResetAlarm = 1UL << 21,
        /// <summary>Same as <see cref="ResetAlarm"/>.</summary>
        AlarmReset = ResetAlarm,
        /// <summary>Clears the alarm log.</summary>
        ClearAlarmLog = 1UL << 22,
        /// <summary>The group (status) of an alarm log record.</summary>
        AlarmLogGroup = 1UL << 23,
        /// <summary>The code of an alarm log record.</summary>
        AlarmCode = 1UL << 24,
        /// <summary>The time stamp of an alarm log record.</summary>
        AlarmTimestamp = 1UL << 25,
        /// <summary>An alarm word (16 bits, 3 states).</summary>
        U_16B03 = 1UL << 26,
        /// <summary>Logged in a file.</summary>
        FileLog = 1UL << 27,
        /// <summary>Part of the data log history.</summary>
        DataLogHistory = 1UL << 28,
        /// <summary>Part of the data log, not analysed.</summary>
        DataLogNotAnalysed = 1UL << 29,
        /// <summary>Watched alarm history.</summary>
        WATCHALMHST = 1UL << 30,
        /// <summary>Watched alarm log.</summary>
        WATCHALMLOG = 1UL << 31,
        /// <summary>Stores the alarms.</summary>
        STOREALARMS = 1UL << 32,
        /// <summary>Program information.</summary>
        PROGRAMINFO = 1UL << 33,
        /// <summary>Stores the watched program time.</summary>
        STOREWATCHPROGTIME = 1UL << 34,
        /// <summary>Stores the program information.</summary>
        STOREPROGINFO = 1UL << 35,
        /// <summary>Used by the wizard.</summary>
        WIZARD = 1UL << 36,
        /// <summary>Stores a device parameter.</summary>
        STOREDEVICEPARAM = 1UL << 37,
        /// <summary>Watched by the wizard.</summary>
        WATCH_WIZARD = 1UL << 38,
        /// <summary>The BACnet alarm identifier.</summary>
        BACNETALARMID = 1UL << 39,
        /// <summary>Must be written by the automation.</summary>
        DorreviaAutomation_Write_Mandatory = 1UL << 40,
        /// <summary>Reserved.</summary>
        Kcmp_Reserved = 1UL << 41,
        /// <summary>Monitored.</summary>
        Monitor = 1UL << 42,
        /// <summary>Monitored and writable.</summary>
        MonitorWrite = 1UL << 43,
        /// <summary>Writing needs a password.</summary>
        WritePasswordProtected = 1UL << 44,
        /// <summary>Extended access.</summary>
        Extended = 1UL << 45,
        /// <summary>Writes (resets) the alarm history.</summary>
        WriteAlarmHistory = 1UL << 46,
        /// <summary>Wipes the log flash.</summary>
        FlashWipe = 1UL << 47,
        /// <summary>The alarm log.</summary>
        AlarmLog = 1UL << 48,
    }
}
