using System;
using System.Collections.Generic;
using System.IO;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// The folders and files where the commissioning keeps its data. They all live under the platform's application
    /// data directory (<see cref="IPlatformService.ApplicationDataDirectory"/>, resolved through IoC).
    /// </summary>
    public static class CommissioningConstants
    {
        private const string CLOUD_CACHE = "CloudCache";
        private const string DATABASES = "Databases";
        private const string PRE_SUFFIX = ".pre";

        /// <summary>
        /// The OEM ids that the application may open. An empty list lets every OEM in; the application head fills it
        /// when its licence restricts it to some OEMs.
        /// </summary>
        public static List<string> Whitelist_OEMID { get; } = new List<string>();

        /// <summary>
        /// The application's data folder: the platform's application data directory, or, when no platform service is
        /// registered, a folder of the user's local application data.
        /// </summary>
        public static string ApplicationDataDir
        {
            get
            {
                string directory = IoC.Instance.Resolve<IPlatformService>()?.ApplicationDataDirectory;
                if (string.IsNullOrEmpty(directory))
                    directory = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObvaVex");
                return directory;
            }
        }

        /// <summary>
        /// The cache of the cloud content packages (one folder per OEM and project); it is created when missing.
        /// </summary>
        public static string CloudCacheDir => Ensure(CloudCacheDirPath);

        /// <summary>
        /// The path of the cloud content cache, not created.
        /// </summary>
        public static string CloudCacheDirPath => PathUtils.Combine(ApplicationDataDir, CLOUD_CACHE);

        /// <summary>
        /// Where the cloud content cache is moved while a backup is restored.
        /// </summary>
        public static string CloudCachePreDir => PathUtils.Combine(ApplicationDataDir, CLOUD_CACHE + PRE_SUFFIX);

        /// <summary>
        /// The folder of the local databases (device logs).
        /// </summary>
        public static string DatabasesDir => PathUtils.Combine(ApplicationDataDir, DATABASES);

        /// <summary>
        /// Where the databases folder is moved while a backup is restored.
        /// </summary>
        public static string DatabasesPreDir => PathUtils.Combine(ApplicationDataDir, DATABASES + PRE_SUFFIX);

        /// <summary>
        /// The folder where a backup is unpacked before it is restored.
        /// </summary>
        public static string BackupDir => PathUtils.Combine(ApplicationDataDir, "Backup");

        /// <summary>
        /// The folder where the compressed backups are written.
        /// </summary>
        public static string BackupCompressedDir => Ensure(PathUtils.Combine(ApplicationDataDir, "Backups"));

        /// <summary>
        /// The manifest (INI) written into a backup.
        /// </summary>
        public static string BackupManifestFilePath => PathUtils.Combine(ApplicationDataDir, "Manifest.ini");

        /// <summary>
        /// The registry export written into a backup.
        /// </summary>
        public static string RegistryFilePath => PathUtils.Combine(ApplicationDataDir, "Registry.xml");

        /// <summary>
        /// The registry saved while a backup is restored.
        /// </summary>
        public static string RegistryPreFilePath => PathUtils.Combine(ApplicationDataDir, "Registry" + PRE_SUFFIX + ".xml");

        /// <summary>
        /// The user's own files (configurations, settings, reports), one folder per OEM and project.
        /// </summary>
        public static string PersonalDir => PathUtils.Combine(ApplicationDataDir, "Personal");

        /// <summary>
        /// The saved debug logs.
        /// </summary>
        public static string DebugLogsDir => PathUtils.Combine(ApplicationDataDir, "DebugLogs");

        /// <summary>
        /// The saved diagnostic logs.
        /// </summary>
        public static string DiagnosticLogsDir => PathUtils.Combine(ApplicationDataDir, "DiagnosticLogs");

        /// <summary>
        /// The device logs queued for upload.
        /// </summary>
        public static string LogQueueDirectory => PathUtils.Combine(ApplicationDataDir, "LogQueue");

        /// <summary>
        /// The exported reports.
        /// </summary>
        public static string ReportsDir => PathUtils.Combine(ApplicationDataDir, "Reports");

        /// <summary>
        /// The saved snapshots.
        /// </summary>
        public static string SnapshotsDir => PathUtils.Combine(ApplicationDataDir, "Snapshots");

        /// <summary>
        /// The target definitions (*.tdef, *.pdef).
        /// </summary>
        public static string TargetsDir => PathUtils.Combine(ApplicationDataDir, "Targets");

        /// <summary>
        /// The last system-error log read from a device.
        /// </summary>
        public static string DeviceSystemErrorFilePath => PathUtils.Combine(ApplicationDataDir, "DeviceSystemErrors.xml");

        private static string Ensure(string directory)
        {
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
