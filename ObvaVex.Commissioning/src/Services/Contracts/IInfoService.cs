using System.Collections.Generic;

namespace ObvaVex.Commissioning.Services.Contracts
{
    /// <summary>
    /// Describes the application and the device it runs on, as text lines (the platform head implements it).
    /// </summary>
    public interface IInfoService
    {
        /// <summary>
        /// The lines of a backup's manifest, as key=value (version, application version and name, operating system, timestamp).
        /// </summary>
        List<string> GetBackupInfo();

        /// <summary>
        /// The lines of a diagnostic report, as Key:Value (application version and build, platform, device, operating system, date, region).
        /// </summary>
        List<string> GetDiagnosticInfo();
    }
}
