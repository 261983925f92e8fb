using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;

namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>
    /// A log of variables sampled at a fixed period. After its header lie a map of SamplesCount u32 time stamps (the
    /// first CurrentSamplesCount valid, read by <see cref="DataLog{T}.TryGetLogRecords"/>) and then SamplesCount samples
    /// of SampleLength bytes; the sample of map entry i is sample i.
    /// </summary>
    public class PeriodicDataLog : DataLog<PeriodicLogHeader>
    {
        #region Properties

        public override uint DataSize
        {
            get => base.DataSize + (Header.SamplesCount * sizeof(uint));
        }

        #endregion Properties

        #region Constructors

        public PeriodicDataLog(PeriodicLogHeader header) : base(header)
        {
        }

        #endregion Constructors

        #region Methods

        protected override string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot)
        {
            uint recordsMapSize = Header.SamplesCount * sizeof(uint);
            return ReadLogRecords(readDataFunc, logRecords, recordsMapSize, cacheTimeStamp, timeStamp, operation, operationOffset, operationTot);
        }

        #endregion Methods
    }
}
