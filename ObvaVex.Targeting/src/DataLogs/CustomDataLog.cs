/*
 * Represents a log built in code from an identity, name and variable list rather than parsed from
 * device memory; it passes a null header to the base, so DeviceUUID, ID and Kind come from its own
 * fields instead of Header.
 */
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;
using System.Collections.Generic;

namespace ObvaVex.Targeting.DataLogs
{
    public class CustomDataLog : DataLog<ObvaVex.Targeting.DataLogs.Headers.CustomLogHeader>
    {
        #region Properties

        public override ulong DeviceUUID
        {
            get => deviceUUID;
        }

        public override ushort ID
        {
            get => id;
        }

        public override LogKind Kind
        {
            get => kind;
        }

        #endregion Properties

        #region Fields

        private ulong deviceUUID;
        private ushort id;
        private LogKind kind;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Replaces any existing variables with the given sequence, in that sequence's order.
        /// </summary>
        public CustomDataLog(ulong deviceUUID, ushort id, LogKind kind, string name, IEnumerable<LoggedVariable> variables) : base(null)
        {
            this.deviceUUID = deviceUUID;
            this.id = id;
            this.kind = kind;
            this.Name = name;
            this.variables.Clear();
            this.variables.AddRange(variables);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Reads nothing from the device and returns null, which callers treat as no error.
        /// </summary>
        protected override string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot)
        {
            return null;
        }

        #endregion Methods
    }
}
