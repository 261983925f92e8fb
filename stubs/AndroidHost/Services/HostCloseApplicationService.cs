// Stand-in for the close-application service on Android (DroidCloseApplicationService, which finishes the activity):
// the host stops the app (it sleeps) and marks itself closed.
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Closes the application.
    /// </summary>
    public class HostCloseApplicationService : ICloseApplication
    {
        public void CloseApplication()
        {
            HostLog.Write("close application");
            Host.Current?.Close();
        }
    }
}
