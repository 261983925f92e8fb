namespace ObvaVex.Commissioning
{
    /// <summary>
    /// How the application reaches the device whose workspace is open. Callers spell some members other ways:
    /// each member's comment lists the spellings that mean it.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// No device connected, or not chosen yet (also NULL, None, Undefined, Disconnected, OFFLINE, Local).
        /// </summary>
        NONE,
        /// <summary>
        /// NFC (also NfcP2P, LE3Nfc).
        /// </summary>
        NFC,
        /// <summary>
        /// Bluetooth Low Energy (also Bluetooth, BLE, BluetoothConnection).
        /// </summary>
        BLUETOOTH,
        /// <summary>
        /// A serial or USB cable (also USBConnection).
        /// </summary>
        SERIAL,
        /// <summary>
        /// An infrared optical link.
        /// </summary>
        IR,
        /// <summary>
        /// An infrared link through a USB adapter.
        /// </summary>
        IR_USB,
        /// <summary>
        /// TCP/IP on the local network (also IPv4).
        /// </summary>
        WIFI,
        /// <summary>
        /// The web API of a CPCO controller on the local network.
        /// </summary>
        CPCO_WEB,
        /// <summary>
        /// The Tera remote gateway (also Tera).
        /// </summary>
        TERA,
        /// <summary>
        /// The RED cloud service (also Red, RedsKY).
        /// </summary>
        RED,
        /// <summary>
        /// The Welsalia cloud service.
        /// </summary>
        WELSALIA,
        /// <summary>
        /// Another cloud link.
        /// </summary>
        CLOUD,
        /// <summary>
        /// A remote plant reached through the cloud (automatic connection).
        /// </summary>
        REMOTE_PLANT_CLOUD,
        /// <summary>
        /// A remote plant reached on the local network (automatic connection).
        /// </summary>
        REMOTE_PLANT_LOCAL,
        /// <summary>
        /// A device reached through the cloud (automatic connection).
        /// </summary>
        DEVICE_CLOUD,
        /// <summary>
        /// A device reached on the local network (automatic connection).
        /// </summary>
        DEVICE_LOCAL,
        /// <summary>
        /// A simulated device (also Simulation, EmulatorConnection).
        /// </summary>
        SIMULATION,
        /// <summary>
        /// A remote support-assistance session (also SupportAssistanceConnection).
        /// </summary>
        SUPPORT_ASSISTANCE,
    }
}
