namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Result of the comparison of a parameter in two configurations
    /// </summary>
    public enum ParameterCompareStatus
    {
        /// <summary>
        /// Both configurations hold the same value
        /// </summary>
        Match,
        /// <summary>
        /// Only the configuration A holds the parameter
        /// </summary>
        OnlyA,
        /// <summary>
        /// Only the configuration B holds the parameter
        /// </summary>
        OnlyB,
        /// <summary>
        /// The configurations hold different values
        /// </summary>
        Unmatch,
    }
}
