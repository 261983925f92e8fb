namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>One context entry of a task (24 bytes of GetContextInfo), kept as received.</summary>
    public class TaskContext
    {
        private readonly byte[] data;

        public TaskContext(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }
    }
}
