using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Animations of views.
    /// </summary>
    public static class ViewAnimationExtensions
    {
        /// <summary>
        /// Fades the background colour of <paramref name="view"/> to <paramref name="color"/> in <paramref name="length"/> milliseconds.
        /// </summary>
        /// <returns>Whether the animation ran to its end (false when it was cancelled).</returns>
        public static Task<bool> ChangeBackgroundColorTo(this View view, Color color, uint length = 250, Easing easing = null)
        {
            TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
            if (view == null)
            {
                completion.SetResult(false);
                return completion.Task;
            }

            Color from = view.BackgroundColor == Color.Default ? Color.Transparent : view.BackgroundColor;
            Color to = color == Color.Default ? Color.Transparent : color;
            new Animation(t => view.BackgroundColor = Color.FromRgba(
                    from.R + (to.R - from.R) * t,
                    from.G + (to.G - from.G) * t,
                    from.B + (to.B - from.B) * t,
                    from.A + (to.A - from.A) * t))
                .Commit(view, nameof(ChangeBackgroundColorTo), 16, length, easing ?? Easing.Linear,
                    (value, cancelled) => completion.TrySetResult(!cancelled));
            return completion.Task;
        }
    }
}
