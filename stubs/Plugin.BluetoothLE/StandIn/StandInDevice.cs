// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
// A device is a named peripheral with two GATT services:
// - UART (6E400001-...): bytes written to RX (6E400002-...) go to a TCP connection to the controller stand-in, and
//   bytes that the controller sends come back as notifications (and the read value) of TX (6E400003-...);
// - configuration (EFAD0001-...): name (EFAD0004: 16 bytes, blank-padded, then a checksum byte that makes the
//   17 bytes add up to 0), password (EFAD0007 write, EFAD0009 reads 1 once it matched) and new password
//   (EFAD0008 write, EFAD000A reads 1 once it was taken). Name and password are kept in memory for the process;
//   with no password set the device asks for none.
// As on a real peripheral, a write without response that the device refuses (bad checksum, wrong length,
// password not given) is ignored, except RX, which errors while the password is still asked for.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.BluetoothLE.StandIn
{
    /// <summary>
    /// A stand-in peripheral that relays its UART service to a controller stand-in over TCP.
    /// </summary>
    internal sealed class StandInDevice : IDevice
    {
        internal static readonly Guid UartServiceUuid = Guid.Parse("6E400001-B5A3-F393-E0A9-E50E24DCCA9E");
        internal static readonly Guid UartRxUuid = Guid.Parse("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        internal static readonly Guid UartTxUuid = Guid.Parse("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");
        internal static readonly Guid ConfigServiceUuid = Guid.Parse("EFAD0001-1BDF-4559-872E-B7947C44EBD8");
        internal static readonly Guid NameUuid = Guid.Parse("EFAD0004-1BDF-4559-872E-B7947C44EBD8");
        internal static readonly Guid PasswordUuid = Guid.Parse("EFAD0007-1BDF-4559-872E-B7947C44EBD8");
        internal static readonly Guid NewPasswordUuid = Guid.Parse("EFAD0008-1BDF-4559-872E-B7947C44EBD8");
        internal static readonly Guid PasswordOkUuid = Guid.Parse("EFAD0009-1BDF-4559-872E-B7947C44EBD8");
        internal static readonly Guid NewPasswordOkUuid = Guid.Parse("EFAD000A-1BDF-4559-872E-B7947C44EBD8");

        /// <summary>Largest notification: an ATT MTU of 247 less the 3-byte header.</summary>
        private const int NotificationSize = 244;

        /// <summary>The stand-in has no radio: it reports a near, strong link.</summary>
        private const int SignalStrength = -50;

        private const int PasswordLength = 8;
        private const int NameLength = 16;

        private readonly object sync = new object();
        private readonly string defaultName;
        private readonly ISubject<IDevice> disconnected = Subject.Synchronize(new Subject<IDevice>());
        private readonly StandInGattService[] services;

        private string host;
        private int port;
        private byte[] manufacturerData;
        private string name;
        private byte[] password;
        private Link link;

        /// <summary>Creates the device of a setting entry; its id derives from the entry name.</summary>
        public StandInDevice(string entryName)
        {
            defaultName = name = entryName;
            using (var md5 = MD5.Create())
                Uuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("Plugin.BluetoothLE stand-in/" + entryName)));

            services = new[]
            {
                new StandInGattService(this, UartServiceUuid, "UART service", new[]
                {
                    new StandInGattCharacteristic(this, UartRxUuid, null, WriteUart, null),
                    new StandInGattCharacteristic(this, UartTxUuid, l => l.TxValue, null, l => l.Received),
                }),
                new StandInGattService(this, ConfigServiceUuid, "Configuration service", new[]
                {
                    new StandInGattCharacteristic(this, NameUuid, null, WriteName, null),
                    new StandInGattCharacteristic(this, PasswordUuid, null, WritePassword, null),
                    new StandInGattCharacteristic(this, NewPasswordUuid, null, WriteNewPassword, null),
                    new StandInGattCharacteristic(this, PasswordOkUuid, l => new[] { (byte)(IsAuthorized(l) ? 1 : 0) }, null, null),
                    new StandInGattCharacteristic(this, NewPasswordOkUuid, l => new[] { l.NewPasswordTaken ? (byte)1 : (byte)0 }, null, null),
                }),
            };
        }

        /// <inheritdoc/>
        public Guid Uuid { get; }

        /// <inheritdoc/>
        public string Name
        {
            get { lock (sync) return name; }
        }

        /// <summary>Gets a copy of the manufacturer data to advertise, or null.</summary>
        internal byte[] ManufacturerData
        {
            get { lock (sync) return (byte[])manufacturerData?.Clone(); }
        }

        /// <summary>Sets where the controller listens (used by the next connection) and what the device advertises.</summary>
        internal void SetEndpoint(string host, int port, byte[] manufacturerData)
        {
            lock (sync)
            {
                this.host = host;
                this.port = port;
                this.manufacturerData = manufacturerData;
            }
        }

        /// <summary>Gets the open link, or null.</summary>
        internal Link CurrentLink
        {
            get { lock (sync) return link; }
        }

        /// <inheritdoc/>
        public IObservable<IDevice> ConnectWait()
        {
            return Observable.Create<IDevice>(async (observer, cancellationToken) =>
            {
                await OpenAsync(cancellationToken).ConfigureAwait(false);
                observer.OnNext(this);
                observer.OnCompleted();
            });
        }

        /// <inheritdoc/>
        public void CancelConnection()
        {
            var current = CurrentLink;
            if (current != null)
                Close(current);
        }

        /// <inheritdoc/>
        public IObservable<IDevice> WhenDisconnected()
        {
            return disconnected.AsObservable();
        }

        /// <inheritdoc/>
        public IObservable<IGattService> DiscoverServices()
        {
            return Observable.Defer(() =>
            {
                RequireLink();
                return services.ToObservable<IGattService>();
            });
        }

        /// <inheritdoc/>
        public IObservable<IGattService> GetKnownService(Guid serviceUuid)
        {
            return Observable.Defer(() =>
            {
                RequireLink();
                return services.Where(s => s.Uuid == serviceUuid).ToObservable<IGattService>();
            });
        }

        /// <inheritdoc/>
        public IObservable<int> ReadRssi()
        {
            return Observable.Defer(() =>
            {
                RequireLink();
                return Observable.Return(SignalStrength);
            });
        }

        /// <summary>Returns the open link.</summary>
        /// <exception cref="InvalidOperationException">The device is not connected.</exception>
        internal Link RequireLink()
        {
            return CurrentLink ?? throw new InvalidOperationException($"The device '{Name}' is not connected.");
        }

        private async Task OpenAsync(CancellationToken cancellationToken)
        {
            string host;
            int port;
            lock (sync)
            {
                if (link != null)
                    return;
                host = this.host;
                port = this.port;
            }

            var client = new TcpClient { NoDelay = true };
            try
            {
                using (cancellationToken.Register(client.Dispose))
                    await client.ConnectAsync(host, port).ConfigureAwait(false);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                client.Dispose();
                throw new OperationCanceledException(cancellationToken);
            }
            catch
            {
                client.Dispose();
                throw;
            }

            var opened = new Link(client);
            lock (sync)
            {
                if (link != null)
                {
                    // another connect won the race: keep its link
                    opened.Dispose();
                    return;
                }
                link = opened;
            }

            _ = Task.Run(() => RelayAsync(opened));
        }

        /// <summary>Forwards what the controller sends as TX notifications until the connection ends, then closes the link.</summary>
        private async Task RelayAsync(Link opened)
        {
            var buffer = new byte[NotificationSize];
            try
            {
                int count;
                while ((count = await opened.Stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    var value = new byte[count];
                    Buffer.BlockCopy(buffer, 0, value, 0, count);
                    opened.Notify(value);
                }
            }
            catch (Exception)
            {
                // closed by either side
            }

            Close(opened);
        }

        private void Close(Link closing)
        {
            lock (sync)
            {
                if (link != closing)
                    return;
                link = null;
            }

            closing.Dispose();
            disconnected.OnNext(this);
        }

        private bool IsAuthorized(Link l)
        {
            lock (sync)
                return password == null || l.PasswordMatched;
        }

        private void WriteUart(Link l, byte[] value)
        {
            if (!IsAuthorized(l))
                throw new UnauthorizedAccessException($"The device '{Name}' asks for its password first.");
            l.Send(value);
        }

        private void WriteName(Link l, byte[] value)
        {
            if (!IsAuthorized(l) || value.Length != NameLength + 1 || value.Sum(b => b) % 256 != 0)
                return;

            var newName = Encoding.UTF8.GetString(value, 0, NameLength).TrimEnd(' ', '\0');
            lock (sync)
                name = newName.Length == 0 ? defaultName : newName;
        }

        private void WritePassword(Link l, byte[] value)
        {
            lock (sync)
                l.PasswordMatched = password != null && value.Length == PasswordLength && value.SequenceEqual(password);
        }

        private void WriteNewPassword(Link l, byte[] value)
        {
            lock (sync)
            {
                l.NewPasswordTaken = (password == null || l.PasswordMatched) && value.Length == PasswordLength;
                if (l.NewPasswordTaken)
                {
                    password = value;
                    l.PasswordMatched = true;
                }
            }
        }

        /// <summary>
        /// One connection of the device: the TCP connection to the controller and what the device knows of this central.
        /// </summary>
        internal sealed class Link : IDisposable
        {
            private readonly TcpClient client;
            private readonly ISubject<byte[]> received = Subject.Synchronize(new Subject<byte[]>());
            private byte[] txValue = new byte[0];

            /// <summary>Wraps a connected client.</summary>
            public Link(TcpClient client)
            {
                this.client = client;
                Stream = client.GetStream();
            }

            /// <summary>Gets the stream to the controller.</summary>
            public NetworkStream Stream { get; }

            /// <summary>Gets the values notified on TX; completes when the link closes.</summary>
            public IObservable<byte[]> Received => received.AsObservable();

            /// <summary>Gets the last value notified on TX.</summary>
            public byte[] TxValue => Volatile.Read(ref txValue);

            /// <summary>Gets or sets whether the password written on this link matched.</summary>
            public bool PasswordMatched { get; set; }

            /// <summary>Gets or sets whether the last new password written on this link was taken.</summary>
            public bool NewPasswordTaken { get; set; }

            /// <summary>Sends bytes to the controller.</summary>
            public void Send(byte[] value)
            {
                lock (Stream)
                    Stream.Write(value, 0, value.Length);
            }

            /// <summary>Sets the TX value and notifies it.</summary>
            public void Notify(byte[] value)
            {
                Volatile.Write(ref txValue, value);
                received.OnNext(value);
            }

            /// <summary>Closes the TCP connection and ends the notifications.</summary>
            public void Dispose()
            {
                client.Dispose();
                received.OnCompleted();
            }
        }
    }
}
