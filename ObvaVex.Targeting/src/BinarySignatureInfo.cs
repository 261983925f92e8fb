namespace ObvaVex.Targeting
{
    /// <summary>The signature of a binary and what it was found to be.</summary>
    public class BinarySignatureInfo
    {
        /// <summary>The 8-character signature.</summary>
        public string Value { get; set; }

        /// <summary>The kind of binary the signature belongs to.</summary>
        public BinaryType Type { get; set; }

        /// <summary>A description of the device the signature belongs to.</summary>
        public string Description { get; set; }
    }
}
