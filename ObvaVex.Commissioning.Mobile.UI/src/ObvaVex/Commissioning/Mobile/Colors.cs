using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile
{
    /// <summary>
    /// The colours of the current theme, read from the application resources that App.SetTheme writes; before a
    /// theme is set, the light theme's values.
    /// </summary>
    public static class Colors
    {
        /// <summary>Theme colour "PrimaryBackgroundColor".</summary>
        public static Color PrimaryBackgroundColor => Get("PrimaryBackgroundColor", "#D8DAE7");

        /// <summary>Theme colour "PrimaryTextIconColor".</summary>
        public static Color PrimaryTextIconColor => Get("PrimaryTextIconColor", "#3B4961");

        /// <summary>Theme colour "PrimaryTextIconDisabledColor".</summary>
        public static Color PrimaryTextIconDisabledColor => Get("PrimaryTextIconDisabledColor", "#663B4961");

        /// <summary>Theme colour "PrimaryDescriptionColor".</summary>
        public static Color PrimaryDescriptionColor => Get("PrimaryDescriptionColor", "#979797");

        /// <summary>Theme colour "PrimaryAlarmsColor".</summary>
        public static Color PrimaryAlarmsColor => Get("PrimaryAlarmsColor", "#DE1817");

        /// <summary>Theme colour "SecondaryBackgroundColor".</summary>
        public static Color SecondaryBackgroundColor => Get("SecondaryBackgroundColor", "#3B4961");

        /// <summary>Theme colour "SecondaryTextIconColor".</summary>
        public static Color SecondaryTextIconColor => Get("SecondaryTextIconColor", "#FFFFFF");

        /// <summary>Theme colour "SecondaryTextIconDisabledColor".</summary>
        public static Color SecondaryTextIconDisabledColor => Get("SecondaryTextIconDisabledColor", "#66FFFFFF");

        /// <summary>Theme colour "GradientColor1".</summary>
        public static Color GradientColor1 => Get("GradientColor1", "#3B4961");

        /// <summary>Theme colour "GradientColor2".</summary>
        public static Color GradientColor2 => Get("GradientColor2", "#6C7688");

        /// <summary>Theme colour "GradientTextIconColor".</summary>
        public static Color GradientTextIconColor => Get("GradientTextIconColor", "#FFFFFF");

        /// <summary>Theme colour "GradientTextIconDisabledColor".</summary>
        public static Color GradientTextIconDisabledColor => Get("GradientTextIconDisabledColor", "#66FFFFFF");

        /// <summary>Theme colour "CardBackgroundColor".</summary>
        public static Color CardBackgroundColor => Get("CardBackgroundColor", "#FFFFFF");

        /// <summary>Theme colour "CardTextIconColor".</summary>
        public static Color CardTextIconColor => Get("CardTextIconColor", "#3B4961");

        /// <summary>Theme colour "CardTextIconDisabledColor".</summary>
        public static Color CardTextIconDisabledColor => Get("CardTextIconDisabledColor", "#663B4961");

        /// <summary>Theme colour "CardDescriptionColor".</summary>
        public static Color CardDescriptionColor => Get("CardDescriptionColor", "#979797");

        /// <summary>Theme colour "CardAlarmsColor".</summary>
        public static Color CardAlarmsColor => Get("CardAlarmsColor", "#DE1817");

        /// <summary>Theme colour "BaseSeparatorColor".</summary>
        public static Color BaseSeparatorColor => Get("BaseSeparatorColor", "#000000");

        /// <summary>Theme colour "BaseBackgroundColor".</summary>
        public static Color BaseBackgroundColor => Get("BaseBackgroundColor", "#F1F2F7");

        /// <summary>Theme colour "BaseBackgroundDisabledColor".</summary>
        public static Color BaseBackgroundDisabledColor => Get("BaseBackgroundDisabledColor", "#66F1F2F7");

        /// <summary>Theme colour "BaseSecondaryBackgroundColor".</summary>
        public static Color BaseSecondaryBackgroundColor => Get("BaseSecondaryBackgroundColor", "#1A3B4961");

        /// <summary>Theme colour "BaseTextIconColor".</summary>
        public static Color BaseTextIconColor => Get("BaseTextIconColor", "#3B4961");

        /// <summary>Theme colour "BaseTextIconDisabledColor".</summary>
        public static Color BaseTextIconDisabledColor => Get("BaseTextIconDisabledColor", "#663B4961");

        /// <summary>Theme colour "BaseDescriptionColor".</summary>
        public static Color BaseDescriptionColor => Get("BaseDescriptionColor", "#979797");

        /// <summary>Theme colour "BaseAlarmsColor".</summary>
        public static Color BaseAlarmsColor => Get("BaseAlarmsColor", "#DE1817");

        /// <summary>Theme colour "BaseOkColor".</summary>
        public static Color BaseOkColor => Get("BaseOkColor", "#70B62F");

        /// <summary>Theme colour "BaseUpdateColor".</summary>
        public static Color BaseUpdateColor => Get("BaseUpdateColor", "#0C95F9");

        /// <summary>Theme colour "BaseAxisLineColor".</summary>
        public static Color BaseAxisLineColor => Get("BaseAxisLineColor", "#979797");

        /// <summary>Theme colour "BaseTooltipBackgroundColor".</summary>
        public static Color BaseTooltipBackgroundColor => Get("BaseTooltipBackgroundColor", "#FFFFFF");

        /// <summary>Theme colour "BaseTooltipTextColor".</summary>
        public static Color BaseTooltipTextColor => Get("BaseTooltipTextColor", "#777");

        /// <summary>Theme colour "BaseActionMenuBackgroundColor".</summary>
        public static Color BaseActionMenuBackgroundColor => Get("BaseActionMenuBackgroundColor", "#F1F2F7");

        /// <summary>Theme colour "BaseSwitchThumbColor".</summary>
        public static Color BaseSwitchThumbColor => Get("BaseSwitchThumbColor", "#FFFFFF");

        /// <summary>Theme colour "DialogTransparentBackgroundColor".</summary>
        public static Color DialogTransparentBackgroundColor => Get("DialogTransparentBackgroundColor", "#80000000");

        /// <summary>Theme colour "PdfAccentColor".</summary>
        public static Color PdfAccentColor => Get("PdfAccentColor", "#3B4961");

        /// <summary>Background colour of the filled buttons (App.xaml "BaseButtonBackgroundColor").</summary>
        public static Color BaseButtonBackgroundColor => Get("BaseButtonBackgroundColor", "#3B4961");

        /// <summary>Text colour of the filled buttons (App.xaml "BaseButtonTextColor").</summary>
        public static Color BaseButtonTextColor => Get("BaseButtonTextColor", "#FFFFFF");

        /// <summary>Colour of the text buttons of cards and dialogs (the card text colour).</summary>
        public static Color CardButtonsColor => Get("CardButtonsColor", CardTextIconColor.ToHex());

        /// <summary>Accent colour on gradients (the second gradient colour).</summary>
        public static Color GradientAccentColor => Get("GradientAccentColor", GradientColor2.ToHex());

        private static Color Get(string key, string lightValue)
        {
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object value))
            {
                if (value is Color color)
                    return color;
                if (value is string text)
                    return Color.FromHex(text);
            }

            return Color.FromHex(lightValue);
        }
    }
}
