/*
 * Keeps two forms of one colour in step on the view model. A change to Hue, Saturation, Luminosity
 * or Alpha rebuilds CustomColor and the hex StringColor, and a StringColor that parses as hex sets
 * CustomColor and the four slider values. The updating flag stops the writes of one pass from
 * starting another. OK accepts only 6 or 8 hex digits and stores them as an upper-case Result with
 * a leading #, while Cancel stores null; both pop the page and then set ManualResetEvent.
 */
using System;
using System.Linq;
using System.ComponentModel;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views.Popups
{
    /// <summary>
    /// Picks a colour with hue, saturation, luminosity (and alpha) sliders or as hex text; the result is the hex text.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowHSLSlidersView : PopupPage
    {
        private ShowHSLSlidersViewModel viewModel;
        private bool updating;

        public ShowHSLSlidersView()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Detach from the previous view model first; otherwise it would keep driving this page
            // after the binding context changes.
            if (viewModel != null)
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            viewModel = BindingContext as ShowHSLSlidersViewModel;
            if (viewModel != null)
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (updating || viewModel == null)
                return;

            // The writes below can raise PropertyChanged again, and those calls return at the
            // guard; finally clears the guard even when a write throws.
            updating = true;
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ShowHSLSlidersViewModel.Hue):
                    case nameof(ShowHSLSlidersViewModel.Saturation):
                    case nameof(ShowHSLSlidersViewModel.Luminosity):
                    case nameof(ShowHSLSlidersViewModel.Alpha):
                        // Without ShowAlpha the alpha is fixed at 1, so a hidden slider has no
                        // effect on the colour.
                        viewModel.CustomColor = Color.FromHsla(viewModel.Hue, viewModel.Saturation, viewModel.Luminosity, viewModel.ShowAlpha ? viewModel.Alpha : 1d);
                        viewModel.StringColor = ToHex(viewModel.CustomColor);
                        break;
                    case nameof(ShowHSLSlidersViewModel.StringColor):
                        // Text that does not parse, such as a half-typed value, leaves the sliders
                        // as they are.
                        if (TryParse(viewModel.StringColor, out Color color))
                        {
                            viewModel.CustomColor = color;
                            viewModel.Hue = color.Hue;
                            viewModel.Saturation = color.Saturation;
                            viewModel.Luminosity = color.Luminosity;
                            viewModel.Alpha = color.A;
                        }
                        break;
                }
            }
            finally
            {
                updating = false;
            }
        }

        private string ToHex(Color color)
        {
            // Each channel goes from 0..1 to two hex digits: R 1, G 0.5, B 0 gives FF, 80 (127.5
            // rounds to the even 128) and 00, so FF8000.
            string rgb = $"{(int)Math.Round(color.R * 255):X2}{(int)Math.Round(color.G * 255):X2}{(int)Math.Round(color.B * 255):X2}";
            // Alpha goes first, as #AARRGGBB, which is the 8-digit form TryParse accepts back.
            return viewModel?.ShowAlpha == true ? $"#{(int)Math.Round(color.A * 255):X2}{rgb}" : $"#{rgb}";
        }

        private static bool TryParse(string text, out Color color)
        {
            color = Color.Default;
            string hex = text?.Trim().TrimStart('#');
            if (string.IsNullOrEmpty(hex) || (hex.Length != 6 && hex.Length != 8))
                return false;
            foreach (char c in hex)
                if (!Uri.IsHexDigit(c))
                    return false;

            color = Color.FromHex(hex);
            return true;
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (viewModel == null || !TryParse(viewModel.StringColor, out _))
                return;

            // Normalised: " #ff8000" becomes "#FF8000".
            viewModel.Result = "#" + viewModel.StringColor.Trim().TrimStart('#').ToUpperInvariant();
            await Close();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            if (viewModel == null)
                return;

            viewModel.Result = null;
            await Close();
        }

        private async System.Threading.Tasks.Task Close()
        {
            // Kept before the await so the signal reaches the view model that was bound when
            // closing began.
            ShowHSLSlidersViewModel current = viewModel;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            current?.ManualResetEvent?.Set();
        }
    }
}
