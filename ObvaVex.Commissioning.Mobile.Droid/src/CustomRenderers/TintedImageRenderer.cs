/*
 * Renderer for TintedImage that recolors the native image with the element's TintColor after the
 * element is attached and after every property change.
 */
using Android.Content;
using Android.Graphics;
using ObvaVex.Commissioning.Mobile.Droid.CustomRenderers;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TintedImage), typeof(TintedImageRenderer))]
namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class TintedImageRenderer : ImageRenderer
    {
        public TintedImageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            SetTintedImage();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            SetTintedImage();
        }

        private void SetTintedImage()
        {
            if (Control == null || !(Element is TintedImage tintedImageElement))
                return;

            // The filter is applied on the UI thread through the dispatcher service. SrcIn keeps
            // the image's alpha and replaces its colors, so a black icon on a transparent
            // background tinted red turns red while the background stays transparent.
            IoC.Instance.Resolve<ObvaVex.Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                var porterColor = new PorterDuffColorFilter((Element as TintedImage).TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                Control.SetColorFilter(porterColor);
            });
        }
    }
}
