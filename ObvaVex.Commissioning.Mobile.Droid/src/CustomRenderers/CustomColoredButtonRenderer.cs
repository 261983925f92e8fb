/*
 * Gives a CustomButton per-state colors by building a StateListDrawable for its background and a
 * ColorStateList for its text, each covering pressed, disabled and enabled. All backgrounds share
 * the element's border color, border width and corner radius, scaled by screen density, and the
 * text is kept to one line ending in an ellipsis. Everything is rebuilt when the element is
 * attached and whenever one of the six color properties changes.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Text;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AGB = Android.Graphics.Drawables;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class CustomColoredButtonRenderer : CustomFontButtonRenderer
    {
        public CustomColoredButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Only a newly attached element is styled; detaching leaves the control as it is.
            if (e.NewElement != null)
            {
                SetControl();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CustomButton.EnabledBackgroundColor) ||
                e.PropertyName == nameof(CustomButton.DisabledBackgroundColor) ||
                e.PropertyName == nameof(CustomButton.PressedBackgroundColor) ||
                e.PropertyName == nameof(CustomButton.EnabledTextColor) ||
                e.PropertyName == nameof(CustomButton.DisabledTextColor) ||
                e.PropertyName == nameof(CustomButton.PressedTextColor))
            {
                SetControl();
            }
        }

        void SetControl()
        {
            var element = Element as CustomButton;

            // Android uses the first entry that matches, so pressed must come before enabled or a
            // press on an enabled button would never show. The minus sign means the enabled state
            // is false.
            var states = new[]{
                new[] { Android.Resource.Attribute.StatePressed },
                new[] { -Android.Resource.Attribute.StateEnabled },
                new[] { Android.Resource.Attribute.StateEnabled }
            };

            Color textPressedColor = element.PressedTextColor;
            if (element.IsDefaultColor)
            {
                // With IsDefaultColor set, the pressed colors ignore PressedTextColor and
                // PressedBackgroundColor and reuse the enabled color at 75 percent opacity. For
                // example, enabled white (1,1,1,1) becomes (1,1,1,0.75).
                textPressedColor = new Color(element.EnabledTextColor.R, element.EnabledTextColor.G, element.EnabledTextColor.B, 0.75);
            }
            Color textDisabledColor = element.DisabledTextColor;
            Color textEnabledColor = element.EnabledTextColor;
            Color backgroundPressedColor = element.PressedBackgroundColor;
            if (element.IsDefaultColor)
            {
                backgroundPressedColor = new Color(element.EnabledBackgroundColor.R, element.EnabledBackgroundColor.G, element.EnabledBackgroundColor.B, 0.75);
            }
            Color backgroundDisabledColor = element.DisabledBackgroundColor;
            Color backgroundEnabledColor = element.EnabledBackgroundColor;

            // These entries must stay in the same order as states, because each text color pairs
            // with the state at the same index.
            var textColors = new[]
            {
                textPressedColor.ToAndroid(),
                textDisabledColor.ToAndroid(),
                textEnabledColor.ToAndroid()
            };

            // At density 3, a BorderWidth of 1 gives 3 px and a CornerRadius of 5 gives 15 px. The
            // border width is truncated to an int.
            var borderWidth = (int)(Context.Resources.DisplayMetrics.Density * Element.BorderWidth);
            var cornerRadius = (Context.Resources.DisplayMetrics.Density * Element.CornerRadius);

            var pressedDrawable = new AGB.GradientDrawable();
            pressedDrawable.SetColor(backgroundPressedColor.ToAndroid());
            pressedDrawable.SetStroke(borderWidth, element.BorderColor.ToAndroid());
            pressedDrawable.SetCornerRadius(cornerRadius);

            var disabledDrawable = new AGB.GradientDrawable();
            disabledDrawable.SetColor(backgroundDisabledColor.ToAndroid());
            disabledDrawable.SetStroke(borderWidth, element.BorderColor.ToAndroid());
            disabledDrawable.SetCornerRadius(cornerRadius);

            var enabledDrawable = new AGB.GradientDrawable();
            enabledDrawable.SetColor(backgroundEnabledColor.ToAndroid());
            enabledDrawable.SetStroke(borderWidth, element.BorderColor.ToAndroid());
            enabledDrawable.SetCornerRadius(cornerRadius);

            var buttonDrawable = new AGB.StateListDrawable();
            // The states are added in the same order as the states array, for the same first-match
            // reason.
            buttonDrawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, pressedDrawable);
            buttonDrawable.AddState(new[] { -Android.Resource.Attribute.StateEnabled }, disabledDrawable);
            buttonDrawable.AddState(new[] { Android.Resource.Attribute.StateEnabled }, enabledDrawable);

            // One line with an end ellipsis keeps long labels from wrapping.
            Control.SetMaxLines(1);
            Control.Ellipsize = TextUtils.TruncateAt.End;
            Control.SetTextColor(new ColorStateList(states, textColors));
            Control.SetBackground(buttonDrawable);
        }

    }
}
