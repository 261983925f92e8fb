/*
 * Renders a CustomBoxView and, when IsRounded is set, derives its corner radius from its size so
 * the box becomes a circle or a pill. The radius is recomputed when the element attaches and when
 * its size changes.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Runtime;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    [Preserve(AllMembers = true)]
    public class CustomBoxViewRenderer : BoxRenderer
    {
        public CustomBoxViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);

            // A plain BoxView gets no rounding.
            if (Element is CustomBoxView customBoxView)
            {
                UpdateCornerRadius(customBoxView);
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element is CustomBoxView customBoxView)
            {
                switch (e.PropertyName)
                {
                    case nameof(CustomBoxView.CornerRadiusProperty):
                    // Width and Height change after layout, so recomputing here keeps the radius
                    // matched to the final size.
                    case nameof(CustomBoxView.Height):
                    case nameof(CustomBoxView.Width):
                        UpdateCornerRadius(customBoxView);
                        break;
                }
            }
        }

        void UpdateCornerRadius(CustomBoxView customBox)
        {
            if (customBox.IsRounded)
            {
                // The radius is half the shorter side. An 80 by 40 box gets a radius of 20, which
                // rounds both short ends fully.
                customBox.CornerRadius = Math.Min(customBox.Width, customBox.Height) * 0.5;
            }
        }
    }
}
