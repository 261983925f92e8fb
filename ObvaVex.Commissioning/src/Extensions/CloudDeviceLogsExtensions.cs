namespace ObvaVex.Commissioning.Extensions {
    using ObvaVex.Commissioning.DataModels;
    using ObvaVex.Targeting;
    using ObvaVex.Targeting.DataLogs;
    using ObvaVex.Targeting.DataLogs.Utils;
    using ObvaVex.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// DeviceLogs extensions.
    /// </summary>
    public static class CloudDeviceLogsExtensions {

        /// <summary>
        /// Caches the device logs in the log queue for the cloud.
        /// </summary>
        /// <param name="deviceLogs">Device logs object</param>
        /// <param name="commissioningInfo">Application commissioning information.</param>
        /// <param name="customPath">Optional custom path to cache the logs. If null, will use LogQueue directory.</param>
        /// <param name="defaultUUID">Default UUID to use in case the original was invalid.</param>
        /// <param name="name">The device name.</param>
        public static void CacheCloudLogsInfo(this DeviceLogs deviceLogs, CommissioningInfo commissioningInfo,
            IEnumerable<LanguageData> languageDatas, string customPath = null, ulong defaultUUID = 0, string name = null) {
            CacheCloudLogsInfo(deviceLogs, commissioningInfo,
                new InternationalizationData() { Languages = languageDatas == null ? null : languageDatas.ToArray() },
                customPath, defaultUUID, name);
        }

        /// <summary>
        /// Caches the device logs in the log queue for the cloud.
        /// </summary>
        /// <param name="deviceLogs">Device logs object</param>
        /// <param name="commissioningInfo">Application commissioning information.</param>
        /// <param name="customPath">Optional custom path to cache the logs. If null, will use LogQueue directory.</param>
        /// <param name="defaultUUID">Default UUID to use in case the original was invalid.</param>
        /// <param name="name">The device name.</param>
        public static void CacheCloudLogsInfo(this DeviceLogs deviceLogs, CommissioningInfo commissioningInfo,
            InternationalizationData internationalizationData, string customPath = null, ulong defaultUUID = 0, string name = null) {
            //Cache the device logs to the JSON file.
            CloudLogsInfo logs = new CloudLogsInfo(deviceLogs, defaultUUID);
            string logQueuePath = PathUtils.Combine(customPath == null ? CommissioningConstants.LogQueueDirectory : PathUtils.Combine(CommissioningConstants.ApplicationDataDir, customPath));
            DirectoryUtils.CreateDirIfNeeded(logQueuePath);
            string basePath = PathUtils.Combine(logQueuePath, $"{DateTime.UtcNow.ToString("yyyy-MM-dd-HH_mm_ss.fff")}_0x{logs.DeviceUUID:X16}");
            string jsonPath = basePath + ".json";
            LogSerializer.ToJson(logs, jsonPath, false);
            string csPath = basePath + ".stc";
            commissioningInfo?.Save(csPath);
            string i18nPath = basePath + ".sti18n";
            internationalizationData?.Save(i18nPath);

            string iniPath = basePath + ".ini";
            INIFile iniFile = new INIFile(null) { Encoding = Encoding.UTF8 };
            iniFile.Add("HEADER");
            iniFile.Add("HEADER", "DeviceUUID", $"{logs.DeviceUUID:X16}");
            iniFile.Add("HEADER", "ProjectGUID", commissioningInfo?.Info.Guid.ToString());
            iniFile.Add("HEADER", "ProjectCRC", commissioningInfo?.Info.Crc.ToString());
            iniFile.Add("HEADER", "DeviceName", name);
            iniFile.Save(iniPath);

        }

    }
}
