namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Format of the text of a watch value
    /// </summary>
    public enum WatchValueFormat
    {
        /// <summary>
        /// The text of the data kind (decimal numbers, TRUE/FALSE, text)
        /// </summary>
        Default,
        /// <summary>
        /// Integers in hexadecimal, 16#FF
        /// </summary>
        Hexadecimal,
        /// <summary>
        /// Integers in binary, 2#1010
        /// </summary>
        Binary,
    }
}
