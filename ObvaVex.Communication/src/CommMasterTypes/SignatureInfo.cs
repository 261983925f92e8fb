namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The signature of a device (RT option Signature, 16 bytes), kept as received.</summary>
    public class SignatureInfo
    {
        private readonly byte[] data;

        public SignatureInfo(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }
    }
}
