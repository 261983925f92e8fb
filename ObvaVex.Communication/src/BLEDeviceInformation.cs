/*
 * Carries the five device-information strings read from a discovered Bluetooth LE device as one
 * immutable value. Every property is get-only and is set once by the constructor, so an instance
 * never changes after creation.
 */
namespace ObvaVex.Communication
{
    /// <summary>
    /// Discovered BLE device information
    /// </summary>
    public class BLEDeviceInformation
    {
        /// <summary>
        /// The ble device's ManufacturerNameString
        /// </summary>
        public string ManufacturerNameString { get; }

        /// <summary>
        /// The ble device's ModelNumberString
        /// </summary>
        public string ModelNumberString { get; }

        /// <summary>
        /// The ble device's SerialNumberString
        /// </summary>
        public string SerialNumberString { get; }

        /// <summary>
        /// The ble device's HardwareRevisionString
        /// </summary>
        public string HardwareRevisionString { get; }

        /// <summary>
        /// The ble device's FirmwareRevisionString
        /// </summary>
        public string FirmwareRevisionString { get; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public BLEDeviceInformation(string manufacturerNameString, string modelNumberString, string serialNumberString, string hardwareRevisionString, string firmwareRevisionString)
        {
            // Values are stored exactly as passed; null or empty strings are kept without checks.
            ManufacturerNameString = manufacturerNameString;
            ModelNumberString = modelNumberString;
            SerialNumberString = serialNumberString;
            HardwareRevisionString = hardwareRevisionString;
            FirmwareRevisionString = firmwareRevisionString;
        }
    }
}
