using System;

namespace ObvaVex.InternalErrors
{
    /// <summary>
    /// The project running on a device, in <see cref="SystemErrorsData"/>.
    /// </summary>
    public class SystemErrorsProjectData
    {
        /// <summary>The project id.</summary>
        public Guid Guid { get; set; }

        /// <summary>The application name.</summary>
        public string Name { get; set; }

        /// <summary>The application version.</summary>
        public string Version { get; set; }

        /// <summary>The CRC of the application binary.</summary>
        public uint Crc { get; set; }
    }
}
