/*
 * Loads the XAML layout for the first wizard step, with no logic beyond InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// The view for the first wizard step
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeView : ContentView
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
