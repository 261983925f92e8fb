/*
 * Asks for Bluetooth LE permissions and returns the grant as a bool.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    using System.Threading.Tasks;

    public interface IPermissionsService
    {
        Task<bool> RequestBlePermissions();
    }
}
