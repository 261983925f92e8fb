/*
 * Implements a log laid out by a parsed device header. After the header sits a map holding one
 * 32-bit timestamp per stored sample, and the sample data sits at an offset each subclass
 * supplies. TryGetLogRecords turns the map into indexed, time-shifted records, and UpdateData
 * hands them to the subclass's ReadData, which calls ReadLogRecords to fetch samples newer than a
 * threshold and split them into variables through AddRecord. The registry value under RegistryKey
 * holds the newest timestamp already loaded.
 */
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.DataLogs.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs
{
    public abstract class DataLog<T> : BaseDataLog where T: BaseLogHeader
    {
        #region Properties

        public override uint DataSize
        {
            // Sized from full capacity (SamplesCount), not CurrentSamplesCount, so it covers the
            // whole data area whether or not it is filled.
            get => Header.SamplesCount * Header.SampleLength;
        }

        [Newtonsoft.Json.JsonIgnore]
        public T Header { get; }

        public override uint HeaderSize
        {
            get => Header.Info.Length;
        }

        public override ushort ID
        {
            get => Header.LogID;
        }

        public override LogKind Kind
        {
            get => Header.Info.LogKind;
        }

        public override ulong DeviceUUID
        {
            get => Header.Info.DeviceUUID;
        }

        public override uint SampleSize
        {
            get => Header.SampleLength;
        }

        /// <summary>
        /// nameof drops the type argument, so for DeviceUUID 42 and ID 3 the key is DataLog-42-3-v2
        /// for every subclass.
        /// </summary>
        public override string RegistryKey => $"{nameof(DataLog<T>)}-{DeviceUUID}-{ID}-v2";

        public IRegistryService RegistryService
        {
            get => registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());
        }

        #endregion Properties

        #region Fields

        private IRegistryService registryService;

        #endregion Fields

        #region Constructors

        public DataLog(T header)
        {
            Header = header;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Splits one sample's bytes among the variables in list order. Each variable gets the bits
        /// from its BitOffset up to the next variable's BitOffset, and the last one gets the rest
        /// of the buffer: for offsets 0, 16 and 24 and a 6-byte sample, the lengths are 16, 8 and
        /// 24. A record flagged PowerOn false passes null data to every variable, still under its
        /// timestamp.
        /// </summary>
        protected void AddRecord(DataLogRecord record, byte[] data)
        {
            if (record.PowerOn != null)
            {
                if (record.PowerOn == false)
                {
                    data = null;
                }
            }
            for (int i = 0; i < Variables.Length; i++)
            {
                LoggedVariable variable = Variables[i];
                int sampleLen;
                if (i == Variables.Length - 1)
                {
                    sampleLen = ((data?.Length ?? 0) * 8) - (int)variable.BitOffset;
                }
                else
                {
                    sampleLen = (int)(Variables[i + 1].BitOffset - variable.BitOffset);
                }
                variable.AddSample(record.Timestamp, data, sampleLen);
            }
        }

        protected abstract string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot);

        protected string ReadLogRecords(ReadLogData readDataFunc, DataLogRecordsCollection logRecords, uint additionalDataOffset, bool cacheTimeStamp, uint timeStamp, LoadingOperation operation, long operationOffset, long operationTot)
        {
            // Sample data starts after the header plus any subclass-specific area
            // (additionalDataOffset), and each record index occupies one SampleLength slot.
            LogMemoryManager logMemoryManager = new LogMemoryManager(MemoryOffset + HeaderSize + additionalDataOffset, Header.SampleLength);

            List<DataLogRecord> records;
            // The effective threshold is the larger of the caller's timeStamp and the cached one:
            // with 5000 cached and 3000 passed, only records stamped after 5000 are kept.
            if (cacheTimeStamp)
            {
                RegistryService.TryGetValue(RegistryKey, out uint cachedTimeStamp, defaultValue: 0u);
                timeStamp = cachedTimeStamp > timeStamp ? cachedTimeStamp : timeStamp;
            }
            records = logRecords.Where(item => item.Timestamp > timeStamp).ToList();

            foreach (DataLogRecord record in records)
            {
                logMemoryManager.AddRecord(record.Index);
            }

            // If even one selected record lacks a Payload, every selected record is read from the
            // device. Only when all of them have payloads are those used, with no read at all.
            bool hasNoLocalCopy = records.Any(r => r.Payload == null);
            if (hasNoLocalCopy)
            {
                long innerOperationOffset = 0;
                // Each section is one contiguous read. Progress is reported as operationOffset
                // plus the bytes already read in this call, out of operationTot. Cancellation
                // returns null, the same value as success.
                foreach (LogMemorySection section in logMemoryManager.Sections)
                {
                    (string error, byte[] data) = readDataFunc(section.Offset, section.Size, operation, operationOffset + innerOperationOffset, operationTot);
                    if (operation?.IsCanceled ?? false)
                    {
                        return null;
                    }
                    if (!string.IsNullOrEmpty(error))
                    {
                        return error;
                    }
                    // Records in a section have consecutive indices packed back to back in the
                    // chunk: with SampleLength 12 and StartRecordIndex 5, records 5, 6 and 7 come
                    // from bytes 0, 12 and 24.
                    for (uint i = 0; i < section.RecordsCount; i++)
                    {
                        uint index = section.StartRecordIndex + i;
                        long logOffset = i * Header.SampleLength;
                        byte[] logData = data.Slice((int)logOffset, (int)this.Header.SampleLength);
                        DataLogRecord record = logRecords[index];
                        AddRecord(record, logData);
                    }
                    innerOperationOffset += section.Size;
                }
            }
            else
            {
                records.ForEach(r => AddRecord(r, r.Payload));
            }
            return null;
        }
        
        /// <summary>
        /// Copies only the header fields that change as the device logs: the current sample count
        /// and the CRC.
        /// </summary>
        protected virtual void UpdateHeaderData(T header)
        {
            Header.CurrentSamplesCount = header.CurrentSamplesCount;
            Header.CRC = header.CRC;
        }

        /// <summary>
        /// Compares the freshly read record map against the timestamp cached under RegistryKey. A
        /// read error returns false with the error set, and a log with no samples yields an empty
        /// map and therefore false.
        /// </summary>
        public override bool TryCheckForUpdates(ReadLogData readDataFunc, long timeAdjustment, LoadingOperation operation, out string error)
        {
            RegistryService.TryGetValue(RegistryKey, out uint lastCacheTimeStamp, defaultValue: 0u);
            (error, DataLogRecordsCollection records) = TryGetLogRecords(readDataFunc, timeAdjustment, operation);
            if (!string.IsNullOrWhiteSpace(error))
            {
                return false;
            }
            var newRecords = records.Where(item => item.Timestamp > lastCacheTimeStamp).ToArray();
            return newRecords.Length > 0;
        }

        public override (string error, DataLogRecordsCollection logRecords) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, LoadingOperation operation)
        {
            DataLogRecordsCollection recordsCollection = new DataLogRecordsCollection();
            if (Header.CurrentSamplesCount == 0)
            {
                return (null, recordsCollection);
            }
            // Only CurrentSamplesCount entries are read, starting right after the header.
            uint recordsMapSize = Header.CurrentSamplesCount * sizeof(uint);
            (string error, byte[] data) = readDataFunc(MemoryOffset + HeaderSize, recordsMapSize, operation, 0, 0);
            if (operation?.IsCanceled ?? false)
            {
                return (null, null);
            }
            if (!string.IsNullOrEmpty(error))
            {
                return (error, null);
            }
            for (int i = 0; i < Header.CurrentSamplesCount; i++)
            {
                uint timestamp = BitConverter.ToUInt32(data, i * sizeof(uint));
                // The adjustment is added in long arithmetic and truncated to uint: a raw value of
                // 1000 with adjustment 3600 gives 4600. The record index is the entry's position
                // in the map.
                timestamp = (uint)(timestamp + timeAdjustment);
                recordsCollection.Add((uint)i, timestamp);
            }
            return (null, recordsCollection);
        }

        public override string UpdateData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot)
        {
            if (Header.CurrentSamplesCount == 0)
            {
                return null;
            }

            return ReadData(readDataFunc, timeAdjustment, cacheTimeStamp, timeStamp, logRecords, operation, operationOffset, operationTot);
        }

        #endregion Methods
    }
}
