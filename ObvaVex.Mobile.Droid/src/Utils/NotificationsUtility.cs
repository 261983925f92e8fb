/*
 * Plays short feedback tones on the notification stream at volume 100 and vibrates the device.
 * Each beep stops any tone still sounding before starting its own: 125 ms for positive, 330 ms for
 * negative. From API 26 vibration uses a one-shot effect at default amplitude (-1); older versions
 * use the plain duration call.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using ObvaVex.Mobile.Services.Contracts;

namespace ObvaVex.Mobile.Utils {
    public class NotificationsUtility : INotificationsUtility {
        #region Vars
        protected ToneGenerator toneG;
        protected Vibrator vibrator;
        #endregion

        public NotificationsUtility() {
            toneG = new ToneGenerator(Stream.Notification, 100);
            vibrator = (Vibrator)Application.Context.GetSystemService(Context.VibratorService);
        }

        public void PerformPositiveBeep() {
            StopBeep();
            toneG.StartTone(Tone.CdmaAlertCallGuard, 125);
        }

        public void PerformNegativeBeep() {
            StopBeep();
            toneG.StartTone(Tone.SupError, 330);
        }

        public void StopBeep() {
            toneG.StopTone();
        }

        public void Vibrate(int milliseconds) {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                vibrator.Vibrate(VibrationEffect.CreateOneShot(milliseconds, -1));
            } else {
                vibrator.Vibrate(milliseconds);
            }
        }
    }
}
