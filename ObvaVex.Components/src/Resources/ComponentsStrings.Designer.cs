namespace ObvaVex.Components.Resources
{
    using System.Resources;

    /// <summary>
    /// The strings of the components, read from the embedded ComponentsStrings resources in the current UI culture.
    /// </summary>
    public class ComponentsStrings
    {
        private static ResourceManager resourceMan;

        internal ComponentsStrings()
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
                    resourceMan = new ResourceManager("ObvaVex.Components.Resources.ComponentsStrings", typeof(ComponentsStrings).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Copy
        /// </summary>
        public static string Copy => ResourceManager.GetString("Copy");

        /// <summary>
        /// Looks up a localized string similar to Credits
        /// </summary>
        public static string Credits => ResourceManager.GetString("Credits");

        /// <summary>
        /// Looks up a localized string similar to Download
        /// </summary>
        public static string Download => ResourceManager.GetString("Download");

        /// <summary>
        /// Looks up a localized string similar to Error
        /// </summary>
        public static string Error => ResourceManager.GetString("Error");

        /// <summary>
        /// Looks up a localized string similar to Export
        /// </summary>
        public static string Export => ResourceManager.GetString("Export");

        /// <summary>
        /// Looks up a localized string similar to The name contains invalid characters.
        /// </summary>
        public static string InvalidCharactersInName => ResourceManager.GetString("InvalidCharactersInName");

        /// <summary>
        /// Looks up a localized string similar to Invalid file format.
        /// </summary>
        public static string InvalidFileFormat => ResourceManager.GetString("InvalidFileFormat");

        /// <summary>
        /// Looks up a localized string similar to Loading, please wait...
        /// </summary>
        public static string LoadingPleaseWait => ResourceManager.GetString("LoadingPleaseWait");

        /// <summary>
        /// Looks up a localized string similar to Password request
        /// </summary>
        public static string PasswordRequest => ResourceManager.GetString("PasswordRequest");

        /// <summary>
        /// Looks up a localized string similar to Please insert the password:
        /// </summary>
        public static string RequestPasswordInsert => ResourceManager.GetString("RequestPasswordInsert");

        /// <summary>
        /// Looks up a localized string similar to Signature
        /// </summary>
        public static string Signature => ResourceManager.GetString("Signature");

        /// <summary>
        /// Looks up a localized string similar to Wrong password.
        /// </summary>
        public static string WrongPassword => ResourceManager.GetString("WrongPassword");
    }
}
