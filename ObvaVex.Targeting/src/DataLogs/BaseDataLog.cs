/*
 * Defines the common shape of a device log: sizes that locate it in device memory, identity, the
 * JSON-visible name and variables, and the three operations that read its record map and samples.
 * The variable list is filled by AddOrUpdateVariable and later walked in list order when a sample
 * is split into per-variable bit ranges, so insertion order matters.
 */
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs
{
    [JsonObject(ItemTypeNameHandling = TypeNameHandling.None)]
    public abstract class BaseDataLog
    {
        #region Properties

        [JsonIgnore]
        public abstract uint DataSize { get; }

        public abstract ulong DeviceUUID { get; }

        [JsonIgnore]
        public abstract uint HeaderSize { get; }

        public abstract ushort ID { get; }

        public abstract LogKind Kind { get; }

        [JsonIgnore]
        public uint MemoryOffset { get; set; }

        public string Name { get; set; }

        [JsonIgnore]
        public abstract uint SampleSize { get; }

        /// <summary>
        /// Total bytes the log occupies in device memory; DeviceLogs adds it to a log's start
        /// offset to find where the next log begins.
        /// </summary>
        [JsonIgnore]
        public uint Size
        {
            get => HeaderSize + DataSize;
        }

        /// <summary>
        /// Returns a new array on each call, so changing the array does not change the log, but the
        /// LoggedVariable objects inside are the stored ones.
        /// </summary>
        public LoggedVariable[] Variables { get => variables.ToArray(); }

        [JsonIgnore]
        public abstract string RegistryKey { get; }

        #endregion Properties

        #region Fields

        protected readonly List<LoggedVariable> variables = new List<LoggedVariable>();

        #endregion Fields

        #region Constructors

        public BaseDataLog()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Matches by exact name. A new name is appended at the end of the list. An existing one
        /// keeps its position, and only its kind, bit offset, factor and increment are overwritten.
        /// </summary>
        public void AddOrUpdateVariable(string name, DataKind dataKind, uint bitOffset,  double factor = 1, int increment = 0)
        {
            LoggedVariable variable = Variables.FirstOrDefault(item => item.Name.Equals(name));
            if (variable == null)
            {
                variable = new LoggedVariable(name);
                variables.Add(variable);
            }
            variable.DataKind = dataKind;
            variable.BitOffset = bitOffset;
            variable.Factor = factor;
            variable.Increment = increment;
        }

        public abstract bool TryCheckForUpdates(ReadLogData readDataFunc, long timeAdjustment, LoadingOperation operation, out string error);

        public abstract string UpdateData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot);

        public abstract (string error, DataLogRecordsCollection logRecords) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, LoadingOperation operation);

        #endregion Methods
    }
}
