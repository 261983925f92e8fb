namespace BraneTor.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strings of this build read from the embedded BraneTorStrings resources in the current UI culture.
    /// </summary>
    public class BraneTorStrings
    {
        private static ResourceManager resourceMan;

        internal BraneTorStrings()
        {
        }

        /// <summary>
        /// The ResourceManager that reads these strings.
        /// </summary>
        public static ResourceManager ResourceManager => resourceMan ?? (resourceMan = new ResourceManager("BraneTor.Resources.BraneTorStrings", typeof(BraneTorStrings).Assembly));

        /// <summary>
        /// The culture to read the strings in; null for the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to the end user licence agreement of the application.</summary>
        public static string EulaValue => ResourceManager.GetString("EulaValue", Culture);
    }
}
