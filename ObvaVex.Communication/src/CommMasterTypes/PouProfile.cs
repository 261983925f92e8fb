namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The profile of one POU (12 bytes of GetProfiling: three u32), kept as received.</summary>
    public class PouProfile
    {
        private readonly byte[] data;

        public PouProfile(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }
    }
}
