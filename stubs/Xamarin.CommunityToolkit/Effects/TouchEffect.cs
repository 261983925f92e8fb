// Stand-in for the outside library Xamarin.CommunityToolkit (not served by NuGet here), written from its callers.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Touch feedback for any view, set as attached properties.
    /// </summary>
    public static class TouchEffect
    {
        /// <summary>Backs the attached NativeAnimation property.</summary>
        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false,
                propertyChanged: OnNativeAnimationChanged);

        /// <summary>Backs the tap recognizer that plays the feedback.</summary>
        private static readonly BindableProperty FeedbackTapProperty =
            BindableProperty.CreateAttached("FeedbackTap", typeof(TapGestureRecognizer), typeof(TouchEffect), null);

        /// <summary>Gets whether a tap on the view shows the touch feedback.</summary>
        public static bool GetNativeAnimation(BindableObject view) => (bool)view.GetValue(NativeAnimationProperty);

        /// <summary>Sets whether a tap on the view shows the touch feedback.</summary>
        public static void SetNativeAnimation(BindableObject view, bool value) => view.SetValue(NativeAnimationProperty, value);

        /// <summary>
        /// Adds or removes the feedback. Without the platform's ripple, the stand-in dims the view
        /// for a moment on each tap; the view's own gesture recognizers still run.
        /// </summary>
        private static void OnNativeAnimationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
                return;

            if (view.GetValue(FeedbackTapProperty) is TapGestureRecognizer old)
            {
                view.GestureRecognizers.Remove(old);
                view.ClearValue(FeedbackTapProperty);
            }

            if ((bool)newValue)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (sender, e) =>
                {
                    double opacity = view.Opacity;
                    await view.FadeTo(opacity * 0.6, 80);
                    await view.FadeTo(opacity, 120);
                };
                view.GestureRecognizers.Add(tap);
                view.SetValue(FeedbackTapProperty, tap);
            }
        }
    }
}
