/*
 * Maps a font family and Forms font attributes to a file name of the form Family-Style.ttf. For
 * example, Bold plus Italic gives "Family-BoldItalic.ttf", and no attributes gives
 * "Family-Regular.ttf".
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Droid.Helpers
{
    public static class FontHelper
    {

        public static string GetFontName(string fontFamily, FontAttributes fontAttributes)
        {
            string fontType = "Regular";
            var isBold = fontAttributes.HasFlag(FontAttributes.Bold);
            var isItalic = fontAttributes.HasFlag(FontAttributes.Italic);

            // The combined case is tested first, because either single-flag test would also match
            // it.
            if (isBold && isItalic)
            {
                fontType = "BoldItalic";
            }
            else if (isBold)
            {
                fontType = "Bold";
            }
            else if (isItalic)
            {
                fontType = "Italic";
            }

            return $"{fontFamily}-{fontType}.ttf";
        }

    }
}
