// Stand-in for the dispatcher service on Android (DroidDispatcherService, which checks for the main Looper): the host
// has one thread of its own, the calling thread, so every caller is on the UI thread and the code runs at once.
using ObvaVex.Mobile.Services;

namespace AndroidHost.Services
{
    /// <summary>
    /// Runs the UI code on the calling thread.
    /// </summary>
    public class HostDispatcherService : MobileDispatcherService
    {
        /// <summary>Always: the calling thread is the UI thread.</summary>
        public override bool CheckAccess()
        {
            return true;
        }
    }
}
