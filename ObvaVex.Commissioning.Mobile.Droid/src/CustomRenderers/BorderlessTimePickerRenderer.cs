/*
 * Shows a Forms TimePicker as an unstyled, non-editable EditText that opens an Android
 * TimePickerDialog when tapped or focused. The chosen time is written back to the element's Time
 * property. The text is refreshed from the element's time on attach, on TimeProperty changes and
 * after each dialog pick, and is always formatted with the short time pattern of the default UI
 * culture.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using ObvaVex.Commissioning.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Attr = Android.Resource.Attribute;
using TimePicker = Xamarin.Forms.TimePicker;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class BorderlessTimePickerRenderer : ViewRenderer<TimePicker, EditText>, TimePickerDialog.IOnTimeSetListener
    {
        TimePickerDialog dialog;
        /// <summary>
        /// Holds the picked time on DateTime.MinValue, so the dialog can read Hour and Minute from
        /// it and the text can be formatted as a time.
        /// </summary>
        DateTime currentDateTime;

        public BorderlessTimePickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            SetNativeControl(new EditText(Xamarin.Essentials.Platform.CurrentActivity));

            Control.Click += Control_Click;
            SetCurrentDateAndTextValue(e.NewElement.Time);

            // A transparent GradientDrawable replaces the default EditText background and its
            // underline.
            var _gradientBackground = new Android.Graphics.Drawables.GradientDrawable();
            _gradientBackground.SetColor(Android.Graphics.Color.Transparent.ToArgb());
            Control.Background = _gradientBackground;

            // Margins and padding on both the renderer and the control are set to zero, so the
            // text sits flush within the Forms layout.
            var layoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
            layoutParams.SetMargins(0, 0, 0, 0);
            LayoutParameters = layoutParams;
            Control.LayoutParameters = layoutParams;
            Control.SetPadding(0, 0, 0, 0);
            SetPadding(0, 0, 0, 0);

            // Fallback: `mCursorDrawableRes` might not work in some situations 
            // https://stackoverflow.com/a/26544231
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                Control.SetTextCursorDrawable(Resource.Drawable.ic_entry_cursor);
            }
            else
            {
                // Below API 29 there is no public setter, so the cursor resource id is written
                // through JNI into TextView's private int field mCursorDrawableRes.
                var fieldId = Android.Runtime.JNIEnv.GetFieldID(Android.Runtime.JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
                Android.Runtime.JNIEnv.SetField(Control.Handle, fieldId, Resource.Drawable.ic_entry_cursor);
            }

            Control.SetTextColor(e.NewElement.TextColor.ToAndroid());
            // With no key listener the keyboard cannot edit the text, so the dialog is the only
            // way to enter a time.
            Control.KeyListener = null;
            Control.FocusChange += Control_FocusChange;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var timePicker = sender as TimePicker;

            if (timePicker != null && e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                SetCurrentDateAndTextValue(timePicker.Time);
            }
        }

        void Control_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                ShowTimePicker();
            }
        }

        void Control_Click(object sender, EventArgs e)
        {
            ShowTimePicker();
        }

        void ShowTimePicker()
        {
            // The previous dialog is disposed before a new one is made, so only the latest dialog
            // is held.
            if (dialog != null)
            {
                dialog.Dispose();
            }

            dialog = new TimePickerDialog(Xamarin.Essentials.Platform.CurrentActivity, this, currentDateTime.Hour, currentDateTime.Minute, System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.Is24Hrs());
            dialog.Show();
        }

        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            var time = new TimeSpan(hourOfDay, minute, 0);
            Element.SetValue(TimePicker.TimeProperty, time);
            SetCurrentDateAndTextValue(time);
        }

        void SetCurrentDateAndTextValue(TimeSpan timeSpan)
        {
            // For example, a span of 14:30 becomes 14:30 on DateTime.MinValue's date and is shown
            // in the culture's short time format.
            currentDateTime = DateTime.MinValue + timeSpan;
            Control.Text = currentDateTime.ToString(System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortTimePattern);
        }
    }
}
