/*
 * Asks the user for the permissions Bluetooth LE needs and returns true only when the final status
 * is Granted.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidPermissionsService : Mobile.Services.Contracts.IPermissionsService
    {
        public async Task<bool> RequestBlePermissions()
        {
            PermissionStatus status;

            // API 31 and later request Bluetooth scan and connect; older releases request location
            // while in use instead, which BLE scanning needs there.
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                status = await Permissions.CheckStatusAsync<BluetoothConnectPermission>();

                if (Permissions.ShouldShowRationale<BluetoothConnectPermission>()) { }
                else if (status != PermissionStatus.Unknown) { }

                try
                {
                    // If the request throws, the status from the earlier check stays and decides
                    // the result.
                    status = await Permissions.RequestAsync<BluetoothConnectPermission>();
                }
                catch (Exception) { }
            }
            else
            {
                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (Permissions.ShouldShowRationale<BluetoothConnectPermission>()) { }
                else if (status != PermissionStatus.Unknown) { }

                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            return status == PermissionStatus.Granted;
        }
    }
}
