// Stand-in for the dispatcher service on Android (DroidDispatcherService, which checks for the main Looper): the host's
// UI thread is HostMainThread.
using AndroidHost.Forms;
using ObvaVex.Mobile.Services;

namespace AndroidHost.Services
{
    /// <summary>
    /// Runs the UI code on the host's UI thread.
    /// </summary>
    public class HostDispatcherService : MobileDispatcherService
    {
        /// <summary>Whether the calling thread is the UI thread.</summary>
        public override bool CheckAccess()
        {
            return HostMainThread.IsCurrent;
        }
    }
}
