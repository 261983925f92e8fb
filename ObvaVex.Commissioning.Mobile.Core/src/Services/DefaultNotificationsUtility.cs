using ObvaVex.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Device beeping system
    /// </summary>
    public class DefaultNotificationsUtility : INotificationsUtility
    {
        /// <summary>
        /// Gets the tones the device supports.
        /// </summary>
        public string[] GetTones()
        {
            return null;
        }

        /// <summary>
        /// Performs a beep.
        /// </summary>
        /// <param name="tone"></param>
        public void PerformBeep(string tone)
        {
        }

        /// <summary>
        /// Performs the negative beep.
        /// </summary>
        public void PerformNegativeBeep()
        {
        }

        /// <summary>
        /// Performs the positive beep.
        /// </summary>
        public void PerformPositiveBeep()
        {
        }

        /// <summary>
        /// Stops the beep.
        /// </summary>
        public void StopBeep()
        {
        }

        /// <summary>
        /// Vibrates the device for specified milliseconds
        /// </summary>
        /// <param name="milliseconds">Milliseconds to vibrate.</param>
        public void Vibrate(int milliseconds)
        {
        }
    }
}
