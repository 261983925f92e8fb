/*
 * Renders a CustomFrame by restyling the frame's GradientDrawable background with its background
 * color, border and corner radius, converted from device-independent units to pixels. The style is
 * applied again when the element is attached and when the corner radius or border color changes.
 */
using System;
using Android.Content;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using AGB = Android.Graphics.Drawables;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class CustomFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public CustomFrameRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Styling happens only once both a new element and its native control exist.
            if (e.NewElement != null && Control != null)
            {
                SetControl();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CustomFrame.CornerRadius) ||
                e.PropertyName == nameof(CustomFrame.BorderColor) ||
                e.PropertyName == nameof(CustomFrame))
            {
                SetControl();
            }
        }

        void SetControl()
        {
            // A background of any other type is left as it is.
            var control = Control.Background as AGB.GradientDrawable;
            if (control != null)
            {
                var element = Element as CustomFrame;
                // Density scales units to pixels. At density 2, a BorderWidth of 1.5 gives 3 px
                // and a CornerRadius of 8 gives 16 px. The border width is truncated to an
                // integer.
                var borderWidth = (int)(Context.Resources.DisplayMetrics.Density * element.BorderWidth);
                var cornerRadius = (Context.Resources.DisplayMetrics.Density * element.CornerRadius);
                control.SetColor(element.BackgroundColor.ToAndroid());
                control.SetStroke(borderWidth, element.BorderColor.ToAndroid());
                control.SetCornerRadius(Convert.ToSingle(cornerRadius));
            }
        }
    }
}
