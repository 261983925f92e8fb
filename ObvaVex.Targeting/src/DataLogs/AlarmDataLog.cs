/*
 * Decodes the alarm log from a controller into fixed-size samples. TryGetLogRecords reads the
 * sample area that follows the log header in one call to the supplied read function, then cuts it
 * into one record per sample, keyed by index, with an adjusted time stamp. ReadData turns the
 * payloads of the records it is given into AlarmData views and stores them in Datas. Each
 * AlarmData reads its fields straight from its byte array: a 16-bit id at 0, a 16-bit event type
 * at 2, a 32-bit seconds count at 4, and two 4-byte values at 8 and 12, so a sample needs at least
 * 16 bytes.
 */
namespace ObvaVex.Targeting.DataLogs
{
    using ObvaVex.Components.Services;
    using ObvaVex.Targeting.DataLogs.Headers;
    using System;
    using System.Linq;
    /// <summary>
    ///   <para>Provides decoding support for the alarm log format.</para>
    /// </summary>
    public class AlarmDataLog : DataLog<AlarmLogHeader>
    {
        #region Public Properties
        /// <summary>
        /// Gets the alarm data.
        /// </summary>
        /// <value>The alarm data.</value>
        public AlarmData[] Datas { get; private set; } = new AlarmData[0];

        /// <summary>
        /// Gets the data size.
        /// </summary>
        /// <value>The data size.</value>
        public override uint DataSize => base.DataSize;
        #endregion
        #region Constructor
        /// <summary>
        ///   <para>Initializes a new instance of <see cref="AlarmDataLog" /> instance.</para>
        /// </summary>
        /// <param name="header">
        ///   <para>The header to use.</para>
        /// </param>
        public AlarmDataLog(AlarmLogHeader header) : base(header) { }

        #endregion
        #region Public Methods
        /// <summary>
        /// <para>
        ///   Tries to get the log records.
        /// </para>
        /// </summary>
        /// <param name="readDataFunc">The read data function.</param>
        /// <param name="timeAdjustment">The time adjustment.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>The error, if any, and the log records.</returns>
        public override (string error, DataLogRecordsCollection logRecords) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, LoadingOperation operation)
        {
            // An empty collection, not null, is the result when the log holds no samples.
            DataLogRecordsCollection logRecords = new DataLogRecordsCollection();
            // With no current samples, no read is issued at all.
            if (Header.CurrentSamplesCount == 0)
                return (null, logRecords);
            (string error, byte[] Payload) = readDataFunc(MemoryOffset + HeaderSize, Math.Min(Math.Min(Header.SamplesCount, Header.CurrentSamplesCount), 40u) * Header.SampleLength, operation);
            // A canceled operation returns null records with no error, which callers can tell
            // apart from an empty log.
            if (operation?.IsCanceled == true)
                return (null, null);
            if (!string.IsNullOrEmpty(error))
                return (error, null);
            // The sample count is the smaller of SamplesCount and CurrentSamplesCount, capped at
            // 40, and must match the count used for the read length so no slice runs past the
            // payload. For example, 100 and 25 with SampleLength 16 give 25 samples and 400 bytes,
            // while 60 and 50 give 40 samples and 640 bytes.
            for (int i = 0; i < Math.Min(Math.Min(Header.SamplesCount, Header.CurrentSamplesCount), 40u); i++)
            {
                // The time stamp is the 32-bit value at byte 4 of each sample, the same field
                // AlarmData.TimeStamp reads.
                uint timeStamp = BitConverter.ToUInt32(Payload, (i * (int)Header.SampleLength) + 4);
                // The sum is computed as a long and then cast to uint, so it keeps only the low 32
                // bits. A result below zero or above the uint range wraps.
                timeStamp = (uint)(timeStamp + timeAdjustment);
                // The adjusted stamp goes into the record, while the payload slice keeps the stamp
                // as read from memory.
                logRecords.Add((uint)i, timeStamp, null, Payload.Slice(i * (int)Header.SampleLength, (int)Header.SampleLength));
            }
            return (null, logRecords);
        }


        /// <summary>
        /// <para>
        ///   Reads the data.
        /// </para>
        /// </summary>
        /// <param name="readDataFunc">The read data function.</param>
        /// <param name="timeAdjustment">The time adjustment.</param>
        /// <param name="cacheTimeStamp">if set to <c>true</c> [cache time stamp].</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="logRecords">The log records.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="operationOffset">The operation offset.</param>
        /// <param name="operationTot">The operation tot.</param>
        /// <returns>System.String.</returns>
        protected override string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation,
            long operationOffset, long operationTot)
        {
            // Datas is replaced as a whole on each call. An empty logRecords leaves it as an empty
            // array.
            Datas = logRecords.Select(r => new AlarmData(r.Payload)).ToArray();
            return null;
        }
        #endregion
        #region Nested Types
        /// <summary>
        /// Class AlarmData
        /// </summary>
        public class AlarmData
        {
            #region Public Properties
            /// <summary>
            /// Gets the identifier.
            /// </summary>
            /// <value>The identifier.</value>
            public uint ID => BitConverter.ToUInt16(Payload, 0);

            /// <summary>
            /// Gets the type of the event.
            /// </summary>
            /// <value>The type of the event.</value>
            public uint EventType => BitConverter.ToUInt16(Payload, 2);

            /// <summary>
            /// Gets the time stamp.
            /// </summary>
            /// <value>The time stamp.</value>
            public DateTime TimeStamp => DateAndTime.MinValue.AddSeconds(BitConverter.ToUInt32(Payload, 4));

            /// <summary>
            /// Gets the first variable.
            /// </summary>
            /// <value>The first variable.</value>
            public byte[] Var1 => Payload.Slice(8, 4);

            /// <summary>
            /// Gets the second variable.
            /// </summary>
            /// <value>The second variable.</value>
            public byte[] Var2 => Payload.Slice(12, 4);
            #endregion
            #region Constructor
            /// <summary>
            /// Initializes a new instance of the <see cref="AlarmData"/> class.
            /// </summary>
            /// <param name="payload">The payload.</param>
            public AlarmData(byte[] payload) { Payload = payload; }
            #endregion
            #region Properties

            /// <summary>
            /// Gets the payload.
            /// </summary>
            /// <value>The payload.</value>
            byte[] Payload { get; }
            #endregion

        }
        #endregion
    }
}
