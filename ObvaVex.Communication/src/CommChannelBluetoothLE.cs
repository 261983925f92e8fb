/*
 * Implements a communication channel over Bluetooth Low Energy by turning the asynchronous GATT
 * observables of Plugin.BluetoothLE into blocking calls. Each helper subscribes, then waits on a
 * CancellationTokenSource that is cancelled by the first useful value, an error, completion or the
 * timeout. Lookups built on these helpers serve the device-information read, the password change
 * and the device-name write. Outgoing frames go out as one write to bleCharWrite, while OnNotify
 * fills receiveQueue and signals waitEvent, and Receive drains that queue. Send clears the queue
 * first, so a reply must be read after the request that caused it.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using ObvaVex.Components.Entities;
using ObvaVex.Utils;
using Plugin.BluetoothLE;

namespace ObvaVex.Communication
{
    public partial class CommChannelBluetoothLE : DisposableEntity, ICommChannel
    {
        public static readonly byte[] DEFAULT_KEY = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static readonly byte[] GTW_BT_KEY = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        
        public Func<Guid, Func<string, bool>, bool> AuthFunc { get; set; }
        
        /// <summary>
        /// Set channel password.
        /// </summary>
        /// <param name="ChangePasswordFunc"></param>
        /// <returns>true if success, false if error occurred; null, if function not called.</returns>
        public bool? SetChannelPassword(Func<Func<string, bool>, bool?> ChangePasswordFunc)
        { 
            // The caller receives setNewPwd and decides which password to try, and its answer is
            // passed back unchanged. Null therefore comes only from a null ChangePasswordFunc,
            // while a missing service or characteristic returns false before the callback is
            // reached.
            bool? result = false;

            //retrieve Password Services and IO characteristics
            var pwdService = GetKnownService(BleDevice, "{EFAD0001-1BDF-4559-872E-B7947C44EBD8}", DEFAULT_TIMEOUT);
            if (pwdService != null)
            {
                var writePasswordChar = GetKnownCharacteristic(pwdService, "{EFAD0008-1BDF-4559-872E-B7947C44EBD8}", DEFAULT_TIMEOUT);
                var readPasswordOkChar = GetKnownCharacteristic(pwdService, "{EFAD000A-1BDF-4559-872E-B7947C44EBD8}", DEFAULT_TIMEOUT);

                if (writePasswordChar != null && readPasswordOkChar != null)
                {
                    // Accepts only a password whose UTF-8 form is exactly 8 bytes. "abcd1234"
                    // passes, but "abc" fails, and so does an 8-character string with an accented
                    // letter, since that letter takes two bytes.
                    Func<string, bool> setNewPwd = (password) =>
                    {
                        var newPwdData = Encoding.UTF8.GetBytes(password);
                        if (newPwdData.Length != 8)
                            return false;
                        bool res = false;
                        if (WriteCharacteristic(writePasswordChar, newPwdData, DEFAULT_TIMEOUT))
                        {
                            // Up to three polls, 500 ms apart. A first byte of 1 counts as
                            // accepted, while any other value or a failed read lets the next poll
                            // run.
                            for (int i = 0; i < 3; i++)
                            {
                                TaskUtils.Delay(500);
                                var chkData = ReadCharacteristic(readPasswordOkChar, DEFAULT_TIMEOUT);
                                if (chkData != null && chkData[0] == 1)
                                {
                                    res = true;
                                    break;
                                }
                            }
                        }

                        return res;
                        
                    };
                    result = ChangePasswordFunc?.Invoke(setNewPwd);
                    
                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// Set bluetooth device name
        /// </summary>
        /// <param name="value">text value</param>
        /// <returns></returns>
        public bool SetDeviceName(string value)
        {
            // A blank or null name becomes 16 zero bytes. Otherwise the UTF-8 bytes must fit in
            // 16: longer names are refused and shorter ones are padded with spaces (0x20) to
            // exactly 16.
            byte[] data = string.IsNullOrWhiteSpace(value) ? new byte[16] : Encoding.UTF8.GetBytes(value ?? string.Empty);
            if (data.Length > 16)
                return false;
            else if (data.Length < 16)
            {
                byte[] filler = new byte[16 - data.Length];
                filler.Fill<byte>(0x20);
                data = data.Concat(filler).ToArray();
            }
            // The checksum is the negated byte sum truncated to one byte, so all 17 bytes sum to
            // zero modulo 256. For "AB" the sum is 0x41+0x42+14×0x20 = 0x243, giving 0xBD, and
            // 0x243+0xBD = 0x300.
            byte checksum = (byte)(-(data.Sum(b => b)));
            data = data.Concat(new byte[] { checksum }).ToArray();

            // If the configuration service or the name characteristic is not found, false is
            // returned and nothing is written.
            var Gtw_CFG_Service = GetKnownService(BleDevice, "{EFAD0001-1BDF-4559-872E-B7947C44EBD8}", DEFAULT_TIMEOUT);
            if (Gtw_CFG_Service == null)
                return false;
            
            var Name_Write_Char = GetKnownCharacteristic(Gtw_CFG_Service, "{EFAD0004-1BDF-4559-872E-B7947C44EBD8}", DEFAULT_TIMEOUT);
            if (Name_Write_Char == null)
                return false;

            return WriteCharacteristic(Name_Write_Char, data, DEFAULT_TIMEOUT);
        }

        /// <summary>
        /// Runs the same lookups as SetDeviceName without writing. Each lookup may try three times
        /// for up to 3000 ms each, so the answer can take a while.
        /// </summary>
        public bool CanSetDeviceName()
        { 
            var Gtw_CFG_Service = GetKnownService(BleDevice, "{EFAD0001-1BDF-4559-872E-B7947C44EBD8}", DEFAULT_TIMEOUT);
            if (Gtw_CFG_Service == null)
                return false;

            var Name_Write_Char = GetKnownCharacteristic(Gtw_CFG_Service, "{EFAD0004-1BDF-4559-872E-B7947C44EBD8}", DEFAULT_TIMEOUT);
            if (Name_Write_Char == null)
                return false;
            return true;
        }

        /// <summary>
        /// Milliseconds each GATT wait may last before a helper gives up.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 3000;

        private IGattService bleService;
        private IGattCharacteristic bleCharRead;
        /// <summary>
        /// Target of every Send. Disconnect clears it.
        /// </summary>
        private IGattCharacteristic bleCharWrite;
        /// <summary>
        /// Disconnect disposes this and clears the reference.
        /// </summary>
        private IDisposable notificationHandler;

        public IDevice BleDevice { get; private set; }
        public CommConfiguration Config { get; set; }
        public BLEConfiguration BLEConfig { get; } = new BLEConfiguration();
        public BLEDeviceInformation DeviceInformation { get; private set; }

        /// <summary>
        /// Bluetooth transmission speed.
        /// </summary>
        public int TransmissionSpeed
        {
            get
            {
                return BLEConfig.Speed;
            }
        }

        public int SendTimeout
        {
            get
            {
                return BLEConfig.SendTimeout;
            }
        }

        public int ReceiveTimeout
        {
            get
            {
                return BLEConfig.ReceiveTimeout;
            }
        }

        public int SendBufferSize { get; set; }

        public int ReceiveBufferSize { get; set; }

        public bool Connected
        {
            get
            {
                // Tests only whether a device object is held, not whether the link is still up.
                // Disconnect is what clears it.
                return BleDevice != null;
            }
        }

        public int Available
        {
            get
            {
                return receiveQueue.Available;
            }
        }

        public int SendRetries
        {
            get
            {
                return BLEConfig.Retries;
            }
        }

        public int MinReceiveTimeout
        {
            get
            {
                return BLEConfiguration.MIN_TIMEOUT;
            }
        }

        public int ConnectionRetryCount { get; } = 2;

        public int DevMaxFrameBufferSize
        {
            get
            {
                // The cap is the MTU minus the reserved bytes, and an explicit value can only
                // lower it. With an MTU of 23 the result is 20 when unset, 20 when set to 100 and
                // 10 when set to 10.
                return Math.Min(devMaxFrameBufferSize ?? (BLEConfig.Mtu - channelReservedBytes), BLEConfig.Mtu - channelReservedBytes);
            }
            set
            {
                devMaxFrameBufferSize = value;
            }
        }
        public byte[] Key { get; set; } = DEFAULT_KEY;

        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

        public event EventHandler<int?> RssiChanged;

        /// <summary>
        /// Makes up to three attempts (retryCount 2, then 1, then 0 ends the loop) and returns the
        /// first service delivered, or null. A negative timeout lets each attempt wait without
        /// limit for the observable to emit, fail or complete.
        /// </summary>
        private IGattService GetKnownService(IDevice device, string guid, int timeout = DEFAULT_TIMEOUT)
        {
            IGattService result = null;

            int retryCount = 2;

            do
            {
                var cancellationTokenSearch = timeout < 0 ?
                new CancellationTokenSource() :
                new CancellationTokenSource(timeout);

                device.GetKnownService(Guid.Parse(guid))
                    .Subscribe(resultGattService =>
                    {
                        result = resultGattService;
                        // Cancelling wakes the WaitOne below and, through the token given to
                        // Subscribe, also ends the subscription.
                        cancellationTokenSearch.Cancel();
                    }, ex =>
                    {
                        //exception
                        cancellationTokenSearch.Cancel();
                    }, () =>
                    {
                        cancellationTokenSearch.Cancel();
                    }, cancellationTokenSearch.Token);

                // Blocks the calling thread. An error or an empty completion also cancels, so such
                // an attempt ends early with result still null and the loop retries.
                cancellationTokenSearch.Token.WaitHandle.WaitOne();
                cancellationTokenSearch.Dispose();

                if (result != null) break;

            } while (retryCount-- > 0);


            return result;
        }

        /// <summary>
        /// Keeps the first service whose lowercased Description contains name. Name itself is not
        /// lowercased, so callers pass it in lower case. Completion without a match ends the
        /// attempt, and the retries match GetKnownService.
        /// </summary>
        private IGattService GetServiceByName(IDevice device, string name, int timeout = DEFAULT_TIMEOUT)
        {
            IGattService result = null;

            int retryCount = 2;

            do
            {
                var cancellationTokenSearch = timeout < 0 ?
                new CancellationTokenSource() :
                new CancellationTokenSource(timeout);

                device.DiscoverServices()
                    .Subscribe(resultGattService =>
                    {
                        if (resultGattService.Description.ToLower().Contains(name))
                        {
                            result = resultGattService;
                            cancellationTokenSearch.Cancel();
                        }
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

                if (result != null) break;

            } while (retryCount-- > 0);


            return result;
        }

        /// <summary>
        /// Stores the device first, since every lookup here reads BleDevice.
        /// </summary>
        public Err Connect(IDevice device)
        {
            BleDevice = device;
            return Connect();
        }

        /// <summary>
        /// Uses the same three-attempt wait as GetKnownService, but over one service's
        /// characteristics. The first match wins.
        /// </summary>
        private IGattCharacteristic GetKnownCharacteristic(IGattService bleDeviceInformationService, string guid, int timeout = DEFAULT_TIMEOUT)
        {
            IGattCharacteristic result = null;
            int retryCount = 2;
            do
            {
                var cancellationTokenSearch = timeout < 0 ?
                    new CancellationTokenSource() :
                    new CancellationTokenSource(timeout);

                bleDeviceInformationService.GetKnownCharacteristics(Guid.Parse(guid))
                    .Subscribe(resultGattCharacteristic =>
                    {
                        result = resultGattCharacteristic;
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

                if (result != null) break;

            } while (retryCount-- > 0);

            return result;
        }

        /// <summary>
        /// A single attempt with no retry. It returns the data of the first read result, or null on
        /// error, timeout or completion without a value.
        /// </summary>
        private byte[] ReadCharacteristic(IGattCharacteristic characteristic, int timeout = DEFAULT_TIMEOUT)
        {
            byte[] result = null;

            var cancellationTokenSearch = timeout < 0 ?
                new CancellationTokenSource() :
                new CancellationTokenSource(timeout);

            characteristic.Read()
                .Subscribe(c =>
                {
                    result = c.Data;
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
        /// Issues a write without response. The result is true when the observable emits or
        /// completes and false on error or timeout. A null characteristic subscribes to nothing, so
        /// the full timeout passes and false is returned.
        /// </summary>
        private bool WriteCharacteristic(IGattCharacteristic characteristic, byte[] data, int timeout = DEFAULT_TIMEOUT)
        {
            bool result = false;

            var cancellationTokenSearch = timeout < 0 ?
                new CancellationTokenSource() :
                new CancellationTokenSource(timeout);

            
            if (characteristic != null)
            {
                characteristic.WriteWithoutResponse(data)
                .Subscribe(c =>
                {
                    result = true;
                    cancellationTokenSearch.Cancel();
                }, ex =>
                {
                    //exception
                    result = false;
                    cancellationTokenSearch.Cancel();
                }, () =>
                {
                    result = true;
                    cancellationTokenSearch.Cancel();
                }, cancellationTokenSearch.Token);
            }

            cancellationTokenSearch.Token.WaitHandle.WaitOne();
            cancellationTokenSearch.Dispose();


            return result;
        }


        /// <summary>
        /// Combines lookup and read, and returns the value decoded as UTF-8. It returns null when
        /// the characteristic is missing or the read fails.
        /// </summary>
        private string GetKnownCharacteristicData(IGattService bleDeviceInformationService, string guid)
        {
            var char1 = GetKnownCharacteristic(bleDeviceInformationService, guid, DEFAULT_TIMEOUT);
            if (char1 == null)
                return null;

            var data = ReadCharacteristic(char1, DEFAULT_TIMEOUT);
            if (data == null)
                return null;

            try
            {
                return Encoding.UTF8.GetString(data);
            }
            catch
            {
                return null;
            }
        }

        private void UpdateDeviceInformation()
        {
            // Cleared first, so a failed refresh leaves no values from an earlier device.
            DeviceInformation = null;
            // Device Info Service
            // ref: https://www.bluetooth.com/specifications/assigned-numbers/16-bit-uuids-for-members/
            var bleDeviceInformationService = GetKnownService(BleDevice, "{0000180a-0000-1000-8000-00805f9b34fb}", DEFAULT_TIMEOUT);
            if (bleDeviceInformationService == null)
            {
                //android supports only uuid 16
                var bleDeviceInformationServiceByName = GetServiceByName(BleDevice, "device information", DEFAULT_TIMEOUT);
                if (bleDeviceInformationServiceByName == null)
                    return;
                else
                    bleDeviceInformationService = bleDeviceInformationServiceByName;
            }

            //ref: https://www.bluetooth.com/specifications/gatt/characteristics
            var manufacturer = GetKnownCharacteristicData(bleDeviceInformationService, "{00002a29-0000-1000-8000-00805f9b34fb}");
            var modelNumber = GetKnownCharacteristicData(bleDeviceInformationService, "{00002a24-0000-1000-8000-00805f9b34fb}");
            var serialNumber = GetKnownCharacteristicData(bleDeviceInformationService, "{00002a25-0000-1000-8000-00805f9b34fb}");
            var hardwareRevision = GetKnownCharacteristicData(bleDeviceInformationService, "{00002a27-0000-1000-8000-00805f9b34fb}");
            var firmwareRevision = GetKnownCharacteristicData(bleDeviceInformationService, "{00002a26-0000-1000-8000-00805f9b34fb}");

            // An object is built only when at least one of the five strings was read. Values that
            // could not be read stay null inside it.
            if (manufacturer == null && modelNumber == null && serialNumber == null && hardwareRevision == null && firmwareRevision == null)
                return;

            DeviceInformation = new BLEDeviceInformation(manufacturer, modelNumber, serialNumber, hardwareRevision, firmwareRevision);
        }

        /// <summary>
        /// Appends the notified data to receiveQueue and signals waitEvent, so a Receive blocked in
        /// WaitOne wakes and reads it.
        /// </summary>
        private void OnNotify(CharacteristicGattResult result)
        {
            receiveQueue.Write(result.Data, 0, result.Data.Length);
            waitEvent.Set();
        }

        /// <summary>
        /// Tears down the subscription, the characteristic and service references, the device
        /// connection and the config's device, then tells listeners Disconnected and a null RSSI.
        /// Repeated calls still raise both events and return Ok.
        /// </summary>
        public Err Disconnect()
        {
            notificationHandler?.Dispose();
            notificationHandler = null;

            bleCharWrite = null;
            bleService = null;
            BleDevice?.CancelConnection();
            BleDevice = null;
            
            BLEConfig.Device = null;

            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Disconnected);
            RssiChanged?.Invoke(this, null);

            return Err.Ok;
        }

        public void Reset()
        {
            //~ discard receive buffer
            receiveQueue.Reset();
        }
        
        public Err Send(byte[] buffer, Func<int, int, Err> onProgress)
        {
            return Send(buffer, 0, buffer.Length, onProgress);
        }

        public Err Send(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            if (!Connected)
                return Err.Bluetooth_NotConnected;

            bool ok;
            try
            {
                // writes a full frame
                if (buffer.Length != count)
                    buffer = buffer.Slice(offset, count);

                // Both are cleared before the write, so only bytes notified after this request
                // count as its reply. Anything left unread from an earlier exchange is discarded.
                receiveQueue.Reset();
                waitEvent.Reset();

                ok = WriteCharacteristic(bleCharWrite, buffer, DEFAULT_TIMEOUT);
            }
            catch
            {
                // An exception during slicing or writing is reported as Bluetooth_Send instead of
                // propagating.
                ok = false;
            }
            // ~ send done
            if (!ok)
                return Err.Bluetooth_Send;
            else return onProgress?.Invoke(count, count) ?? Err.Ok;
        }
        
        public Err Receive(byte[] buffer, int count, Func<int, int, Err> onProgress)
        {
            return Receive(buffer, 0, count, onProgress);
        }

        /// <summary>
        /// Takes what is already queued, then loops: each pass waits up to ReceiveTimeout for a
        /// notification, copies what arrived and reports progress. The loop stops once length bytes
        /// are in or ReceiveTimeout has passed since the start. A non-zero progress result aborts
        /// with that error. For length 20, notifications of 12 and 8 bytes finish in two passes,
        /// while 12 bytes alone end in Bluetooth_Receive.
        /// </summary>
        public Err Receive(byte[] buffer, int offset, int length, Func<int, int, Err> onProgress)
        {
            if (!Connected)
                return Err.Bluetooth_NotConnected;

            int bytes = 0;

            microtimer.Reset();
            microtimer.Start();

            if (receiveQueue.Available > 0)
                bytes += receiveQueue.Read(buffer, offset + bytes, length - bytes);

            while (bytes < length && microtimer.ElapsedMilliseconds < ReceiveTimeout)
            {
                // waitEvent is auto-reset, so a notification arriving between the read and the
                // next wait leaves it set, and the following wait returns at once.
                waitEvent.WaitOne(ReceiveTimeout);
                bytes += receiveQueue.Read(buffer, offset + bytes, length - bytes);
                var result = onProgress?.Invoke(bytes, length);
                if (result != 0 && result != null)
                    return result.Value;
            }

            if (bytes != length)
                return Err.Bluetooth_Receive;

            return onProgress?.Invoke(bytes, length) ?? Err.Ok;
        }

        /// <summary>
        /// Lowers the receive timeout, sends a 4-byte probe, reads a fixed-size configuration block
        /// and then as many extra bytes as that block announces. Config and both buffer sizes
        /// change only if every step succeeds; otherwise the first failing error is returned and
        /// extraData stays empty.
        /// </summary>
        public Err GetConfiguration(out byte[] extraData)
        {
            extraData = new byte[0];
            Err err = Err.Ok;

            // The minimum timeout stays in effect after this call.
            SetReceiveTimeout(MinReceiveTimeout);

            // try channel access level 1
            var probeCommand = new byte[] { 0xFF, 0xFF, 0x00, 0x00 };
            if ((err = Send(probeCommand, 0, probeCommand.Length, null)) == Err.Ok)
            {
                var probeResponse = new byte[CommConfiguration.CommConfigurationSize];
                if ((err = Receive(probeResponse, 0, CommConfiguration.CommConfigurationSize, null)) == Err.Ok)
                {
                    if (probeResponse.Length != CommConfiguration.CommConfigurationSize)
                        return Err.Bluetooth_Receive;
                    var configuration = new CommConfiguration(probeResponse);

                    if ((err = Receive(configuration.TargetExtraData, configuration.TargetExtraData.Length, null)) == Err.Ok)
                    {
                        Config = configuration;
                        ReceiveBufferSize = configuration.TargetFrameSize;
                        SendBufferSize = configuration.TargetFrameSize;
                        extraData = configuration.TargetExtraData;
                    }
                }
            }

            return err;
        }

        public void SetReceiveTimeout(int timeoutMs)
        {
            // Clamps to BLEConfiguration.MIN_TIMEOUT, so zero or a negative request yields the
            // minimum.
            BLEConfig.ReceiveTimeout = Math.Max(BLEConfiguration.MIN_TIMEOUT, timeoutMs);
        }

        /// <summary>
        /// Disconnects first, so listeners receive Disconnected before base disposal.
        /// </summary>
        protected override void OnDispose()
        {
            Disconnect();
            base.OnDispose();
        }

        /// <summary>
        /// Signal from OnNotify to Receive. Each Set releases one wait.
        /// </summary>
        readonly AutoResetEvent waitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds notified bytes until Receive reads them. Send and Reset discard its contents.
        /// </summary>
        readonly ByteQueue receiveQueue = new ByteQueue();

        /// <summary>
        /// Restarted on each Receive to measure the time against ReceiveTimeout.
        /// </summary>
        readonly MicroStopwatch microtimer = new MicroStopwatch();

        /// <summary>
        /// Null until DevMaxFrameBufferSize is set; after that it can only lower the MTU-based cap.
        /// </summary>
        int? devMaxFrameBufferSize = null;

        /// <summary>
        /// Bytes of each MTU that a frame cannot use.
        /// </summary>
        int channelReservedBytes = 3;


        /// <summary>
        /// Relays an RSSI value to listeners. Disconnect sends null instead.
        /// </summary>
        private void OnRssiChanged(int value)
        {
            RssiChanged?.Invoke(this, value);
        }
    }
}
