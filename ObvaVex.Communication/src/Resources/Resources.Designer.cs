namespace ObvaVex.Communication.Resources
{
    using System.Resources;

    /// <summary>
    /// The strings of the communication layer, read from the embedded Resources resources in the current UI culture.
    /// The texts of the error codes (keys "Err_" and the <see cref="Err"/> name) are read by <see cref="CommErr"/>.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        /// <summary>
        /// The ResourceManager that reads these strings.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan is null)
                    resourceMan = new ResourceManager("ObvaVex.Communication.Resources.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The device log is not initialized.
        /// </summary>
        public static string LogNotInitialized => ResourceManager.GetString("LogNotInitialized");

        /// <summary>
        /// Looks up a localized string similar to The binary file to download was not found.
        /// </summary>
        public static string FullDownloadBinNotFound => ResourceManager.GetString("FullDownloadBinNotFound");

        /// <summary>
        /// Looks up a localized string similar to Reading the download permission...
        /// </summary>
        public static string FullDownloadReadSema => ResourceManager.GetString("FullDownloadReadSema");

        /// <summary>
        /// Looks up a localized string similar to Download aborted.
        /// </summary>
        public static string FullDownloadAbort => ResourceManager.GetString("FullDownloadAbort");

        /// <summary>
        /// Looks up a localized string similar to The device denied the download.
        /// </summary>
        public static string FullDownloadPermissionDenied => ResourceManager.GetString("FullDownloadPermissionDenied");

        /// <summary>
        /// Looks up a localized string similar to Clearing the application...
        /// </summary>
        public static string FullDownloadClearing => ResourceManager.GetString("FullDownloadClearing");

        /// <summary>
        /// Looks up a localized string similar to Downloading the application...
        /// </summary>
        public static string FullDownloadDownloading => ResourceManager.GetString("FullDownloadDownloading");

        /// <summary>
        /// Looks up a localized string similar to Loading the application...
        /// </summary>
        public static string FullDownloadLoading => ResourceManager.GetString("FullDownloadLoading");

        /// <summary>
        /// Looks up a localized string similar to Starting the application...
        /// </summary>
        public static string FullDownloadStarting => ResourceManager.GetString("FullDownloadStarting");
    }
}
