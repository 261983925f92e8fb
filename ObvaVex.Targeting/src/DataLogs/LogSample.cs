namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>
    /// One value of a logged variable at a time stamp (seconds of the device clock). A null value marks a sample
    /// taken while the device was off.
    /// </summary>
    public class LogSample
    {
        public uint TimeStamp { get; }

        public object Value { get; }

        public LogSample(uint timeStamp, object value)
        {
            TimeStamp = timeStamp;
            Value = value;
        }

        public override string ToString() => $"{TimeStamp}: {Value}";
    }
}
