// Stand-in for the info service on Android (DroidInfoService): the same lines, with this machine's OS in place of
// the phone's build properties.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;

namespace AndroidHost.Services
{
    /// <summary>
    /// Describes the app and the device for backups and diagnostics.
    /// </summary>
    public class HostInfoService : IInfoService
    {
        public List<string> GetBackupInfo()
        {
            List<string> info = new List<string>();

            info.Add(String.Format("version={0}", 1));
            info.Add("app_version=" + BraneTorHead.AppVersion);
            info.Add("app_name=" + ApplicationConstants.AppName);
            info.Add("os=" + BraneTorHead.PlatformName);
            info.Add("os_version=" + RuntimeInformation.OSDescription);
            info.Add("timestamp=" + DateTime.UtcNow.ToString("yyMMdd_HHmm"));

            return info;
        }

        public List<string> GetDiagnosticInfo()
        {
            List<string> info = new List<string>();

            info.Add(ApplicationConstants.AppName + "_Version:" + BraneTorHead.AppVersion);
            info.Add($"{ApplicationConstants.AppName}_Build:{BraneTorHead.AppBuild}");
            info.Add("Platform:" + BraneTorHead.PlatformName);
            info.Add("Device_Product:" + RuntimeInformation.OSArchitecture);
            info.Add("Device_Model:" + Environment.MachineName);
            info.Add("Device_Id:" + Environment.MachineName);
            // OS_SDK_INT holds the .NET runtime version of this process, where Android's SDK_INT
            // is an integer API level.
            info.Add("OS_SDK_INT:" + Environment.Version);
            info.Add("OS_Version:" + RuntimeInformation.OSDescription);
            info.Add("Date: " + DateTime.UtcNow.ToString(DateUtils.DateTimeFormat));
            info.Add("Region: " + DateUtils.RegionName());

            return info;
        }
    }
}
