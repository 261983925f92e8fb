// Stand-in for the vendor library File2CFHelper (not on NuGet), written from its callers.
namespace File2CFHelper.HighLevel.CF
{
    /// <summary>Kind of a supervisor variable.</summary>
    public enum SVVarType
    {
        /// <summary>A bit.</summary>
        BIT,
        /// <summary>A bit of an integer register.</summary>
        BITINT,
        /// <summary>A bit mask.</summary>
        BITMASK,
        /// <summary>A digital value.</summary>
        DIGIT,
        /// <summary>An integer.</summary>
        INT,
        /// <summary>A number in tenths.</summary>
        FLOAT,
        /// <summary>A variable of the device protocol's area.</summary>
        VAR,
    }

    /// <summary>Access of a supervisor variable.</summary>
    public enum SVVarRW
    {
        /// <summary>Read only.</summary>
        Read,
        /// <summary>Write only.</summary>
        Write,
        /// <summary>Read and write.</summary>
        ReadWrite,
    }

    /// <summary>A variable of a supervisor port.</summary>
    public class SVVariable
    {
        /// <summary>Name.</summary>
        public string Name { get; set; }

        /// <summary>Index (address) in the layout.</summary>
        public int Index { get; set; }

        /// <summary>Kind.</summary>
        public SVVarType Type { get; set; }

        /// <summary>Bit of a bit variable.</summary>
        public int BitPosition { get; set; }

        /// <summary>Size in bits.</summary>
        public int Dimension { get; set; }

        /// <summary>Access.</summary>
        public SVVarRW RW { get; set; }

        /// <summary>Minimum (raw).</summary>
        public int Min { get; set; }

        /// <summary>Maximum (raw).</summary>
        public int Max { get; set; }

        /// <summary>Default (raw).</summary>
        public int Default { get; set; }

        /// <summary>Whether the value is signed.</summary>
        public bool Signed { get; set; }

        /// <summary>Category number.</summary>
        public int Category { get; set; }

        /// <summary>Unit number.</summary>
        public int Unit { get; set; }

        /// <summary>Category text, replacing <see cref="Category"/> when set.</summary>
        public string CustomCategory { get; set; }

        /// <summary>Unit text, replacing <see cref="Unit"/> when set.</summary>
        public string CustomUnit { get; set; }

        /// <summary>Name of the variable holding the minimum, when the minimum is another variable.</summary>
        public string MinRifName { get; set; }

        /// <summary>Name of the variable holding the maximum, when the maximum is another variable.</summary>
        public string MaxRifName { get; set; }
    }
}
