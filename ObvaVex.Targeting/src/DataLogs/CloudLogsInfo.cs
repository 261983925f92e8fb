using System;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>
    /// What the cloud's log queue keeps of a <see cref="DeviceLogs"/> retrieval (written by
    /// <see cref="Utils.LogSerializer.ToJson"/>): the device, the times and the project, and each log's decoded
    /// variables (and alarm records).
    /// </summary>
    public class CloudLogsInfo
    {
        #region Properties

        /// <summary>The device's UUID from its log headers; the default given to the constructor when they hold none that is valid.</summary>
        public ulong DeviceUUID { get; }

        public string DeviceTime { get; }

        public string RetrievingTime { get; }

        public long TimeAdjustment { get; }

        public long TimeStampOffset { get; }

        public string Timezone { get; }

        public string TimeZoneName { get; }

        public ObvaVex.Services.GeolocationPosition Geolocation { get; }

        public Guid ProjectGuid { get; }

        public string ProjectVersion { get; }

        public uint ModelGeometry { get; }

        public CloudLogInfo[] Logs { get; }

        #endregion Properties

        #region Constructors

        public CloudLogsInfo(DeviceLogs deviceLogs, ulong defaultUUID)
        {
            BaseDataLog[] logs = deviceLogs.Logs ?? new BaseDataLog[0];
            ulong uuid = logs.Select(l => l.DeviceUUID).FirstOrDefault(IsValidUUID);
            DeviceUUID = IsValidUUID(uuid) ? uuid : defaultUUID;
            DeviceTime = deviceLogs.DeviceTimeUTC;
            RetrievingTime = deviceLogs.RetrievingTimeUTC;
            TimeAdjustment = deviceLogs.TimeAdjustment;
            TimeStampOffset = deviceLogs.TimeStampOffset;
            Timezone = deviceLogs.Timezone;
            TimeZoneName = deviceLogs.TimeZoneName;
            Geolocation = deviceLogs.Geolocation;
            ProjectGuid = deviceLogs.ProjectGuid;
            ProjectVersion = deviceLogs.ProjectVersion;
            ModelGeometry = deviceLogs.ModelGeometry;
            Logs = logs.Where(l => l != null).Select(l => new CloudLogInfo(l)).ToArray();
        }

        #endregion Constructors

        #region Methods

        private static bool IsValidUUID(ulong uuid) => uuid != 0 && uuid != ulong.MaxValue;

        #endregion Methods

        #region Nested Types

        /// <summary>One log of a <see cref="CloudLogsInfo"/>.</summary>
        public class CloudLogInfo
        {
            public ushort ID { get; }

            public LogKind Kind { get; }

            public string Name { get; }

            public LoggedVariable[] Variables { get; }

            /// <summary>The records of an alarm log; null for the other kinds.</summary>
            public AlarmDataLog.AlarmData[] Alarms { get; }

            public CloudLogInfo(BaseDataLog log)
            {
                ID = log.ID;
                Kind = log.Kind;
                Name = log.Name;
                Variables = log.Variables;
                Alarms = (log as AlarmDataLog)?.Datas;
            }
        }

        #endregion Nested Types
    }
}
