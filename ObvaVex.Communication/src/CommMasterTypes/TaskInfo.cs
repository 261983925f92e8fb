namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The state of one task (11 bytes of GetTaskInfo and GetTasksStatus: id u16, status u8, two u32 times), kept as
    /// received with the task's number.
    /// </summary>
    public class TaskInfo
    {
        private readonly int task;
        private readonly byte[] data;

        public TaskInfo()
        {
            data = new byte[0];
        }

        public TaskInfo(int task, byte[] data)
        {
            this.task = task;
            this.data = (byte[])data.Clone();
        }
    }
}
