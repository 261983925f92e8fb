using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Components.Services;
using ObvaVex.Modbus;
using ObvaVex.Modbus.Device;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// The app's Modbus conversation with one device. Static helpers send the one-off requests (report slave id, date and
    /// time, file records); an instance monitors the <see cref="ModbusWatch"/>es registered with it (reads them in blocks,
    /// each as often as its <see cref="ModbusParameterPriority"/> says) and writes their values.
    /// </summary>
    public class ModbusManager
    {
        /// <summary>Registers a file record answer holds at most (253-byte PDU).</summary>
        public const ushort MaxFileRecordRegisters = 124;

        /// <summary>Registers one read asks at most.</summary>
        public const ushort MaxReadRegisters = 125;

        /// <summary>Milliseconds between two monitoring cycles.</summary>
        public const int MonitoringPeriod = 100;

        /// <summary>Milliseconds waited after a write when the write delay is on.</summary>
        public const int WriteDelay = 100;

        /// <summary>Largest gap (in registers or bits) that is read along to join two watched blocks into one request.</summary>
        private const int MaxJoinGap = 8;

        private readonly object watchesLock = new object();
        private readonly List<ModbusWatch> watches = new List<ModbusWatch>();
        /// <summary>The watches registered since the cycle that last began: the next cycle reads them, whatever their priority.</summary>
        private readonly HashSet<ModbusWatch> unread = new HashSet<ModbusWatch>();
        private readonly object ioLock = new object();
        private CancellationTokenSource monitoringCancellation;
        private Task monitoringTask;
        private int pendingWrites;

        /// <param name="master">The master the requests go through.</param>
        /// <param name="slaveAddress">The device's Modbus node.</param>
        /// <param name="readCoils">Whether the device reads coils and discrete inputs (1, 2).</param>
        /// <param name="readHoldingRegisters">Whether the device reads holding and input registers (3, 4).</param>
        /// <param name="writeSingleCoil">Whether the device writes a single coil (5).</param>
        /// <param name="writeSingleRegister">Whether the device writes a single register (6).</param>
        /// <param name="writeMultipleCoils">Whether the device writes multiple coils (15).</param>
        /// <param name="writeMultipleRegisters">Whether the device writes multiple registers (16).</param>
        /// <param name="maxMessageSize">Largest message (bytes) the link carries; 0 for no limit below the Modbus one.</param>
        /// <param name="useWriteDelay">Whether to wait <see cref="WriteDelay"/> after each write (slow devices).</param>
        public ModbusManager(ModbusMaster master, byte slaveAddress, bool readCoils, bool readHoldingRegisters, bool writeSingleCoil, bool writeSingleRegister,
            bool writeMultipleCoils, bool writeMultipleRegisters, ushort maxMessageSize, bool useWriteDelay)
        {
            Master = master ?? throw new ArgumentNullException(nameof(master));
            SlaveAddress = slaveAddress;
            CanReadCoils = readCoils;
            CanReadRegisters = readHoldingRegisters;
            CanWriteSingleCoil = writeSingleCoil;
            CanWriteSingleRegister = writeSingleRegister;
            CanWriteMultipleCoils = writeMultipleCoils;
            CanWriteMultipleRegisters = writeMultipleRegisters;
            UseWriteDelay = useWriteDelay;
            // the answer to a read carries slave, function, byte count and CRC (5 bytes) besides the registers
            MaxRegistersPerRead = maxMessageSize == 0 ? MaxReadRegisters : (ushort)Math.Max(1, Math.Min(MaxReadRegisters, (maxMessageSize - 5) / 2));
        }

        /// <summary>Raised when a request fails for good (the link is lost): the request and the error.</summary>
        public event EventHandler<(IModbusMessage request, Exception exception)?> ConnectionLost;

        /// <summary>Raised once, when the first monitoring cycle has read every watch.</summary>
        public event EventHandler FirstMonitoringCompleted;

        /// <summary>Raised with true when a write starts while none is running, with false when the last one ends.</summary>
        public event EventHandler<bool> WriteStatusChanged;

        public ModbusMaster Master { get; }

        public byte SlaveAddress { get; }

        public bool CanReadCoils { get; }

        public bool CanReadRegisters { get; }

        public bool CanWriteSingleCoil { get; }

        public bool CanWriteSingleRegister { get; }

        public bool CanWriteMultipleCoils { get; }

        public bool CanWriteMultipleRegisters { get; }

        public bool UseWriteDelay { get; }

        /// <summary>Registers one read asks at most on this link.</summary>
        public ushort MaxRegistersPerRead { get; }

        /// <summary>Whether the monitoring runs.</summary>
        public bool IsMonitoring => monitoringTask != null && !monitoringTask.IsCompleted;

        /// <summary>Whether a write is running.</summary>
        public bool IsWriting => Volatile.Read(ref pendingWrites) > 0;

        #region One-off requests

        /// <summary>Asks the device's identity (17); null when it does not answer or answers with an error.</summary>
        public static ModbusReportSlaveResponse ReportSlaveID(ModbusMaster master, byte slaveAddress)
            => TryExecute<ModbusReportSlaveResponse>(master, new ModbusReportSlaveRequest(slaveAddress));

        /// <summary>Asks the device's date and time (69); null when it does not answer or answers with an error.</summary>
        public static ModbusDateTimeResponse DeviceDateTime(ModbusMaster master, byte slaveAddress)
            => TryExecute<ModbusDateTimeResponse>(master, new ModbusDateTimeRequest(slaveAddress));

        /// <summary>Reads <paramref name="recordLength"/> registers of a file from <paramref name="recordNumber"/> (20); null on failure.</summary>
        public static ModbusReadFileResponse ReadFileRecord(ModbusMaster master, byte slaveAddress, ushort fileNumber, ushort recordNumber, ushort recordLength)
            => TryExecute<ModbusReadFileResponse>(master, new ModbusReadFileRequest(slaveAddress, fileNumber, recordNumber, recordLength));

        /// <summary>
        /// Reads <paramref name="size"/> bytes of a file from byte <paramref name="offset"/> with as many file record
        /// requests as needed. Reports the bytes read so far and the total; returns null when <paramref name="operation"/>
        /// is canceled; throws when the device fails to answer.
        /// </summary>
        public static byte[] ReadFile(ModbusMaster master, byte slaveAddress, int fileNumber, int offset, int size, Action<long, long> progress = null,
            LoadingOperation operation = null, ushort registersPerRequest = MaxFileRecordRegisters)
        {
            if (offset < 0 || size < 0)
                throw new ArgumentOutOfRangeException(offset < 0 ? nameof(offset) : nameof(size));

            int skip = offset % 2;
            int record = offset / 2;
            int registers = (size + skip + 1) / 2;
            var data = new List<byte>(registers * 2);
            ushort perRequest = (ushort)Math.Max(1, Math.Min(MaxFileRecordRegisters, (int)registersPerRequest));

            progress?.Invoke(0, size);
            while (data.Count < registers * 2)
            {
                if (operation != null && operation.IsCanceled)
                    return null;

                int start = record + data.Count / 2;
                if (start > ushort.MaxValue)
                    throw new ArgumentOutOfRangeException(nameof(size), "The file is larger than the records Modbus addresses");
                ushort count = (ushort)Math.Min(perRequest, Math.Min(registers - data.Count / 2, ushort.MaxValue - start + 1));
                var response = master.ExecuteCustomMessage<ModbusReadFileResponse>(new ModbusReadFileRequest(slaveAddress, (ushort)fileNumber, (ushort)start, count));
                data.AddRange(response.FirstSubResponseData);
                progress?.Invoke(Math.Min(size, Math.Max(0, data.Count - skip)), size);
            }

            return data.Skip(skip).Take(size).ToArray();
        }

        private static T TryExecute<T>(ModbusMaster master, IModbusMessage request) where T : IModbusMessage, new()
        {
            try
            {
                return master.ExecuteCustomMessage<T>(request);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is FormatException || e is SlaveException)
            {
                return default;
            }
        }
        #endregion

        #region Monitoring

        /// <summary>Adds a watch to the monitoring (done by <see cref="ModbusWatch.IsMonitored"/>).</summary>
        public void Register(ModbusWatch watch)
        {
            lock (watchesLock)
                if (!watches.Contains(watch))
                {
                    watches.Add(watch);
                    unread.Add(watch);
                }
        }

        /// <summary>Removes a watch from the monitoring.</summary>
        public void Unregister(ModbusWatch watch)
        {
            lock (watchesLock)
            {
                watches.Remove(watch);
                unread.Remove(watch);
            }
        }

        /// <summary>Starts the monitoring (does nothing when it runs).</summary>
        public void StartMonitoring()
        {
            if (IsMonitoring)
                return;

            monitoringCancellation = new CancellationTokenSource();
            CancellationToken token = monitoringCancellation.Token;
            monitoringTask = Task.Run(() => Monitor(token));
        }

        /// <summary>Stops the monitoring and waits for the cycle that runs to end.</summary>
        public void StopMonitoring()
        {
            monitoringCancellation?.Cancel();
            try
            {
                if (monitoringTask != null && Task.CurrentId != monitoringTask.Id)
                    monitoringTask.Wait(5000);
            }
            catch (AggregateException)
            {
            }
        }

        private void Monitor(CancellationToken token)
        {
            bool first = true;
            for (long cycle = 0; !token.IsCancellationRequested; cycle++)
            {
                ModbusWatch[] due;
                lock (watchesLock)
                {
                    due = watches.Where(w => first || unread.Contains(w) || (int)w.Priority <= 1 || cycle % (int)w.Priority == 0).ToArray();
                    unread.ExceptWith(due);
                }

                try
                {
                    foreach (var group in due.Where(w => w.IsReadable(this)).GroupBy(w => w.Kind))
                        ReadGroup(group.Key, group.OrderBy(w => w.Address).ToList(), token);
                }
                catch (ModbusCommunicationException e)
                {
                    if (!token.IsCancellationRequested)
                        ConnectionLost?.Invoke(this, (e.Request, e.InnerException));
                    return;
                }

                // The first monitoring ends once every watch was read: those registered as it ran, in the next cycle.
                bool allRead;
                lock (watchesLock)
                    allRead = unread.Count == 0;
                if (first && allRead && !token.IsCancellationRequested)
                {
                    first = false;
                    FirstMonitoringCompleted?.Invoke(this, EventArgs.Empty);
                }

                token.WaitHandle.WaitOne(MonitoringPeriod);
            }
        }

        /// <summary>Reads watches of one kind, joining the close ones into one request; when a joined read is refused, each is read alone.</summary>
        private void ReadGroup(ModbusKind kind, List<ModbusWatch> sorted, CancellationToken token)
        {
            bool bits = kind == ModbusKind.CoilStatus || kind == ModbusKind.InputStatus;
            int limit = bits ? 2000 : MaxRegistersPerRead;
            int index = 0;
            while (index < sorted.Count && !token.IsCancellationRequested)
            {
                int start = sorted[index].Address;
                int end = start + sorted[index].Count;
                int last = index;
                while (last + 1 < sorted.Count && sorted[last + 1].Address <= end + MaxJoinGap
                    && Math.Max(end, sorted[last + 1].Address + sorted[last + 1].Count) - start <= limit)
                {
                    last++;
                    end = Math.Max(end, sorted[last].Address + sorted[last].Count);
                }

                List<ModbusWatch> block = sorted.GetRange(index, last - index + 1);
                if (!ReadBlock(kind, block, start, end - start) && block.Count > 1)
                    foreach (ModbusWatch watch in block)
                        ReadBlock(kind, new List<ModbusWatch> { watch }, watch.Address, watch.Count);
                index = last + 1;
            }
        }

        private bool ReadBlock(ModbusKind kind, List<ModbusWatch> block, int start, int count)
        {
            DateTime time = DateTime.Now;
            switch (kind)
            {
                case ModbusKind.CoilStatus:
                case ModbusKind.InputStatus:
                {
                    var request = new ReadCoilsInputsRequest(kind == ModbusKind.CoilStatus ? ModbusFunctionCodes.ReadCoils : ModbusFunctionCodes.ReadInputs, SlaveAddress, (ushort)start, (ushort)count);
                    bool[] values = Execute<ReadCoilsInputsResponse>(request)?.Bits;
                    foreach (ModbusWatch watch in block)
                        watch.OnRead(values?.Skip(watch.Address - start).Take(watch.Count).Select(b => b ? (ushort)1 : (ushort)0).ToArray(), time);
                    return values != null;
                }
                default:
                {
                    var request = new ReadHoldingRegistersRequest(kind == ModbusKind.InputRegister ? ModbusFunctionCodes.ReadInputRegisters : ModbusFunctionCodes.ReadHoldingRegisters, SlaveAddress, (ushort)start, (ushort)count);
                    ushort[] values = Execute<ReadHoldingRegistersResponse>(request)?.Registers;
                    foreach (ModbusWatch watch in block)
                        watch.OnRead(values?.Skip(watch.Address - start).Take(watch.Count).ToArray(), time);
                    return values != null;
                }
            }
        }
        #endregion

        #region Reads and writes of one watch

        /// <summary>Reads the registers (or bits, as 0 and 1) of a watch now; null when the device refuses.</summary>
        public ushort[] Read(ModbusKind kind, ushort address, ushort count)
        {
            switch (kind)
            {
                case ModbusKind.CoilStatus:
                case ModbusKind.InputStatus:
                    return Execute<ReadCoilsInputsResponse>(new ReadCoilsInputsRequest(kind == ModbusKind.CoilStatus ? ModbusFunctionCodes.ReadCoils : ModbusFunctionCodes.ReadInputs, SlaveAddress, address, count))
                        ?.Bits.Take(count).Select(b => b ? (ushort)1 : (ushort)0).ToArray();
                default:
                    return Execute<ReadHoldingRegistersResponse>(new ReadHoldingRegistersRequest(kind == ModbusKind.InputRegister ? ModbusFunctionCodes.ReadInputRegisters : ModbusFunctionCodes.ReadHoldingRegisters, SlaveAddress, address, count))
                        ?.Registers;
            }
        }

        /// <summary>
        /// Writes holding registers (or coils, any non-zero value being on) with the commands the device supports;
        /// returns false when it refuses or supports none that fits. Throws when the link is lost.
        /// </summary>
        public bool Write(ModbusKind kind, ushort address, ushort[] values)
        {
            if (values == null || values.Length == 0 || kind == ModbusKind.InputStatus || kind == ModbusKind.InputRegister)
                return false;

            bool coils = kind == ModbusKind.CoilStatus;
            IModbusMessage request;
            if (values.Length == 1 && (coils ? CanWriteSingleCoil : CanWriteSingleRegister))
                request = coils ? new WriteSingleCoilRequestResponse(SlaveAddress, address, values[0] != 0) : new WriteSingleRegisterRequestResponse(SlaveAddress, address, values[0]);
            else if (coils ? CanWriteMultipleCoils : CanWriteMultipleRegisters)
                request = coils ? (IModbusMessage)new WriteMultipleCoilsRequest(SlaveAddress, address, values.Select(v => v != 0).ToArray()) : new WriteMultipleRegistersRequest(SlaveAddress, address, values);
            else
                return false;

            if (Interlocked.Increment(ref pendingWrites) == 1)
                WriteStatusChanged?.Invoke(this, true);
            try
            {
                bool written = request is WriteSingleRegisterRequestResponse
                    ? Execute<WriteSingleRegisterRequestResponse>(request) != null
                    : Execute<WriteMultipleRegistersResponse>(request) != null;
                if (UseWriteDelay)
                    Thread.Sleep(WriteDelay);
                return written;
            }
            catch (ModbusCommunicationException e)
            {
                ConnectionLost?.Invoke(this, (e.Request, e.InnerException));
                throw;
            }
            finally
            {
                if (Interlocked.Decrement(ref pendingWrites) == 0)
                    WriteStatusChanged?.Invoke(this, false);
            }
        }

        /// <summary>Sends a request: the answer, or null when the device answers with an exception; throws <see cref="ModbusCommunicationException"/> when the link fails.</summary>
        private T Execute<T>(IModbusMessage request) where T : class, IModbusMessage, new()
        {
            lock (ioLock)
            {
                try
                {
                    return Master.ExecuteCustomMessage<T>(request);
                }
                catch (SlaveException)
                {
                    return null;
                }
                catch (Exception e) when (e is IOException || e is TimeoutException || e is FormatException || e is ObjectDisposedException)
                {
                    throw new ModbusCommunicationException(request, e);
                }
            }
        }
        #endregion

        /// <summary>A request failed because the link did: carries the request.</summary>
        public class ModbusCommunicationException : IOException
        {
            public ModbusCommunicationException(IModbusMessage request, Exception inner)
                : base(inner.Message, inner)
            {
                Request = request;
            }

            /// <summary>The request that failed.</summary>
            public IModbusMessage Request { get; }
        }
    }
}
