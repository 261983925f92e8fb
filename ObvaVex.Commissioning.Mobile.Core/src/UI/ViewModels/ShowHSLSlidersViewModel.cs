/*
 * Holds the state of a colour picker that edits one colour as hue, saturation, luminosity and
 * alpha values alongside a hex string. The constructor parses the starting hex colour once and
 * derives every slider value and gradient end colour from it. After that each property changes on
 * its own, because nothing in this class recomputes one from another. The placeholder shows the
 * hex format the entry expects, with or without an alpha byte.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using System.Threading;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowHSLSlidersViewModel : NotificableEntity
    {
        public ManualResetEvent ManualResetEvent { get; set; }

        private string stringColor;
        public string StringColor
        {
            get => stringColor;
            set => SetProperty(ref stringColor, value);
        }

        public string Title { get; set; }

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public bool ShowAlpha { get; set; }

        private string placeholderText;
        public string PlaceholderText
        {
            get => placeholderText;
            set => SetProperty(ref placeholderText, value);
        }

        private double hue;
        public double Hue
        {
            get => hue;
            set => SetProperty(ref hue, value);
        }

        private double saturation;
        public double Saturation
        {
            get => saturation;
            set => SetProperty(ref saturation, value);
        }

        private double luminosity;
        public double Luminosity
        {
            get => luminosity;
            set => SetProperty(ref luminosity, value);
        }

        /// <summary>
        /// Starts fully opaque, though the constructor replaces it with the parsed colour's alpha.
        /// </summary>
        private double alpha = 1d;
        public double Alpha
        {
            get => alpha;
            set => SetProperty(ref alpha, value);
        }


        private Color customColor;
        public Color CustomColor
        {
            get => customColor;
            set => SetProperty(ref customColor, value);
        }

        /// <summary>
        /// Together with SaturationColor1, marks the ends of the saturation gradient: the current
        /// hue and luminosity at saturation 0 and at saturation 1.
        /// </summary>
        private Color saturationColor0;
        public Color SaturationColor0
        {
            get => saturationColor0;
            set => SetProperty(ref saturationColor0, value);
        }

        private Color saturationColor1;
        public Color SaturationColor1
        {
            get => saturationColor1;
            set => SetProperty(ref saturationColor1, value);
        }

        /// <summary>
        /// The current hue and saturation at luminosity 0.5, the midpoint of the luminosity scale.
        /// </summary>
        private Color luminosityColor;
        public Color LuminosityColor
        {
            get => luminosityColor;
            set => SetProperty(ref luminosityColor, value);
        }

        /// <summary>
        /// The current colour built without an alpha argument, so it takes FromHsla's default full
        /// opacity.
        /// </summary>
        private Color alphaColor;
        public Color AlphaColor
        {
            get => alphaColor;
            set => SetProperty(ref alphaColor, value);
        }

        public string PositiveButtonText { get; set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; }

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string Result { get; set; }



        public ShowHSLSlidersViewModel(string title, string defaultColor, bool showAlpha, ManualResetEvent manualResetEvent)
        {
            this.Title = title;
            // Backing fields are set directly here, so these starting values are assigned without
            // going through SetProperty.
            this.stringColor = defaultColor;
            this.ShowAlpha = showAlpha;

            // For example, "#FF0000" gives hue 0, saturation 1, luminosity 0.5 and alpha 1, so
            // SaturationColor0 is mid grey and SaturationColor1 is pure red.
            this.customColor = Color.FromHex(this.StringColor);
            this.hue = this.CustomColor.Hue;
            this.saturation = this.CustomColor.Saturation;
            this.luminosity = this.CustomColor.Luminosity;
            this.alpha = this.CustomColor.A;
            this.saturationColor0 = Color.FromHsla(this.Hue, 0d, this.Luminosity);
            this.saturationColor1 = Color.FromHsla(this.Hue, 1d, this.Luminosity);
            this.luminosityColor = Color.FromHsla(this.Hue, this.Saturation, 0.5d);
            this.alphaColor = Color.FromHsla(this.Hue, this.Saturation, this.Luminosity);

            this.ManualResetEvent = manualResetEvent;

            // Eight hex digits when alpha is shown, six otherwise.
            if (showAlpha)
                this.PlaceholderText = "#AARRGGBB";
            else
                this.PlaceholderText = "#RRGGBB";

            this.PositiveButtonText = ApplicaStrings.Ok;
            this.NegativeButtonText = ApplicaStrings.Cancel;
        }
    }
}
