namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The container information of a device (RT option ContainerInfo, 8 bytes), kept as received.</summary>
    public class ContainerInfo
    {
        private readonly byte[] data;

        public ContainerInfo(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }
    }
}
