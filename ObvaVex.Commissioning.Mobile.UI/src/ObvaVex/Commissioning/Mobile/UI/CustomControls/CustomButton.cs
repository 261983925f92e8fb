using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// A button with a background and text colour per state (enabled, disabled, pressed). The platform renderer draws
    /// the pressed state; elsewhere the colours of the enabled or disabled state are applied.
    /// </summary>
    public class CustomButton : Button
    {
        /// <summary>The enabled background colour property.</summary>
        public static readonly BindableProperty EnabledBackgroundColorProperty =
            BindableProperty.Create(nameof(EnabledBackgroundColor), typeof(Color), typeof(CustomButton), Color.Default, propertyChanged: OnColorChanged);

        /// <summary>The enabled background colour.</summary>
        public Color EnabledBackgroundColor
        {
            get => (Color)GetValue(EnabledBackgroundColorProperty);
            set => SetValue(EnabledBackgroundColorProperty, value);
        }

        /// <summary>The disabled background colour property.</summary>
        public static readonly BindableProperty DisabledBackgroundColorProperty =
            BindableProperty.Create(nameof(DisabledBackgroundColor), typeof(Color), typeof(CustomButton), Color.Default, propertyChanged: OnColorChanged);

        /// <summary>The disabled background colour.</summary>
        public Color DisabledBackgroundColor
        {
            get => (Color)GetValue(DisabledBackgroundColorProperty);
            set => SetValue(DisabledBackgroundColorProperty, value);
        }

        /// <summary>The pressed background colour property.</summary>
        public static readonly BindableProperty PressedBackgroundColorProperty =
            BindableProperty.Create(nameof(PressedBackgroundColor), typeof(Color), typeof(CustomButton), Color.Default, propertyChanged: OnColorChanged);

        /// <summary>The pressed background colour.</summary>
        public Color PressedBackgroundColor
        {
            get => (Color)GetValue(PressedBackgroundColorProperty);
            set => SetValue(PressedBackgroundColorProperty, value);
        }

        /// <summary>The enabled text colour property.</summary>
        public static readonly BindableProperty EnabledTextColorProperty =
            BindableProperty.Create(nameof(EnabledTextColor), typeof(Color), typeof(CustomButton), Color.Default, propertyChanged: OnColorChanged);

        /// <summary>The enabled text colour.</summary>
        public Color EnabledTextColor
        {
            get => (Color)GetValue(EnabledTextColorProperty);
            set => SetValue(EnabledTextColorProperty, value);
        }

        /// <summary>The disabled text colour property.</summary>
        public static readonly BindableProperty DisabledTextColorProperty =
            BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(CustomButton), Color.Default, propertyChanged: OnColorChanged);

        /// <summary>The disabled text colour.</summary>
        public Color DisabledTextColor
        {
            get => (Color)GetValue(DisabledTextColorProperty);
            set => SetValue(DisabledTextColorProperty, value);
        }

        /// <summary>The pressed text colour property.</summary>
        public static readonly BindableProperty PressedTextColorProperty =
            BindableProperty.Create(nameof(PressedTextColor), typeof(Color), typeof(CustomButton), Color.Default, propertyChanged: OnColorChanged);

        /// <summary>The pressed text colour.</summary>
        public Color PressedTextColor
        {
            get => (Color)GetValue(PressedTextColorProperty);
            set => SetValue(PressedTextColorProperty, value);
        }

        /// <summary>
        /// Creates the button.
        /// </summary>
        public CustomButton()
        {
            Pressed += (sender, e) => ApplyColors(true);
            Released += (sender, e) => ApplyColors(false);
        }

        /// <inheritdoc/>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                ApplyColors(false);
        }

        private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomButton)bindable).ApplyColors(false);
        }

        private void ApplyColors(bool pressed)
        {
            Color background = pressed ? PressedBackgroundColor : IsEnabled ? EnabledBackgroundColor : DisabledBackgroundColor;
            Color text = pressed ? PressedTextColor : IsEnabled ? EnabledTextColor : DisabledTextColor;
            if (background != Color.Default)
                BackgroundColor = background;
            if (text != Color.Default)
                TextColor = text;
        }
    }
}
