// Stand-in for the permissions service on Android (DroidPermissionsService, which asks for the Bluetooth or location
// permission): the host has no permissions to ask for; like the Android service it answers true.
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Asks for the permissions Bluetooth LE needs.
    /// </summary>
    public class HostPermissionsService : IPermissionsService
    {
        public Task<bool> RequestBlePermissions()
        {
            return Task.FromResult(true);
        }
    }
}
