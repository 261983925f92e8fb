/*
 * Holds and releases a wake lock keyed by a string tag.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IWakeLockService
    {
        void Acquire(string tag);

        void Release(string tag);
    }
}
