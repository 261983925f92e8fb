namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// The header of a periodic log: the fields of <see cref="BaseLogHeader"/> only. The log's data is a map of
    /// SamplesCount u32 time stamps, then SamplesCount samples.
    /// </summary>
    public class PeriodicLogHeader : BaseLogHeader
    {
    }
}
