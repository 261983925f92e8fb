namespace BraneTor.UI
{
    /// <summary>
    /// The application of this build: the shared mobile application, which the Android head's MainActivity resolves
    /// and loads once it has set this build's application constants (name, features, languages, EULA).
    /// </summary>
    public class App : ObvaVex.Commissioning.Mobile.UI.App
    {
        /// <summary>
        /// Creates the application; the shared constructor applies the theme and language and opens the first page.
        /// </summary>
        public App()
            : base()
        {
        }
    }
}
