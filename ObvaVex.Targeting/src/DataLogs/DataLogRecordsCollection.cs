/*
 * Stores log records keyed by their index and always enumerates them in ascending index order,
 * whatever order they were added in. Each DataLogRecord carries a timestamp plus an optional power
 * flag and an optional preloaded payload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs
{

    public class DataLogRecordsCollection: IEnumerable<DataLogRecord>
    {
        /// <summary>
        /// Dictionary lookup, so an index with no record throws KeyNotFoundException.
        /// </summary>
        public DataLogRecord this[uint recordIndex]
        {
            get => records[recordIndex];
        }

        #region Fields

        private Dictionary<uint, DataLogRecord> records = new Dictionary<uint, DataLogRecord>();

        #endregion Fields

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate index, so each index can be added
        /// only once.
        /// </summary>
        public void Add(uint index, uint timestamp, bool? powerOn = null, byte[] payload = null)
        {
            records.Add(index, new DataLogRecord(index, timestamp, powerOn, payload));
        }

        public IEnumerator<DataLogRecord> GetEnumerator()
        {
            return records.Values.OrderBy(item => item.Index).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return records.Values.OrderBy(item => item.Index).GetEnumerator();
        }
    }

    public class DataLogRecord
    {
        #region Properties

        public uint Index { get; }

        public bool? PowerOn { get; }

        public uint Timestamp { get; }

        /// <summary>
        /// A null Payload makes DataLog.ReadLogRecords read the sample from the device instead.
        /// </summary>
        public byte[] Payload { get; set; }

        #endregion Properties

        public DataLogRecord(uint index, uint timestamp, bool? powerOn = null, byte[] payload = null)
        {
            Index = index;
            PowerOn = powerOn;
            Timestamp = timestamp;
            Payload = payload;
        }
    }
}
