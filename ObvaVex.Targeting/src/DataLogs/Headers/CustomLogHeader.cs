namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// The header type of a <see cref="CustomDataLog"/>, a log built from data that did not come from a device's log
    /// area (such as a web API's reply); such a log has no header read from memory.
    /// </summary>
    public class CustomLogHeader : BaseLogHeader
    {
    }
}
