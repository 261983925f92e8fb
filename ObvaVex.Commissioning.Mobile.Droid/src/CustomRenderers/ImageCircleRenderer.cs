/*
 * Maps ImageCircle onto the stock Android image renderer with no added behavior; Preserve with
 * AllMembers keeps the class and its members from being stripped by the Xamarin linker.
 */
using Android.Content;
using Android.Runtime;
using ObvaVex.Commissioning.Mobile.Droid.CustomRenderers;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ImageCircle), typeof(ImageCircleRenderer))]
namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    [Preserve(AllMembers = true)]
    public class ImageCircleRenderer : ImageRenderer
    {
        #region Constructor

        public ImageCircleRenderer(Context context) : base(context)
        {
        }

        #endregion
    }
}
