namespace ObvaVex.Commissioning.Services.Contracts
{
    /// <summary>
    /// Sends usage analytics: events, and values attached to the events that follow.
    /// </summary>
    public interface IFirebaseAnalyticsService
    {
        /// <summary>
        /// Logs an event, with the values put since the last event.
        /// </summary>
        /// <param name="name">The event name.</param>
        void LogEvent(string name);

        /// <summary>
        /// Sets the user id attached to the events that follow.
        /// </summary>
        void SetUserId(string userId);

        /// <summary>
        /// Puts a text value for the next event.
        /// </summary>
        /// <param name="key">The value's key.</param>
        /// <param name="value">The value.</param>
        void PutString(string key, string value);

        /// <summary>
        /// Puts a number for the next event.
        /// </summary>
        /// <param name="key">The value's key.</param>
        /// <param name="value">The value, or null when it is not known.</param>
        void PutLong(string key, long? value);

        /// <summary>
        /// Puts a decimal number for the next event.
        /// </summary>
        /// <param name="key">The value's key.</param>
        /// <param name="value">The value.</param>
        void PutDouble(string key, double value);
    }
}
