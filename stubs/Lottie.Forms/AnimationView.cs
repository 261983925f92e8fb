// Stand-in for the outside library Lottie for Xamarin.Forms (not served by NuGet here), written from its callers.
// The stand-in has no renderer that draws the frames: a play ends as soon as it starts.
using System;
using Xamarin.Forms;

namespace Lottie.Forms
{
    /// <summary>
    /// Shows a vector animation read from a JSON file.
    /// </summary>
    public class AnimationView : View
    {
        /// <summary>Backs <see cref="Animation"/>.</summary>
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null,
                propertyChanged: (b, o, n) => ((AnimationView)b).OnAnimationChanged());

        /// <summary>Backs <see cref="AutoPlay"/>.</summary>
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false);

        private bool shown;

        /// <summary>Raised when a play has reached its end.</summary>
        public event EventHandler OnFinishedAnimation;

        /// <summary>Gets or sets the file name of the animation (a JSON asset, e.g. from a theme key).</summary>
        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>Gets or sets whether the animation plays on its own once the view is on screen.</summary>
        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        /// <summary>Plays the animation from its start.</summary>
        public void PlayAnimation()
        {
            OnFinishedAnimation?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The first size means the view is laid out on screen: an auto-play animation starts now.
            if (!shown && width > 0 && height > 0)
            {
                shown = true;
                if (AutoPlay && Animation != null)
                    PlayAnimation();
            }
        }

        private void OnAnimationChanged()
        {
            if (shown && AutoPlay && Animation != null)
                PlayAnimation();
        }
    }
}
