namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// The header of an alarm log: the fields of <see cref="BaseLogHeader"/> only. The log's data is SamplesCount
    /// records of SampleLength (at least 16) bytes, each holding its own time stamp (see AlarmDataLog.AlarmData).
    /// </summary>
    public class AlarmLogHeader : BaseLogHeader
    {
        /// <summary>The smallest record an alarm log can hold.</summary>
        public const int MinSampleLength = 16;
    }
}
