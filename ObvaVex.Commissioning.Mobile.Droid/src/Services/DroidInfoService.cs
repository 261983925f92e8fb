/*
 * Builds two text lists that describe the app and the device. Backup info is written as key=value
 * lines and diagnostic info as Key:Value lines, both read from the app version helpers, Android
 * Build properties and the current UTC time.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidInfoService : IInfoService
    {
        public List<string> GetBackupInfo()
        {
            List<string> info = new List<string>();

            // The first entry is always version=1, a constant that is separate from the app
            // version on the next line.
            info.Add(String.Format("version={0}", 1));
            info.Add("app_version=" + DroidAppVersion.GetVersion());
            info.Add("app_name=" + ApplicationConstants.AppName);
            info.Add("os=Android");
            info.Add("os_version=Android " + Build.VERSION.Release);
            // The timestamp is taken in UTC with the yyMMdd_HHmm pattern: two-digit year, month
            // and day, an underscore, then 24-hour hour and minute.
            info.Add("timestamp=" + DateTime.UtcNow.ToString("yyMMdd_HHmm"));

            return info;
        }

        public List<string> GetDiagnosticInfo()
        {
            List<string> info = new List<string>();

            info.Add(ApplicationConstants.AppName + "_Version:" + DroidAppVersion.GetVersion());
            info.Add($"{ApplicationConstants.AppName}_Build:{DroidAppVersion.GetBuild()}");
            info.Add("Platform:Android");
            info.Add("Device_Product:" + Build.Product);
            info.Add("Device_Model:" + Build.Model);
            info.Add("Device_Id:" + Build.Id);
            info.Add("OS_SDK_INT:" + Build.VERSION.SdkInt);
            info.Add("OS_Version:" + Build.VERSION.Release);
            info.Add("Date: " + DateTime.UtcNow.ToString(DateUtils.DateTimeFormat));
            info.Add("Region: " + DateUtils.RegionName());

            return info;
        }

    }
}
