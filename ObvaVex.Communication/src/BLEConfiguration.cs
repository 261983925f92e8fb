/*
 * Holds the settings for a Bluetooth LE device connection. These are GATT service and
 * characteristic identifiers as string constants, a default link speed and timeouts, and
 * per-connection values such as the target device, its name and the MTU. Instances are plain
 * property bags: nothing here opens a connection or checks values.
 */
using System;

namespace ObvaVex.Communication
{
    /// <summary>
    /// The identifier constants are braced GUID strings, a format that Guid.Parse accepts, so
    /// callers can turn them into Guid values.
    /// </summary>
    public class BLEConfiguration
    {
        #region Constants: Bluetooth GATT uuid's

        /// <summary>
        /// Bluetooth GATT DeviceInformation service specification
        /// http://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.service.device_information.xml&u=org.bluetooth.service.device_information.xml
        /// </summary>
        public const string BLUETOOTH_SERVICE_DEVICEINFORMATION = "{0000180a-0000-1000-8000-00805f9b34fb}";

        /// <summary>
        /// Bluetooth GATT ModelNumberString characteristic specification
        /// http://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.model_number_string.xml&u=org.bluetooth.characteristic.model_number_string.xml
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_MODELNUMBERSTRING = "{00002a24-0000-1000-8000-00805f9b34fb}";

        /// <summary>
        /// Bluetooth GATT SerialNumberString characteristic specification
        /// http://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.serial_number_string.xml&u=org.bluetooth.characteristic.serial_number_string.xml
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_SERIALNUMBERSTRING = "{00002a25-0000-1000-8000-00805f9b34fb}";

        /// <summary>
        /// Bluetooth GATT FirmwareRevisionString characteristic specification
        /// http://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.firmware_revision_string.xml&u=org.bluetooth.characteristic.firmware_revision_string.xml
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_FIRMWAREREVISIONSTRING = "{00002a26-0000-1000-8000-00805f9b34fb}";

        /// <summary>
        /// Bluetooth GATT HardwareRevisionString characteristic specification
        /// http://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.hardware_revision_string.xml&u=org.bluetooth.characteristic.hardware_revision_string.xml
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_HARDWAREREVISIONSTRING = "{00002a27-0000-1000-8000-00805f9b34fb}";

        /// <summary>
        /// Bluetooth GATT ManufacturerNameString characteristic specification
        /// http://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.manufacturer_name_string.xml&u=org.bluetooth.characteristic.manufacturer_name_string.xml
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_MANUFACTURERNAMESTRING = "{00002a29-0000-1000-8000-00805f9b34fb}";

        /// <summary>
        /// Bluetooth GATT SetDeviceInformation service specification
        /// </summary>
        public const string BLUETOOTH_SERVICE_SETDEVICEINFORMATION = "{EFAD0001-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Bluetooth GATT SetDeviceNameString characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_SETDEVICENAMESTRING = "{EFAD0004-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Bluetooth GATT SetUARTKey characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_SETUARTKEYSTRING = "{EFAD0005-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Bluetooth GATT SetUARTKeyFeedback characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_GETUARTKEYFEEDBACK = "{EFAD0006-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Bluetooth GATT Write password characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_WRITE_PASSWORD = "{EFAD0007-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Bluetooth GATT Write new password characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_WRITE_NEW_PASSWORD = "{EFAD0008-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Bluetooth GATT Read ok password indicator characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_READ_OK_PASSWORD = "{EFAD0009-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Bluetooth GATT Read ok new password indicator characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_READ_OK_NEW_PASSWORD = "{EFAD000A-1BDF-4559-872E-B7947C44EBD8}";

        /// <summary>
        /// Uart Bluetooth GATT Read/Write service specification
        /// </summary>
        public const string BLUETOOTH_SERVICE_ID = "{6E400001-B5A3-F393-E0A9-E50E24DCCA9E}";

        /// <summary>
        /// Uart Bluetooth GATT Write characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_WRITE = "{6E400002-B5A3-F393-E0A9-E50E24DCCA9E}";

        /// <summary>
        /// Uart Bluetooth GATT Read characteristic specification
        /// </summary>
        public const string BLUETOOTH_CHARACTERISTIC_READ = "{6E400003-B5A3-F393-E0A9-E50E24DCCA9E}";

        #endregion
        #region Constants: Default device configuration

        /// <summary>
        /// Default for Speed in new instances: 115200 bits per second.
        /// </summary>
        internal const int SPEED_BPS = 115200;   // bps
        internal const int SEND_RETRIES = 0;

        /// <summary>
        /// Both timeouts default to 4000 ms, and SendTimeout and ReceiveTimeout start from these.
        /// </summary>
        internal const int MIN_TIMEOUT = 4000;         // 4000ms
        internal const int SEND_TIMEOUT = MIN_TIMEOUT;
        internal const int RECV_TIMEOUT = MIN_TIMEOUT;

        #endregion

        /// <summary>
        /// Not set by this class; callers assign it.
        /// </summary>
        public Guid DeviceGuid { get; set; }
        public int Speed { get; set; } = SPEED_BPS;

        /// <summary>
        /// Starts at 0 because it has no initializer, which matches SEND_RETRIES.
        /// </summary>
        public int Retries { get; set; }

        public int SendTimeout { get; set; } = SEND_TIMEOUT;

        public int ReceiveTimeout { get; set; } = RECV_TIMEOUT;
        /// <summary>
        /// Copied from the static MTU when an instance is created, so changing MTU later affects
        /// only instances created afterwards.
        /// </summary>
        public int Mtu { get; set; } = MTU;

        /// <summary>
        /// Shared, writable default for Mtu across all instances, initially 300.
        /// </summary>
        public static int MTU = 300;

        /// <summary>
        /// Device object from Plugin.BluetoothLE; null until assigned.
        /// </summary>
        public Plugin.BluetoothLE.IDevice Device { get; set; }

        /// <summary>
        /// Defaults to 3000, written as 3 * 1000; unlike the timeouts above, it has no named
        /// constant.
        /// </summary>
        public int FirstDiscoverServicesTimeout { get; set; } = 3 * 1000;

        /// <summary>
        /// No default, so null until set.
        /// </summary>
        public string DeviceName { get; set; }
    }
}
