// Stand-in for the notifications utility on Android (NotificationsUtility: tones and vibration): each beep and
// vibration is written to the log.
using ObvaVex.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Beeps and vibrates.
    /// </summary>
    public class HostNotificationsUtility : INotificationsUtility
    {
        public void PerformPositiveBeep()
        {
            HostLog.Write("beep positive");
        }

        public void PerformNegativeBeep()
        {
            HostLog.Write("beep negative");
        }

        public void Vibrate(int milliseconds)
        {
            HostLog.Write($"vibrate {milliseconds} ms");
        }
    }
}
