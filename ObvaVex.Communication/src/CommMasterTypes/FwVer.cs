namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The firmware version record of a device (reply of GetFwVer, 8 bytes), kept as received.</summary>
    public class FwVer
    {
        private readonly byte[] data;

        public FwVer()
        {
            data = new byte[0];
        }

        public FwVer(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }
    }
}
