namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Attributes of the parameters of legacy devices, which the target metadata does not describe
    /// </summary>
    public enum LegacyParameterAttributes
    {
        /// <summary>
        /// The parameter selects the unit of measure system of the device
        /// </summary>
        UnitOfMeasure,
    }
}
