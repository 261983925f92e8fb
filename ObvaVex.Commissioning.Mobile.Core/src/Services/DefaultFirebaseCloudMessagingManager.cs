namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Device default FCM Manager
    /// </summary>
    public class DefaultFirebaseCloudMessagingManager
    {
        /// <summary>
        /// Registers the topics
        /// </summary>
        /// <param name="topics"></param>
        public virtual void RegisterTopics(params string[] topics)
        {
        }

        /// <summary>
        /// Unregisters the topics.
        /// </summary>
        /// <param name="topics"></param>
        public virtual void UnregisterTopics(params string[] topics)
        {
        }
    }
}
