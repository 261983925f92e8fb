/*
 * Replaces the Android renderer of every Xamarin.Forms TimePicker with a read-only EditText that
 * opens a TimePickerDialog when it is tapped or gains focus. The chosen hour and minute are
 * written to the element's Time. The text shows that time in the short time pattern of the default
 * UI culture. currentDateTime holds the last time shown and seeds the dialog's starting hour and
 * minute.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Mobile.Droid.CustomRenderers;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(CustomTimePickerRenderer))]
namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class CustomTimePickerRenderer : ViewRenderer<Xamarin.Forms.TimePicker, EditText>, TimePickerDialog.IOnTimeSetListener
    {
        private TimePickerDialog dialog;
        private DateTime currentDateTime;

        public CustomTimePickerRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                // The EditText is created only once per renderer. With KeyListener set to null,
                // typing does nothing, so the dialog is the only way to change the value.
                SetNativeControl(new EditText(Xamarin.Essentials.Platform.CurrentActivity));
                Control.Click += Control_Click;
                Control.SetTextColor(Android.Graphics.Color.ParseColor("#3b4961"));
                Control.KeyListener = null;
                Control.FocusChange += Control_FocusChange;
            }
            SetCurrentDateAndTextValue(e.NewElement.Time);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (sender is Xamarin.Forms.TimePicker element && e.PropertyName == Xamarin.Forms.TimePicker.TimeProperty.PropertyName)
            {
                SetCurrentDateAndTextValue(element.Time);
            }
        }

        private void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                ShowTimePicker();
            }
        }

        private void Control_Click(object sender, EventArgs e)
        {
            ShowTimePicker();
        }

        private void ShowTimePicker()
        {
            // Disposes any earlier dialog so the renderer holds only one. This renderer is the
            // dialog's listener, so OnTimeSet receives the result.
            dialog?.Dispose();
            dialog = new TimePickerDialog(Xamarin.Essentials.Platform.CurrentActivity, this, currentDateTime.Hour, currentDateTime.Minute, System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.Is24Hrs());
            dialog.Show();
        }

        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            TimeSpan timeSpan = new TimeSpan(hourOfDay, minute, 0);
            // Seconds are always zero. If Time actually changes, OnElementPropertyChanged also
            // refreshes the text.
            Element.SetValue(Xamarin.Forms.TimePicker.TimeProperty, timeSpan);

            SetCurrentDateAndTextValue(timeSpan);
        }

        private void SetCurrentDateAndTextValue(TimeSpan timeSpan)
        {
            // Anchors the time on DateTime.MinValue to get hours and minutes for formatting; for
            // example, 14:30 gives Hour 14 and Minute 30 for the dialog and shows as 2:30 PM under
            // an h:mm tt pattern.
            currentDateTime = DateTime.MinValue + timeSpan;
            Control.Text = currentDateTime.ToString(System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortTimePattern);
        }
    }
}
