/*
 * Handles event logs, whose sample data follows a full-capacity timestamp map after the header.
 * Record reads work as in the base class, except that a LastSampleIndex of uint.MaxValue is
 * treated as having no records. After the samples are read, the header is read again, and if
 * LastSampleIndex has moved, each variable's samples are sliced by how far it moved.
 */
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.DataLogs.Utils;
using System;

namespace ObvaVex.Targeting.DataLogs
{
    public class EventDataLog : DataLog<EventLogHeader>
    {
        #region Properties

        /// <summary>
        /// Adds one 4-byte map entry per sample of capacity, so Size covers the header, the map and
        /// the data; for example, 100 samples add 400 bytes.
        /// </summary>
        public override uint DataSize
        {
            get => base.DataSize + (Header.SamplesCount * sizeof(uint));
        }

        #endregion Properties
        #region Constructors

        public EventDataLog(EventLogHeader header) : base(header)
        {

        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Also copies LastSampleIndex, the field ReadData compares to detect movement.
        /// </summary>
        protected override void UpdateHeaderData(EventLogHeader header)
        {
            base.UpdateHeaderData(header);
            Header.LastSampleIndex = header.LastSampleIndex;
        }

        public override (string error, DataLogRecordsCollection logRecords) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, LoadingOperation operation)
        {
            DataLogRecordsCollection recordsCollection = new DataLogRecordsCollection();
            if (Header.CurrentSamplesCount == 0 || Header.LastSampleIndex == uint.MaxValue)
            {
                return (null, recordsCollection);
            }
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
                timestamp = (uint)(timestamp + timeAdjustment);
                recordsCollection.Add((uint)i, timestamp);
            }
            return (null, recordsCollection);
        }

        protected override string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot)
        {
            // Uses full capacity, not the current count, because the data area begins after the
            // whole map.
            uint recordsMapSize = Header.SamplesCount * sizeof(uint);
            string error = ReadLogRecords(readDataFunc, logRecords, recordsMapSize, cacheTimeStamp, timeStamp, operation, operationOffset, operationTot);
            if (!string.IsNullOrWhiteSpace(error))
            {
                return error;
            }
            (error, byte[] rawHeader) = readDataFunc(MemoryOffset, HeaderSize, null, 0, 0);
            if (!string.IsNullOrWhiteSpace(error))
            {
                return error;
            }

            // Skips the common info part, so ParseEventLogHeader sees only the event-specific
            // bytes.
            byte[] headerData = rawHeader.Slice(LogHeaderInfo.Size, Header.Info.Length - LogHeaderInfo.Size);
            EventLogHeader newHeader = LogUtils.ParseEventLogHeader(headerData);
            if (Header.LastSampleIndex != newHeader.LastSampleIndex)
            {
                // The distance moved wraps around capacity: from 5 to 8 it is 3, and from 8 to 2
                // with SamplesCount 10 it is -6 + 10 = 4. That count is passed to Slice on each
                // variable's samples.
                Variables.ForEach(v =>
                {
                    long lapped = (long)newHeader.LastSampleIndex - (long)Header.LastSampleIndex;
                    if (lapped < 0)
                    {
                        lapped += Header.SamplesCount;
                    }
                    v.Samples = v.Samples.Slice((int)lapped);
                });
            }
            return null;
        }

        #endregion Methods
    }
}
