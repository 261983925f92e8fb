namespace ObvaVex.Targeting
{
    /// <summary>
    /// Type of a <see cref="CommissioningLayoutInfo"/>.
    /// </summary>
    public enum CommissioningLayoutType
    {
        /// <summary>Parameters table.</summary>
        Parameters = 0,
        /// <summary>Data log variables.</summary>
        Log = 1,
        /// <summary>Custom layout (see <see cref="CustomLayoutType"/>).</summary>
        Custom = 2,
        /// <summary>Variables geometry of the NFC memory.</summary>
        VariablesGeometry = 3,
        /// <summary>SYTERIA anomalies log.</summary>
        SYTERIAAnomalies = 4,
    }
}
