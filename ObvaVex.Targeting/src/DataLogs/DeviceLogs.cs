/*
 * Reads a device's log area in stages: a generic header at a given offset, then one header per log
 * laid out back to back, each turned into a typed log object, then variable layouts from
 * commissioning info, then records and samples. RetrieveLogs runs these stages in order and sets
 * the initialized flag that UpdateLogs requires. CheckForNewLogs only rereads the headers and asks
 * each log whether newer records exist. Device timestamps are shifted by TimeAdjustment plus
 * TimeStampOffset, both fixed in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.DataLogs.Utils;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Targeting.DataLogs
{
    public class DeviceLogs
    {
        #region Constants

        /// <summary>
        /// Upper bound for both the generic header length and each log header length.
        /// </summary>
        private const ushort MAX_HEADER_LENGTH = 128;

        #endregion Constants

        #region Properties

        public DateTime DeviceTime { get; }

        public string DeviceTimeUTC { get; }

        public ObvaVex.Services.GeolocationPosition Geolocation { get; set; }

        public GenericLogsHeader Header { get; private set; }

        public BaseDataLog[] Logs { get; set; }

        public uint ModelGeometry { get; }

        public Guid ProjectGuid { get; }

        public string ProjectVersion { get; }

        public DateTime RetrievingTime { get; }

        public string RetrievingTimeUTC { get; }

        public long TimeAdjustment { get; }

        public long TimeStampOffset { get; }

        public string Timezone { get; }

        public string TimeZoneName { get; }

        #endregion Properties

        #region Fields

        private readonly CommissioningInfo commissioningInfo;
        private bool initialized;

        #endregion Fields

        #region Constructors

        public DeviceLogs(CommissioningInfo commissioningInfo, DateTime deviceDateTime)
        {
            this.commissioningInfo = commissioningInfo;
            var utcNow = DateTime.UtcNow;
            this.DeviceTime = deviceDateTime;
            this.DeviceTimeUTC = XmlConvert.ToString(this.DeviceTime, XmlDateTimeSerializationMode.Utc);
            // Rebuilt from its parts to drop sub-second precision, so the retrieving time is in
            // whole UTC seconds.
            this.RetrievingTime = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, utcNow.Minute, utcNow.Second, DateTimeKind.Utc);
            this.RetrievingTimeUTC = XmlConvert.ToString(this.RetrievingTime, XmlDateTimeSerializationMode.Utc);

            long deviceTimestamp = CommUtils.ToDeviceTime(deviceDateTime);
            long retrievingTimestamp = CommUtils.ToDeviceTime(this.RetrievingTime);

            // Only a device clock below this fixed threshold is corrected. The correction is the
            // retrieving time minus the device time, as returned by CommUtils.ToDeviceTime;
            // otherwise it stays 0.
            if (deviceTimestamp < 1262304000L)
            {
                this.TimeAdjustment = retrievingTimestamp - deviceTimestamp;
            }

            // UtcNow minus Now is the negated local UTC offset: on a machine at UTC+2 it is -7200
            // seconds.
            if (this.commissioningInfo.DeviceInfo.LocalTimeOnly)
            {
                var offset = DateTime.UtcNow - DateTime.Now;
                this.TimeStampOffset = (long)offset.TotalSeconds;
            }

            Geolocation = ObvaVex.Services.GeolocationPosition.Unknown;

            // Null when no IPosixZoneService is registered.
            Timezone = IoC.Instance.Resolve<Services.IPosixZoneService>()?.GetPosixString(TimeZoneInfo.Local);
            TimeZoneName = TimeZoneInfo.Local.DisplayName;

            ProjectGuid = commissioningInfo.Info.Guid;
            ProjectVersion = commissioningInfo.Info.Version;
            ModelGeometry = commissioningInfo.Info.Crc;

            Logs = new BaseDataLog[0];
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The steps must succeed in this order. The generic header gives the log count and where
        /// the log headers start, the log headers create Logs, and the layouts fill each log's
        /// variables. The first error is returned, and later steps are skipped.
        /// </summary>
        public string RetrieveLogs(ReadLogData readDataFunc, uint offset, bool cacheTimeStamp, uint timeStamp, LoadingOperation operation)
        {
            string error = ReadGenericHeader(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            error = ReadHeaders(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            error = LoadLayouts();
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            initialized = true;

            // Samples are read under a separate cancelable operation that copies the caller's
            // message, title and hidden flag and starts at progress 0 with total -1. The call
            // blocks until the loading service finishes it.
            LoadingOperation innerOperation = new LoadingOperation(operation?.Message, operation?.Title, 0, -1) { Cancelable = true, Hidden = operation?.Hidden ?? false };
            ILoadingService loadingService = IoC.Instance.Resolve<ILoadingService>();
            loadingService?.ExecuteOperationAsync(innerOperation, () =>
            {
                error = UpdateLogs(readDataFunc, cacheTimeStamp, timeStamp, innerOperation);
            }).GetAwaiter().GetResult();

            return error;
        }

        /// <summary>
        /// Works in two passes so that progress has a known total. The first pass gets every log's
        /// record map and sums the bytes of records stamped after TimeAdjustment plus
        /// TimeStampOffset. The second pass reads each log's samples at its running byte offset
        /// into that total. For logs of 10 records of 8 bytes and 5 records of 20 bytes, the total
        /// is 180 and the second log starts at 80.
        /// </summary>
        public string UpdateLogs(ReadLogData readDataFunc, bool cacheTimeStamp, uint timeStamp, LoadingOperation operation)
        {
            if (!initialized)
            {
                return string.Format(TargetingStrings.DataLogNotInitialized, nameof(RetrieveLogs));
            }

            DataLogRecordsCollection[] logsRecords = new DataLogRecordsCollection[Logs.Length];

            long totalLogsSize = 0;
            long operationTot = 0;
            // Record maps are read with a null operation, so they report no progress of their own.
            for (int i = 0; i < Logs.Length; i++)
            {
                (string error, DataLogRecordsCollection records) = Logs[i].TryGetLogRecords(readDataFunc, TimeAdjustment + TimeStampOffset, null);
                logsRecords[i] = records;
                // Checked before counting because a cancelled or failed read leaves the records
                // null.
                if (operation?.IsCanceled ?? false)
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }
                totalLogsSize += logsRecords[i].Count(r => r.Timestamp > TimeAdjustment + TimeStampOffset) * Logs[i].SampleSize;
            }

            for (int i = 0; i < Logs.Length; i++)
            {
                string error = Logs[i].UpdateData(readDataFunc, TimeAdjustment + TimeStampOffset, cacheTimeStamp, timeStamp, logsRecords[i], operation, operationTot, totalLogsSize);
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }
                operationTot += logsRecords[i].Count(r => r.Timestamp > TimeAdjustment + TimeStampOffset) * Logs[i].SampleSize;
            }

            if (operation?.IsCanceled ?? false)
            {
                return null;
            }

            // For each non-empty map, stores the newest timestamp of all its records under that
            // log's RegistryKey. Later runs read it back as the lower bound for records to load or
            // to report as new.
            if (cacheTimeStamp)
            {
                for (int i = 0; i < Logs.Length; i++)
                {
                    if (logsRecords[i].Count() > 0)
                    {
                        IoC.Instance.Resolve<IRegistryService>().TrySetValue(Logs[i].RegistryKey, logsRecords[i].Select(l => l.Timestamp).Max());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rereads the headers and replaces Logs with fresh objects, without loading layouts or
        /// setting initialized. Any stops at the first log that reports records newer than its
        /// cached timestamp; a log's error is discarded and counts as no update.
        /// </summary>
        public bool CheckForNewLogs(ReadLogData readDataFunc, uint offset, LoadingOperation operation, out string error)
        {
            error = ReadGenericHeader(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }

            error = ReadHeaders(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }

            return Logs.Any(log => log.TryCheckForUpdates(readDataFunc, TimeAdjustment + TimeStampOffset, operation, out string _));
        }

        /// <summary>
        /// Casts the header to the type matching its LogKind and records where the log starts in
        /// memory; any other kind returns null.
        /// </summary>
        private BaseDataLog CreateLog(BaseLogHeader header, uint memoryOffset)
        {
            BaseDataLog log = null;
            switch (header.Info.LogKind)
            {
                case LogKind.Periodic:
                    log = new PeriodicDataLog((PeriodicLogHeader)header);
                    break;
                case LogKind.Event:
                    log = new EventDataLog((EventLogHeader)header);
                    break;
                case LogKind.Alarm:
                    log = new AlarmDataLog((AlarmLogHeader)header);
                    break;
                default:
                    return null;
            }
            log.MemoryOffset = memoryOffset;
            return log;
        }

        /// <summary>
        /// Alarm logs are skipped, and every other log needs a log layout with its ID; the first
        /// missing one returns an error. Each parameter becomes a variable at bit offset byte
        /// offset times 8 plus bit, so offset 3, bit 5 gives 29. Variables are added in the
        /// layout's parameter order, which AddRecord relies on for sample lengths.
        /// </summary>
        private string LoadLayouts()
        {
            foreach (BaseDataLog log in Logs)
            {
                if (log.Kind != LogKind.Alarm)
                {
                    CommissioningLayoutInfo layout = commissioningInfo.Layouts.FirstOrDefault(item => item.Type == CommissioningLayoutType.Log && item.Id == log.ID);

                    if (layout == null)
                    {
                        return string.Format(TargetingStrings.LayoutInfoNotFoundForLog, log.ID);
                    }
                    log.Name = layout.Name;
                    foreach (ParameterLayoutInfo parameter in layout.Parameters)
                    {
                        ParameterInfo p = commissioningInfo.GetParameter(parameter.Name);
                        uint offset = (parameter.Offset * 8 + parameter.Bit);
                        log.AddOrUpdateVariable(p.Name, p.DataKind, offset, parameter.Factor, parameter.Increment);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Header is replaced only after a successful read, so a failure leaves the previous header
        /// in place.
        /// </summary>
        private string ReadGenericHeader(ReadLogData readDataFunc, uint offset)
        {
            string error = TryGetGenericLogsHeader(readDataFunc, offset, out GenericLogsHeader header);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            Header = header;
            return null;
        }

        /// <summary>
        /// Log headers start right after the generic header, and each log occupies its full Size
        /// (header plus data) before the next one. With offset 256, HeaderLength 16 and a first log
        /// of Size 500, the logs start at 272 and 772; the offset stored for each log is where its
        /// header begins.
        /// </summary>
        private string ReadHeaders(ReadLogData readDataFunc, uint offset)
        {
            if (Header == null)
            {
                return string.Format(TargetingStrings.ItemNotInitialized, nameof(Header));
            }

            Logs = new BaseDataLog[Header.LogsCount];

            offset += Header.HeaderLength;
            for (int i = 0; i < Header.LogsCount; i++)
            {
                string error = TryGetLogHeader(readDataFunc, offset, out BaseLogHeader logHeader);
                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }
                Logs[i] = CreateLog(logHeader, offset);
                offset += Logs[i].Size;
            }
            return null;
        }

        /// <summary>
        /// First reads only the 2-byte length field that follows the 1-byte version and rejects 0
        /// or anything above MAX_HEADER_LENGTH. It then reads the whole header of that length,
        /// which is checked and parsed.
        /// </summary>
        private string TryGetGenericLogsHeader(ReadLogData readDataFunc, uint offset, out GenericLogsHeader logsHeader)
        {
            logsHeader = null;

            (string error, byte[] data) = readDataFunc(offset + 1, 2, null, 0, 0);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            ushort gHeaderSize = BitConverter.ToUInt16(data, 0);

            if (gHeaderSize == 0 || gHeaderSize > MAX_HEADER_LENGTH)
            {
                return TargetingStrings.InvalidHeaderLength;
            }

            (error, data) = readDataFunc(offset, gHeaderSize, null, 0, 0);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            error = TryParseGenericLogsHeader(data, out logsHeader);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            return null;
        }

        /// <summary>
        /// Reads the fixed-size info part first to learn the header's full Length, then reads the
        /// rest, and passes the joined bytes with the parsed info to LogUtils.TryParseLogHeader.
        /// </summary>
        private string TryGetLogHeader(ReadLogData readDataFunc, uint offset, out BaseLogHeader header)
        {
            header = null;

            (string error, byte[] data) = readDataFunc(offset, LogHeaderInfo.Size, null, 0, 0);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            error = TryParseLogHeaderInfo(data, out LogHeaderInfo headerInfo);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            offset += LogHeaderInfo.Size;
            (error, byte[] tmpData) = readDataFunc(offset, headerInfo.Length - LogHeaderInfo.Size, null, 0, 0);
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            byte[] rawHeader = new byte[data.Length + tmpData.Length];
            data.CopyTo(rawHeader, 0);
            tmpData.CopyTo(rawHeader, data.Length);

            error = LogUtils.TryParseLogHeader(rawHeader, headerInfo, out header);
            return error;
        }

        /// <summary>
        /// The last two bytes are a CRC16 over all the bytes before them. The layout is version (1
        /// byte), header length (2), logs count (2), logs CRC (4), spare bytes, then the CRC (2),
        /// so the spare area is HeaderLength minus 11. A 16-byte header therefore has 5 spare bytes
        /// and its CRC at byte 14.
        /// </summary>
        private string TryParseGenericLogsHeader(byte[] data, out GenericLogsHeader logsHeader)
        {
            logsHeader = null;
            ObvaVex.Utils.Crc16 crc16 = new Crc16();

            uint crc = BitConverter.ToUInt16(data, data.Length - 2);
            uint expectedCrc = crc16.ComputeChecksum(data.Take(data.Length - 2).ToArray(), 0);
            if (expectedCrc != crc)
            {
                return TargetingStrings.WrongGenericLogsHeaderCRC;
            }

            GenericLogsHeader header = new GenericLogsHeader();
            int offset = 0;
            header.Version = data[offset++];
            header.HeaderLength = BitConverter.ToUInt16(data, offset);
            offset += 2;
            header.LogsCount = BitConverter.ToUInt16(data, offset);
            offset += 2;
            header.LogsCRC = BitConverter.ToUInt32(data, offset);
            offset += 4;
            int spareLen = header.HeaderLength - offset - 2;
            header.SpareBytes = data.Skip(offset).Take(spareLen).ToArray();
            offset += header.SpareBytes.Length;

            header.CRC = BitConverter.ToUInt16(data, offset);
            logsHeader = header;

            return null;
        }

        /// <summary>
        /// The layout is device UUID (8 bytes), log kind (1), version (1), then the total header
        /// length (2) at byte 10.
        /// </summary>
        private string TryParseLogHeaderInfo(byte[] data, out LogHeaderInfo headerInfo)
        {
            headerInfo = null;
            if (data.Length < LogHeaderInfo.Size)
            {
                return string.Format(TargetingStrings.ReceivedNBytesInsteadOf, data.Length, LogHeaderInfo.Size);
            }

            headerInfo = new LogHeaderInfo();

            int offset = 0;

            headerInfo.DeviceUUID = BitConverter.ToUInt64(data, offset);
            offset += 8;
            headerInfo.LogKind = (LogKind)data[offset];
            offset += 1;
            headerInfo.Version = data[offset];
            offset += 1;
            headerInfo.Length = BitConverter.ToUInt16(data, offset);

            // Requiring Length above LogHeaderInfo.Size keeps the remaining read in
            // TryGetLogHeader longer than zero bytes.
            if (headerInfo.Length <= LogHeaderInfo.Size || headerInfo.Length > MAX_HEADER_LENGTH)
            {
                headerInfo = null;
                return TargetingStrings.InvalidHeaderLength;
            }

            return null;
        }

        #endregion Methods
    }
}
