using System;
using System.Xml.Serialization;

namespace ObvaVex.InternalErrors
{
    /// <summary>
    /// The system errors of a device, saved as XML when the app connects to a running device: the project it runs,
    /// its versions, the error history and the last error.
    /// </summary>
    [XmlRoot("SystemErrors")]
    public class SystemErrorsData
    {
        /// <summary>The project running on the device.</summary>
        public SystemErrorsProjectData ProjectInfo { get; set; }

        /// <summary>The bootloader version of the device.</summary>
        public string BootVersion { get; set; }

        /// <summary>The firmware version of the device.</summary>
        public string FirmwareVersion { get; set; }

        /// <summary>The unique id of the device.</summary>
        public string UID { get; set; }

        /// <summary>When the errors were read (UTC, as text).</summary>
        public string LogTimeStamp { get; set; }

        /// <summary>The error history kept by the device.</summary>
        [XmlArrayItem("Error")]
        public SystemErrorData[] History { get; set; } = Array.Empty<SystemErrorData>();

        /// <summary>The last error, with the place in the program where it happened; null when the device gave none.</summary>
        public LastSystemErrorData LastError { get; set; }
    }
}
