namespace ObvaVex.Components.Services
{
    /// <summary>
    /// Whether the device's network interface is connected, as the platform service reports it.
    /// </summary>
    public enum WirelessInterfaceState
    {
        Disconnected,
        Connected
    }
}
