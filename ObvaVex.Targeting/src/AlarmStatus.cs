namespace ObvaVex.Targeting
{
    /// <summary>
    /// The state an alarm event records in the device's alarm history: the status word of a history record
    /// (0 when the alarm went off) cast to this enum.
    /// </summary>
    public enum AlarmStatus : short
    {
        /// <summary>The alarm went off (it is no longer active).</summary>
        Off = 0,

        /// <summary>The alarm became active.</summary>
        On = 1,

        /// <summary>The alarm was reset.</summary>
        RESET = 2,
    }
}
