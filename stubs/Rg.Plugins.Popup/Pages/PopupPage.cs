// Stand-in for the outside library Rg.Plugins.Popup (not served by NuGet here), written from its callers.
// A popup page is a ContentPage that PopupNavigation shows over the application's pages.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A dialog page shown above the current page; open and close it through
    /// <see cref="Services.PopupNavigation"/>.
    /// </summary>
    public class PopupPage : ContentPage
    {
        /// <summary>Backs <see cref="CloseWhenBackgroundIsClicked"/>.</summary>
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>Backs <see cref="HasKeyboardOffset"/>.</summary>
        public static readonly BindableProperty HasKeyboardOffsetProperty =
            BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);

        /// <summary>
        /// Gets or sets whether a click on the area around the popup closes it. The stand-in page fills the
        /// screen, so it has no such area: the value is kept for a platform part that draws one.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the popup moves up by the height of the on-screen keyboard. Kept for a platform
        /// part that measures the keyboard; the stand-in has none.
        /// </summary>
        public bool HasKeyboardOffset
        {
            get => (bool)GetValue(HasKeyboardOffsetProperty);
            set => SetValue(HasKeyboardOffsetProperty, value);
        }
    }
}
