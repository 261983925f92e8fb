namespace ObvaVex.Targeting.Messages
{
    /// <summary>
    /// The message sent (through the Messenger) to show the status of the active target, e.g. in a status bar.
    /// </summary>
    public class StatusMessage
    {
        /// <summary>
        /// The text to show (the target name; empty when there is no target).
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// The target status.
        /// </summary>
        public TargetStatus Status { get; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="text">The text to show.</param>
        /// <param name="status">The target status.</param>
        public StatusMessage(string text, TargetStatus status)
        {
            Text = text;
            Status = status;
        }
    }
}
