/*
 * Renderer for NoBorderEntry that, on first attach, strips the native EditText of its background,
 * margins and padding, sets the placeholder color and installs a custom cursor drawable, building
 * on CustomFontEntryRenderer.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ObvaVex.Commissioning.Mobile.Droid.CustomRenderers;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using System;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(NoBorderEntry), typeof(NoBorderEntryRenderer))]
namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class NoBorderEntryRenderer : CustomFontEntryRenderer
    {
        #region Constructor

        public NoBorderEntryRenderer(Context context) : base(context)
        {
        }

        #endregion

        #region Protected Methods

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                // Removing the background also removes the underline that EditText draws by
                // default.
                Control.Background = null;
                Android.Views.ViewGroup.MarginLayoutParams margins = new Android.Views.ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                margins.SetMargins(0, 0, 0, 0);
                // The same zero margins go to both the renderer and the native control, so neither
                // adds spacing.
                LayoutParameters = margins;
                Control.LayoutParameters = margins;
                Control.SetPadding(0, 0, 0, 0);
                // Falls back to Colors.BaseDescriptionColor when the element is not a
                // NoBorderEntry.
                Control.SetHintTextColor((Element as NoBorderEntry)?.PlaceholderTextColor.ToAndroid() ?? Colors.BaseDescriptionColor.ToAndroid());

                //Workaround: https://bugzilla.xamarin.com/show_bug.cgi?id=10649#c5
                if ((int)Build.VERSION.SdkInt >= 29)
                {
                    // API 29 and later have a public setter. Older versions get the resource
                    // written straight into TextView's private mCursorDrawableRes int field
                    // through JNI.
                    Control.SetTextCursorDrawable(Resource.Drawable.ic_entry_cursor);
                }
                else
                {
                    IntPtr field = JNIEnv.GetFieldID(JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
                    JNIEnv.SetField(Control.Handle, field, Resource.Drawable.ic_entry_cursor);
                }

                SetPadding(0, 0, 0, 0);
            }
        }

        #endregion
    }
}
