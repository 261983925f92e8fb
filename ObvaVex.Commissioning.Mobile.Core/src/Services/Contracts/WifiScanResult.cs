namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    /// <summary>
    /// Represents a wireless network scan result.
    /// </summary>
    public class WifiScanResult
    {
        /// <summary>
        /// Gets the SSID of the wireless network.
        /// </summary>
        public string Ssid { get;set; }

        /// <summary>
        /// Gets the strength of the network.
        /// </summary>
        public int Rssi { get; set; }

        /// <summary>
        /// Gets a boolean value indicating whether to network demands an authentication password.
        /// </summary>
        public bool IsPasswordProtected { get; set; }
    }
}
