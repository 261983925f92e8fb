using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Resources
{
    /// <summary>
    /// The theme colours of the application, kept in its resources under the names of these members.
    /// </summary>
    public static class ApplicaStyles
    {
        public static Color BaseBackgroundColor => Get(nameof(BaseBackgroundColor));

        public static Color BaseTextIconColor => Get(nameof(BaseTextIconColor));

        public static Color BaseDescriptionColor => Get(nameof(BaseDescriptionColor));

        public static Color PrimaryBackgroundColor => Get(nameof(PrimaryBackgroundColor));

        public static Color BaseAlarmsColor => Get(nameof(BaseAlarmsColor));

        private static Color Get(string key) => (Color)Application.Current.Resources[key];
    }
}
