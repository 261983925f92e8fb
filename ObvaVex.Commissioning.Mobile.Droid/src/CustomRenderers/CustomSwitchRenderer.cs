/*
 * Android renderer for CustomSwitch that keeps the native thumb and track colors in step with the
 * element's ThumbColor, OnColor and OffColor and with its checked state. Colors are applied again
 * when the element is attached, on every element property change and after every native checked
 * change. The checked handler also copies the new state into IsToggled and raises the element's
 * Toggled event.
 */
using Android.Content;
using Android.Widget;
using AndroidX.Core.Content;
using ObvaVex.Commissioning.Mobile.Droid.CustomRenderers;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(CustomSwitch), typeof(CustomSwitchRenderer))]
namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class CustomSwitchRenderer : SwitchRenderer
    {
        public CustomSwitchRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

            Control.CheckedChange += OnCheckedChange;
            SetTrackColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for any property, so a change to IsEnabled or to one of the colors recolors the
            // switch right away.
            SetTrackColor();
            base.OnElementPropertyChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            Control.CheckedChange -= OnCheckedChange;
            base.Dispose(disposing);
        }

        private void OnCheckedChange(object sender, EventArgs e)
        {
            // The native checked state goes into IsToggled before Toggled is raised, so handlers
            // read the updated value.
            if (sender is Android.Widget.Switch control && Element is CustomSwitch element)
            {
                element.SetValueFromRenderer(
                    Xamarin.Forms.Switch.IsToggledProperty,
                    control.Checked);

                // manually fire the element event (as an additional safe guard)
                element.OnToggled(
                    element,
                    new ToggledEventArgs(
                        control.Checked));
            }

            // Runs after the state change so the track moves between OnColor and OffColor.
            SetTrackColor();
        }

        private void SetTrackColor()
        {
            if (Control == null || !(Element is CustomSwitch element))
                return;

            // A disabled switch keeps each color's RGB but sets its alpha to 0.75; for example, an
            // opaque OnColor (0, 0.5, 1, 1) becomes (0, 0.5, 1, 0.75).
            var thumbColor = element.IsEnabled ? element.ThumbColor : new Color(element.ThumbColor.R, element.ThumbColor.G, element.ThumbColor.B, 0.75);
            var onColor = element.IsEnabled ? element.OnColor : new Color(element.OnColor.R, element.OnColor.G, element.OnColor.B, 0.75);
            var offColor = element.IsEnabled ? element.OffColor : new Color(element.OffColor.R, element.OffColor.G, element.OffColor.B, 0.75);

            Control.ThumbDrawable.SetColorFilter(AndroidX.Core.Graphics.BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(thumbColor.ToAndroid(), AndroidX.Core.Graphics.BlendModeCompat.SrcAtop));

            // The on track uses SrcOver, while the off track and the thumb use SrcAtop, which
            // keeps the drawable's own alpha shape.
            if (Control.Checked)
            {
                Control.TrackDrawable.SetColorFilter(AndroidX.Core.Graphics.BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(onColor.ToAndroid(), AndroidX.Core.Graphics.BlendModeCompat.SrcOver));
            }
            else
            {
                Control.TrackDrawable.SetColorFilter(AndroidX.Core.Graphics.BlendModeColorFilterCompat.CreateBlendModeColorFilterCompat(offColor.ToAndroid(), AndroidX.Core.Graphics.BlendModeCompat.SrcAtop));
            }
        }
    }
}
