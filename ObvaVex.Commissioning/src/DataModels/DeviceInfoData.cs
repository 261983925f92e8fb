namespace ObvaVex.Commissioning.DataModels {

    /// <summary>
    /// The identity of the connected device: its firmware and bootloader versions and its serial number.
    /// </summary>
    public class DeviceInfoData {

        /// <summary>
        /// The firmware version ("x.y.z").
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// The bootloader version ("x.y.z").
        /// </summary>
        public string BootloaderVersion { get; set; }

        /// <summary>
        /// The device serial number (its unique id, 16 hex digits).
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
