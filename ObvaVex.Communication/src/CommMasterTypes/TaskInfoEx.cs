namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The full information of one task (170 bytes of GetTasksInfo), kept as received with the task's number.</summary>
    public class TaskInfoEx
    {
        private readonly int task;
        private readonly byte[] data;

        public TaskInfoEx(int task, byte[] data)
        {
            this.task = task;
            this.data = (byte[])data.Clone();
        }
    }
}
