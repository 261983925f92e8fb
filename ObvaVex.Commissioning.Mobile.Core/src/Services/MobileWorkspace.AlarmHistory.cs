/*
 * Builds a device's alarm history as start/end intervals, newest first. A CPCO web API v2
 * connection is read with one HTTP request. Any other connection merges up to three local sources:
 * workspace alarm records, the data log described by LegacyAlarmsName, and the data log described
 * by CurrentCommissioningInfo.AlarmsOS. Each source is grouped by alarm code and replayed in
 * ascending time into FindIfExistingOnListAndUpdateIt, so the order inside each group decides how
 * On and Off events pair up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Targeting.Services;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        public async Task<List<ViewModels.DataModel.AlarmInfoModel>> GetDeviceAlarms_HistoryProfibus(LoadingOperation operation)
        {
            List<ViewModels.DataModel.AlarmInfoModel> result = new List<ViewModels.DataModel.AlarmInfoModel>();

            #region "Históricos Alarmes CPCO WebApi v2.X"
            if (ConnectedDeviceType == DeviceType.CPCO_WEB_API_V2) //Verifica se a conexão é via cpco web
            {
                // The IP is passed only when HttpManager is a CpcoWebManager_v2; otherwise the
                // request gets null.
                using (HttpResponseMessage response = await CpcoWebApi_v2.PostHistoryAlarms((HttpManager as CpcoWeb.CpcoWebManager_v2)?.ip)) //Faz o pedido para o controlador
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        CpcoWebApi_v2.CpcoV2_Response<CpcoWebApi_v2.AlarmHistoryPayload> cpcoResponse =
                            JsonConvert.DeserializeObject<CpcoWebApi_v2.CpcoV2_Response<CpcoWebApi_v2.AlarmHistoryPayload>>(await response.Content.ReadAsStringAsync());

                        // A missing or zero error code counts as success; a non-OK status, an
                        // error code or no alarm list leaves the result empty.
                        if ((cpcoResponse.error == null || cpcoResponse.error == 0) && cpcoResponse.payload?.alarms != null)
                        {
                            // Each group is re-sorted ascending so an On comes before its Off;
                            // with null name and description, entries are named by their numeric
                            // id and have an empty description.
                            cpcoResponse.payload.alarms.OrderByDescending(a => a.timestamp)
                                .GroupBy(a => a.id).ToList().ForEach(codeGroup =>
                                codeGroup.OrderBy(a => a.timestamp).ToList().ForEach(alarm =>
                                FindIfExistingOnListAndUpdateIt(result, alarm.status == 0 ? AlarmStatus.Off : AlarmStatus.On, alarm.timestamp, codeGroup.Key.ToString(), null, null)));
                        }
                    }                
                }
            }
            #endregion
            else
            {
                //Retorna os históricos de alarmes da estrutura syteria
                if (Workspace.Alarms?.Count > 0)
                {
                    List<ParamNameCode> associations = GetAlarmsParameterAssociationList();
                    GetAlarmsHistory().GroupBy(a => a.Code.Value).ToList().ForEach(codeGroup =>
                    {
                        /*Verifica na lista de paramName a descrição do alarme*/
                        ParamNameCode pnc = associations.Find(item => item.ParamCode.Value == codeGroup.Key);
                        // Without an associated parameter, the name falls back to the alarm code,
                        // and the description to the code's own description, then to empty.
                        string name = pnc?.ParamName?.Name ?? codeGroup.Key;
                        // The DATE value is a count of seconds added to DateAndTime.MinValue and
                        // shown in local time; without a uint DATE the time is null, and an On
                        // with a null start can never be closed.
                        string description = pnc?.ParamName?.Description ?? codeGroup.First().Code.Description ?? string.Empty;

                        //Percorre a lista de alarmes
                        codeGroup.OrderBy(a => a.TimeStamp.Value).ToList().ForEach(alarm =>
                            FindIfExistingOnListAndUpdateIt(result, (AlarmStatus)(short)alarm.Status.ValueUnion.Value.INT, alarm.TimeStamp.ValueUnion?.DATE is uint date ? DateAndTime.MinValue.AddSeconds(date).ToLocalTime() : (DateTime?)null, codeGroup.Key, name, description));
                    });
                }

                //Retorna os históricos de alarmes do DataLog (IEDsUR)
                if (LegacyAlarmsName?.Count > 0)
                {
                    var DeviceAlarms = RetrieveLegacyAlarmsHistory(operation);
                    DeviceAlarms?.Datas?.GroupBy(a => a.ID)?.ToList()?.ForEach(codeGroup =>
                    {
                        // Events with equal timestamps are ordered by EventType, so an Off (0) is
                        // handled before a positive EventType at the same instant.
                        codeGroup.OrderBy(a => a.TimeStamp).ThenBy(alarm => alarm.EventType).ToList().ForEach(Alarm =>
                        {
                            string alarmName = string.Empty; ;
                            // The empty name is not null, so AlarmName stays empty instead of
                            // taking the id; the description is the translated LegacyAlarmsName
                            // label, or empty for an unknown id.
                            FindIfExistingOnListAndUpdateIt(result, Alarm.EventType == 0 ? AlarmStatus.Off : AlarmStatus.On, Alarm.TimeStamp.ToLocalTime(), Alarm.ID.ToString(), string.Empty, LegacyAlarmsName.TryGetValue(Alarm.ID.ToString(), out alarmName) ? ActiveLanguage?.GetValue(alarmName) : string.Empty);
                        });
                    });
                }

                //Retorna os históricos de alarmes do DataLog (OS)
                if (CurrentCommissioningInfo?.AlarmsOS?.Length > 0)
                {
                    var DeviceAlarms = RetrieveLegacyAlarmsHistory(operation);
                    DeviceAlarms?.Datas?.GroupBy(a => a.ID)?.ToList()?.ForEach(codeGroup =>
                    {
                        codeGroup.OrderBy(a => a.TimeStamp).ThenBy(alarm => alarm.EventType).ToList().ForEach(Alarm =>
                        {
                            var alarmInfo = CurrentCommissioningInfo.AlarmsOS.FirstOrDefault(a => a.Id == Alarm.ID);

                            // Name and translated description come from the AlarmsOS entry with
                            // the same Id; an unknown Id gets both empty.
                            FindIfExistingOnListAndUpdateIt(result, Alarm.EventType == 0 ? AlarmStatus.Off : AlarmStatus.On, Alarm.TimeStamp.ToLocalTime(), Alarm.ID.ToString(),
                                alarmInfo?.Name ?? string.Empty, alarmInfo?.Name != null ? ActiveLanguage?.GetValue(alarmInfo.Name) : string.Empty);
                        });
                    });
                }
            }

            // Entries with a null start sort last, as null compares lowest.
            return result.OrderByDescending(a => a.DateTimeStart).ToList();
        }
    }
}
