/*
 * Declares one permission that asks at runtime for both Bluetooth scan and connect, so a single
 * request covers finding and connecting to devices.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    class BluetoothConnectPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
        {
            (Android.Manifest.Permission.BluetoothScan, true),
            (Android.Manifest.Permission.BluetoothConnect, true),
        }.ToArray();
    }
}
