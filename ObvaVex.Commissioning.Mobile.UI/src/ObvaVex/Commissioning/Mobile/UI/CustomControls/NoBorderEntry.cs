using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// Custom Entry without borders.
    /// </summary>
    public class NoBorderEntry : Entry
    {
        #region Public Properties

        /// <summary>
        /// Indicates the Placeholder Text color.
        /// </summary>
        public static BindableProperty PlaceholderTextColorProperty = BindableProperty.Create(
            propertyName: "PlaceholderTextColor",
            returnType: typeof(Color),
            declaringType: typeof(NoBorderEntry),
            defaultValue: ObvaVex.Commissioning.Mobile.Colors.BaseDescriptionColor);

        /// <summary>
        /// Gets or sets the Placeholder Text Color.
        /// </summary>
        /// <value>The placeholder text color.</value>
        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        #endregion
    }
}
