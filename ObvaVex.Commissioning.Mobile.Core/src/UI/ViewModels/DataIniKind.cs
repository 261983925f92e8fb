namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Ini kind type
    /// </summary>
    public enum DataIniKind
    {
        /// <summary>
        /// Default ini
        /// </summary>
        Default,
        /// <summary>
        /// Personalized ini from BLE.
        /// </summary>
        Personal
    }
}
