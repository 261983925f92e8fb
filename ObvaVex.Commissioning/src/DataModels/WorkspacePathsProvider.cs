using System;
using System.IO;
using System.Linq;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// The paths of one product's content under an application folder (the cloud cache or the personal folder):
    /// <c>&lt;AppFolder&gt;/&lt;oem id&gt;-&lt;project id&gt;/&lt;machine code&gt;_v&lt;version&gt;</c> (or <c>v&lt;version&gt;</c>
    /// without a machine code). The downloaded package, its info file and the lock file sit beside the version folder
    /// under the same name; the unpacked content holds one folder per content category.
    /// Every path is null until <see cref="SetProductPath(string, string, string, string)"/> or
    /// <see cref="SetVersionFolder"/> is called.
    /// </summary>
    public class WorkspacePathsProvider
    {
        #region Constants

        private const string VERSION_PREFIX = "v";
        private const string SEPARATOR = "_";
        private const string PRODUCT_SEPARATOR = "-";

        /// <summary>
        /// The name of a workspace's metadata file.
        /// </summary>
        public const string DefaultMetadataFilename = "metadata.xml";

        #endregion

        private static string appName;

        #region Static properties

        /// <summary>
        /// The application's name; the platform's assembly name until the application sets it.
        /// </summary>
        public static string AppName
        {
            get => appName ?? IoC.Instance.Resolve<IPlatformService>()?.AssemblyName;
            set => appName = value;
        }

        /// <summary>
        /// The application settings file (INI) in the application data folder.
        /// </summary>
        public static string ApplicationSettingsPath => PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "ApplicationSettings.ini");

        #endregion

        #region Properties

        /// <summary>
        /// The application folder that holds the product folders.
        /// </summary>
        public string AppFolder { get; set; }

        /// <summary>
        /// The OEM id.
        /// </summary>
        public string OemId { get; private set; }

        /// <summary>
        /// The project (product) id.
        /// </summary>
        public string ProductId { get; private set; }

        /// <summary>
        /// The project version.
        /// </summary>
        public string ProjectVersion { get; private set; }

        /// <summary>
        /// The machine code, or null.
        /// </summary>
        public string MachineCode { get; private set; }

        /// <summary>
        /// The product folder: <c>&lt;AppFolder&gt;/&lt;oem id&gt;-&lt;project id&gt;</c>.
        /// </summary>
        public string ProductPath { get; private set; }

        /// <summary>
        /// The folder of this version's content.
        /// </summary>
        public string VersionFolder { get; private set; }

        /// <summary>
        /// The lock file that exists while a package is being downloaded or unpacked.
        /// </summary>
        public string PackageLockFilePath => Beside(".lock");

        /// <summary>
        /// The manifest of a downloaded package that is not unpacked yet.
        /// </summary>
        public string PackageInfoFilePath => Beside(".xml");

        /// <summary>
        /// The manifest of the unpacked content.
        /// </summary>
        public string ManifestFilePath => Inside("manifest.xml");

        /// <summary>
        /// The cloning content.
        /// </summary>
        public string CloningFolder => Inside("cloning");

        /// <summary>
        /// The configurations.
        /// </summary>
        public string ConfigurationsFolder => Inside("configurations");

        /// <summary>
        /// The documents (manuals).
        /// </summary>
        public string DocumentsFolder => Inside("docs");

        /// <summary>
        /// The firmware packs.
        /// </summary>
        public string FirmwareFolder => Inside("firmware");

        /// <summary>
        /// The firmware update description in <see cref="FirmwareFolder"/>.
        /// </summary>
        public string FirmwareUpdatePath => Inside("firmware", "update.xml");

        /// <summary>
        /// The translations.
        /// </summary>
        public string LocalizationsFolder => Inside("i18n");

        /// <summary>
        /// The multistate descriptions.
        /// </summary>
        public string MultistateFolder => Inside("multistate");

        /// <summary>
        /// The variables model (memory layout).
        /// </summary>
        public string MemoryLayoutFolder => Inside("variables-model");

        /// <summary>
        /// The legacy target model.
        /// </summary>
        public string Model => Inside("model");

        /// <summary>
        /// The data-presentation files (log filters).
        /// </summary>
        public string DataPresentationFolder => Inside("data-presentation");

        /// <summary>
        /// The folder of the package's custom images (the device picture).
        /// </summary>
        public string CustomFolder => Inside("custom");

        /// <summary>
        /// The profiles.
        /// </summary>
        public string ProfilesFolder => Inside("profiles");

        /// <summary>
        /// The exported reports.
        /// </summary>
        public string ReportsFolder => Inside("reports");

        /// <summary>
        /// The wizard.
        /// </summary>
        public string WizardFolder => Inside("wizard");

        /// <summary>
        /// The wizard file in <see cref="WizardFolder"/>.
        /// </summary>
        public string WizardPath => Inside("wizard", "wizard.xml");

        /// <summary>
        /// The web user interface for desktops.
        /// </summary>
        public string UIDesktopFolder => Inside("cweb", "desktop");

        /// <summary>
        /// The web user interface for tablets.
        /// </summary>
        public string UITabletFolder => Inside("cweb", "tablet");

        /// <summary>
        /// The web user interface for phones.
        /// </summary>
        public string UIMobileFolder => Inside("cweb", "mobile");

        #endregion

        #region Methods

        /// <summary>
        /// Points the paths at a product version.
        /// </summary>
        /// <param name="oemId">The OEM id.</param>
        /// <param name="productId">The project id.</param>
        /// <param name="version">The project version.</param>
        /// <param name="machineCode">The machine code, or null.</param>
        public void SetProductPath(string oemId, string productId, string version, string machineCode)
        {
            OemId = oemId;
            ProductId = productId;
            ProjectVersion = version;
            MachineCode = string.IsNullOrWhiteSpace(machineCode) ? null : machineCode;
            ProductPath = PathUtils.Combine(AppFolder, oemId + PRODUCT_SEPARATOR + productId);
            VersionFolder = PathUtils.Combine(ProductPath, (MachineCode != null ? MachineCode + SEPARATOR : string.Empty) + VERSION_PREFIX + version);
        }

        /// <summary>
        /// Points the paths at a product version.
        /// </summary>
        /// <param name="oemId">The OEM id.</param>
        /// <param name="productId">The project id.</param>
        /// <param name="version">The project version.</param>
        /// <param name="machineCode">The machine code, or null.</param>
        public void SetProductPath(Guid oemId, Guid productId, string version, string machineCode)
            => SetProductPath(oemId.ToString(), productId.ToString(), version, machineCode);

        /// <summary>
        /// Points the paths at a version folder given relative to <see cref="AppFolder"/>
        /// (<c>&lt;oem id&gt;-&lt;project id&gt;/&lt;version folder&gt;</c>); the ids, version and machine code are read from the names.
        /// </summary>
        /// <param name="relativePath">The version folder, relative to <see cref="AppFolder"/>.</param>
        public void SetVersionFolder(string relativePath)
        {
            VersionFolder = PathUtils.Combine(AppFolder, relativePath);
            ProductPath = Path.GetDirectoryName(VersionFolder);

            string productName = Path.GetFileName(ProductPath);
            int guidLength = Guid.Empty.ToString().Length;
            if (productName != null && productName.Length == guidLength * 2 + PRODUCT_SEPARATOR.Length)
            {
                OemId = productName.Substring(0, guidLength);
                ProductId = productName.Substring(productName.Length - guidLength);
            }
            else
            {
                OemId = null;
                ProductId = null;
            }

            string versionName = Path.GetFileName(VersionFolder);
            ProjectVersion = WorkspacePackageProvider.GetVersionFromName(versionName);
            MachineCode = WorkspacePackageProvider.GetMachineCodeFromName(versionName);
        }

        private string Beside(string extension) => VersionFolder == null ? null : VersionFolder + extension;

        private string Inside(params string[] names) => VersionFolder == null ? null : PathUtils.Combine(new[] { VersionFolder }.Concat(names).ToArray());

        #endregion
    }
}
