namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    /// <summary>
    /// Represents the default <see cref="IWakeLockService"/> implementation.
    /// </summary>
    public class DefaultWakeLockService : IWakeLockService
    {
        /// <summary>
        /// Acquires the WakeLock.
        /// </summary>
        /// <param name="tag"></param>
        public void Acquire(string tag)
        {
        }

        /// <summary>
        /// Release the WakeLock.
        /// </summary>
        /// <param name="tag"></param>
        public void Release(string tag)
        {
        }
    }
}
