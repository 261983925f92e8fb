namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The monitoring record of one task (28 bytes of GetTasksMonitor), kept as received.</summary>
    public class TaskMonitorInfo
    {
        private readonly byte[] data;

        public TaskMonitorInfo(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }
    }
}
