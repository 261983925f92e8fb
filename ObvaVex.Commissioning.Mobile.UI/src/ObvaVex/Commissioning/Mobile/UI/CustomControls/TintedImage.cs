using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// An image drawn in one colour (the platform renderer applies <see cref="TintColor"/>).
    /// </summary>
    public class TintedImage : Image
    {
        /// <summary>
        /// The tint colour property.
        /// </summary>
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Default);

        /// <summary>
        /// The colour the image is drawn in; <see cref="Color.Default"/> keeps its own colours.
        /// </summary>
        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
