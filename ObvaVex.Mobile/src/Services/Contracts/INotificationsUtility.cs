namespace ObvaVex.Mobile.Services.Contracts
{
    /// <summary>
    /// Allows notify the user about something. Collections of Utilities to perform known actions.
    /// </summary>
    public interface INotificationsUtility
    {
        /// <summary>
        /// Performs a beep to sinalize positive things (such as the TAG is fine).
        /// </summary>
        void PerformPositiveBeep();

        /// <summary>
        /// Performs a beep to sinalize negative things (such as the is a problem).
        /// </summary>
        void PerformNegativeBeep();

        /// <summary>
        /// Vibrates the device during a time.
        /// </summary>
        /// <param name="milliseconds">The milliseconds.</param>
        void Vibrate(int milliseconds);
    }
}
