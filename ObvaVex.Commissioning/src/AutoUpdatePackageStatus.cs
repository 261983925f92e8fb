namespace ObvaVex.Commissioning
{
    /// <summary>
    /// When the content package of a device is updated from the cloud on its own (registry key "AutoPacketUpdate").
    /// The values follow the order of the setting's choices: disabled, only on Wi-Fi, enabled.
    /// </summary>
    public enum AutoUpdatePackageStatus
    {
        /// <summary>
        /// Never, or not set.
        /// </summary>
        Undefined,
        /// <summary>
        /// Only while a Wi-Fi connection is available (also Standard, the default).
        /// </summary>
        EnabledWiFi,
        /// <summary>
        /// On Wi-Fi and on cellular connections (also Active).
        /// </summary>
        Enabled,
    }
}
