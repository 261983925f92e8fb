using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using ObvaVex.Utils;
using Plugin.BluetoothLE;

namespace ObvaVex.Communication
{
    public partial class CommChannelBluetoothLE
    {
        private const int CONNECT_TIMEOUT = 10000;

        private static readonly TimeSpan RSSI_PERIOD = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Connects to <see cref="BleDevice"/>, else to <see cref="BLEConfiguration.Device"/>, else to the known device with
        /// <see cref="BLEConfiguration.DeviceGuid"/>: opens the link, finds the UART service and its characteristics, gives the
        /// password through <see cref="AuthFunc"/> when the device asks for one, subscribes to the incoming data and to the RSSI,
        /// and reads the device information.
        /// </summary>
        public Err Connect()
        {
            var device = BleDevice ?? BLEConfig.Device ?? GetKnownDevice(BLEConfig.DeviceGuid, DEFAULT_TIMEOUT);
            if (device == null)
                return Err.Bluetooth_DeviceNotFound;

            notificationHandler?.Dispose();
            notificationHandler = null;

            BleDevice = device;
            BLEConfig.Device = device;
            BLEConfig.DeviceGuid = device.Uuid;
            BLEConfig.DeviceName = device.Name;
            receiveQueue.Reset();

            Err err = OpenLink(device);
            if (err != Err.Ok)
            {
                // keep BLEConfig.Device, so that a retry finds the device again
                notificationHandler?.Dispose();
                notificationHandler = null;
                bleCharRead = null;
                bleCharWrite = null;
                bleService = null;
                device.CancelConnection();
                BleDevice = null;
                return err;
            }

            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Connected);
            return Err.Ok;
        }

        /// <summary>
        /// Opens the link and sets up the UART characteristics, the notifications, the RSSI polling and the watch on the link.
        /// </summary>
        private Err OpenLink(IDevice device)
        {
            if (!ConnectDevice(device, CONNECT_TIMEOUT))
                return Err.Bluetooth_Connect;

            bleService = GetKnownService(device, BLEConfiguration.BLUETOOTH_SERVICE_ID, BLEConfig.FirstDiscoverServicesTimeout);
            if (bleService == null)
                return Err.Bluetooth_ServiceNotFound;

            bleCharWrite = GetKnownCharacteristic(bleService, BLEConfiguration.BLUETOOTH_CHARACTERISTIC_WRITE, DEFAULT_TIMEOUT);
            bleCharRead = GetKnownCharacteristic(bleService, BLEConfiguration.BLUETOOTH_CHARACTERISTIC_READ, DEFAULT_TIMEOUT);
            if (bleCharWrite == null || bleCharRead == null)
                return Err.Bluetooth_CharacteristicsNotFound;

            if (!Authenticate(device))
                return Err.Bluetooth_Auth;

            notificationHandler = new CompositeDisposable(
                bleCharRead.RegisterAndNotify().Subscribe(OnNotify, ex => { }),
                device.WhenDisconnected().Take(1).Subscribe(OnLinkLost),
                Observable.Timer(TimeSpan.Zero, RSSI_PERIOD)
                    .SelectMany(_ => device.ReadRssi())
                    .Subscribe(OnRssiChanged, ex => { }));

            UpdateDeviceInformation();

            return Err.Ok;
        }

        /// <summary>
        /// Gives the device its password when it asks for one.
        /// </summary>
        /// <returns>true if the device asks for none, or took the one that <see cref="AuthFunc"/> gave.</returns>
        private bool Authenticate(IDevice device)
        {
            var pwdService = GetKnownService(device, BLEConfiguration.BLUETOOTH_SERVICE_SETDEVICEINFORMATION, DEFAULT_TIMEOUT);
            if (pwdService == null)
                return true;

            var writePasswordChar = GetKnownCharacteristic(pwdService, BLEConfiguration.BLUETOOTH_CHARACTERISTIC_WRITE_PASSWORD, DEFAULT_TIMEOUT);
            var readPasswordOkChar = GetKnownCharacteristic(pwdService, BLEConfiguration.BLUETOOTH_CHARACTERISTIC_READ_OK_PASSWORD, DEFAULT_TIMEOUT);
            if (writePasswordChar == null || readPasswordOkChar == null)
                return true;

            if (IsFlagSet(readPasswordOkChar))
                return true;

            Func<string, bool> checkPwd = (password) =>
            {
                var pwdData = Encoding.UTF8.GetBytes(password ?? string.Empty);
                if (pwdData.Length != 8)
                    return false;
                if (!WriteCharacteristic(writePasswordChar, pwdData, DEFAULT_TIMEOUT))
                    return false;

                for (int i = 0; i < 3; i++)
                {
                    TaskUtils.Delay(500);
                    if (IsFlagSet(readPasswordOkChar))
                        return true;
                }

                return false;
            };

            return AuthFunc?.Invoke(device.Uuid, checkPwd) ?? false;
        }

        /// <summary>
        /// Reads a one-byte indicator characteristic: true if it reads 1.
        /// </summary>
        private bool IsFlagSet(IGattCharacteristic characteristic)
        {
            var data = ReadCharacteristic(characteristic, DEFAULT_TIMEOUT);
            return data != null && data.Length > 0 && data[0] == 1;
        }

        private bool ConnectDevice(IDevice device, int timeout = CONNECT_TIMEOUT)
        {
            bool result = false;

            var cancellationTokenSearch = timeout < 0 ?
                new CancellationTokenSource() :
                new CancellationTokenSource(timeout);

            device.ConnectWait()
                .Subscribe(connectedDevice =>
                {
                    result = true;
                    cancellationTokenSearch.Cancel();
                }, ex =>
                {
                    //exception
                    cancellationTokenSearch.Cancel();
                }, () =>
                {
                    cancellationTokenSearch.Cancel();
                }, cancellationTokenSearch.Token);

            cancellationTokenSearch.Token.WaitHandle.WaitOne();
            cancellationTokenSearch.Dispose();

            return result;
        }

        private IDevice GetKnownDevice(Guid deviceGuid, int timeout = DEFAULT_TIMEOUT)
        {
            if (deviceGuid == Guid.Empty)
                return null;

            IDevice result = null;

            var cancellationTokenSearch = timeout < 0 ?
                new CancellationTokenSource() :
                new CancellationTokenSource(timeout);

            CrossBleAdapter.Current.GetKnownDevice(deviceGuid)
                .Subscribe(knownDevice =>
                {
                    result = knownDevice;
                    cancellationTokenSearch.Cancel();
                }, ex =>
                {
                    //exception
                    cancellationTokenSearch.Cancel();
                }, () =>
                {
                    cancellationTokenSearch.Cancel();
                }, cancellationTokenSearch.Token);

            cancellationTokenSearch.Token.WaitHandle.WaitOne();
            cancellationTokenSearch.Dispose();

            return result;
        }

        /// <summary>
        /// The link went down without a <see cref="Disconnect"/>: disconnects the channel and wakes a pending receive.
        /// </summary>
        private void OnLinkLost(IDevice device)
        {
            if (BleDevice == device)
                Disconnect();
            waitEvent.Set();
        }
    }
}
