/*
 * Converts a log payload from the CpcoWeb v2 API into the DeviceLogs model, replacing its Logs
 * array with one CustomDataLog per payload log. Each variable's values are paired by index with
 * the log's timestamps, shifted by an optional delta and turned into seconds; samples older than a
 * given second are dropped. A variable's data kind is looked up by name among the parameters of
 * the current workspace.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.DataLogs;
using static ObvaVex.Commissioning.Mobile.CpcoWeb.CpcoWebApi_v2;
using System;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class DeviceLogsExtensions
    {
        /// <summary>
        /// From the cpco web.
        /// </summary>
        /// <param name="deviceLogs">The device logs.</param>
        /// <param name="deviceUUID">The device uuid.</param>
        /// <param name="data">The data.</param>
        /// <param name="from">From.</param>
        /// <param name="delta">The delta.</param>
        public static void FromCpcoWebV2(this DeviceLogs deviceLogs, ulong deviceUUID, LogsDataPayload data, uint from, TimeSpan? delta)
        {
            deviceLogs.Logs = data.Logs.Select(l =>
            {
                ushort uidTmp;
                // An ID that does not parse as ushort, such as "abc" or "70000", becomes 0; only
                // Kind "Event" maps to Event and anything else to Periodic.
                var id = ushort.TryParse(l.ID, out uidTmp) ? uidTmp : (ushort)0;

                var result = new CustomDataLog(deviceUUID, id, l.Kind == "Event" ? LogKind.Event : LogKind.Periodic, l.Name,
                    l.Variables.Select(v =>
                    {
                        int i = 0;
                        var loggedVariable = new LoggedVariable(v.Name)
                        {
                            DataKind = MobileWorkspace.Current?.Workspace?.Parameters?.FirstOrDefault(p => p.Name == v.Name)?.DataKind ?? DataKind.None,
                            Samples = v.Values.Select(val =>
                            {
                                // Value i takes timestamp i, clamped to the last timestamp: with 3
                                // timestamps and 5 values, values 3 and 4 both use timestamp 2.
                                // The time is converted to UTC and shifted by delta before
                                // becoming seconds.
                                var logSample = new LogSample((uint)DateAndTime.ToSeconds(l.TimeStamps[i < l.TimeStamps.Length ? i : l.TimeStamps.Length - 1].ToUniversalTime().Add(delta ?? new TimeSpan(0))), val);
                                i++;
                                return logSample;
                            }).Where(val => val.TimeStamp >= from).ToArray()
                        };
                        i = 0;
                        return loggedVariable;
                    }));
                return result;
            }).ToArray();
        }
    }
}
