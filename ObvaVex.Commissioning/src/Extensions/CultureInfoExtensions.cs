namespace ObvaVex.Commissioning.Extensions {
    using System.Globalization;
    
    /// <summary>
    /// Provides some extensions to a CultureInfo class database to achieve some objectives.
    /// </summary>
    public static class CultureInfoExtensions {

        /// <summary>
        /// Indicates whether 24 hrs time is being used in the current culture.
        /// </summary>
        /// <returns>True if 24 hrs time is being used, false otherwise.</returns>
        public static bool Is24Hrs(this CultureInfo cultureInfo) {
            return cultureInfo.DateTimeFormat.ShortTimePattern.Contains("H");
        }
    }
}
