/*
 * Builds the point lists that the charts draw for one variable, and handles page switching,
 * fullscreen and orientation. GenerateSerie reads IsLiveTrendSelected to choose its source. On the
 * live page it uses the parameter's watch values over the last hour; otherwise it uses
 * LogsForCurrentDevice over the last month. Either way it adds null-valued points that mark window
 * edges and sampling gaps. GetParametersHistory turns the watch values of the parameters named in
 * SelectedDataFilter into log items that share one set of timestamps. The page commands all go
 * through SetSelectedPage, and fullscreen awaits the optional OnWebViewChange callback before
 * calling the orientation and gesture services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Mobile;
using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Any exception makes the method return null, so callers read Source with null-conditional
        /// access. The live branch never returns null. The historical branch always returns at
        /// least one point, because even with no logs it adds a point at the current time.
        /// </summary>
        private List<BaseDataPresentationItem> GenerateSerie(string name, List<string> logNames, bool isAutosample = false)
        {
            try
            {
                #region Live trend
                if (IsLiveTrendSelected)
                {
                    // The name must match exactly; with no match param is null and the watch-value
                    // list starts empty.
                    var param = MobileWorkspace.Current?.ActiveProfile?.Parameters?.FirstOrDefault(p => p.Name?.Equals(name) == true);
                    var values = param?.Watch?.Values?
                        .Where(item => item.Time > DateTime.Now.AddHours(-1))
                        .Select(item => (BaseDataPresentationItem)new WatchValuePresentationItem(item.Time, item.Value, param?.DataKind ?? default(DataKind), UnitOfMeasure.Parse(param?.UoM), (ISAI_VarUoMT?)param?.ISAI_UoM))?.ToList() ?? new List<BaseDataPresentationItem>();

                    // The first point sits exactly one hour ago and carries the last watch value
                    // recorded at or before that moment (null if none). The line therefore starts
                    // at the left edge of the window, not at the first sample inside it.
                    values?.Insert(0, new WatchValuePresentationItem(DateTime.Now.AddHours(-1), param?.Watch?.Values?.Where(item => item.Time <= DateTime.Now.AddHours(-1))?.LastOrDefault()?.Value, param?.DataKind ?? default(DataKind), UnitOfMeasure.Parse(param?.UoM), (ISAI_VarUoMT?)param?.ISAI_UoM));
                    // The parameter's ValueUnion is placed at the current time, and a null point
                    // 30 seconds later extends the time axis slightly past the latest value.
                    values?.Add(new WatchValuePresentationItem(DateTime.Now, param?.ValueUnion, param?.DataKind ?? default(DataKind), UnitOfMeasure.Parse(param?.UoM), (ISAI_VarUoMT?)param?.ISAI_UoM));
                    values?.Add(new WatchValuePresentationItem(DateTime.Now.AddSeconds(30), null, param?.DataKind ?? default(DataKind), UnitOfMeasure.Parse(param?.UoM), (ISAI_VarUoMT?)param?.ISAI_UoM));

                    return values;
                }
                #endregion
                #region Historical Log
                // A log matches when its log name is in logNames, its variable name is the same
                // and its date is within the last month. The list is sorted by date because the
                // gap detection below compares neighbours.
                var valuesLog = LogsForCurrentDevice?
                    .Where(item => logNames.Contains(item.LogName) && item.VarName == name && item.Date > DateTime.Now.AddMonths(-1))
                    .Select(item => (BaseDataPresentationItem)item)
                    .OrderBy(item => item.Date)
                    .ToList() ?? new List<BaseDataPresentationItem>();
                // logInfo uses the same filter, so when it is not null valuesLog holds at least
                // one item and valuesLog[0] below exists.
                var logInfo = LogsForCurrentDevice?.FirstOrDefault(item => logNames.Contains(item.LogName) && item.VarName == name && item.Date > DateTime.Now.AddMonths(-1));

                if (!(logInfo is null))
                {
                    // For LogType 0 with more than two points, a null point is inserted wherever
                    // the spacing between samples changes, which breaks the drawn line there.
                    // Walking i downward from Count - 2 means each insert at i or i + 1 leaves the
                    // items below i in place. Example: dates 0, 10, 20 and 60 s give i = 2 with
                    // delta 10 and deltaNext 40, so a null point at 30 s goes before the 60 s
                    // sample. At i = 1 both gaps are 10 and nothing is added.
                    if (logInfo.LogType == 0 && valuesLog.Count > 2)
                    {
                        for (var i = valuesLog.Count - 2; i > 0; i--)
                        {
                            var delta = valuesLog[i].Date - valuesLog[i - 1].Date;
                            var deltaNext = valuesLog[i + 1].Date - valuesLog[i].Date;

                            if (delta.TotalSeconds < deltaNext.TotalSeconds)
                                valuesLog.Insert(i + 1, new LogItem(valuesLog[i].Date + delta, null, valuesLog[i].DataKind, valuesLog[i].UoM, valuesLog[i].ISAI_UoM));

                            // When the earlier gap is longer, the null point goes inside that gap,
                            // one later-gap step before item i.
                            if (delta.TotalSeconds > deltaNext.TotalSeconds)
                                valuesLog.Insert(i, new LogItem(valuesLog[i].Date - deltaNext, null, valuesLog[i].DataKind, valuesLog[i].UoM, valuesLog[i].ISAI_UoM));
                        }
                    }

                    // Add always a first point
                    valuesLog.Insert(0, new LogItem(valuesLog[0].Date.AddSeconds(-1), null, valuesLog[0].DataKind, valuesLog[0].UoM, valuesLog[0].ISAI_UoM));

                    // Autosample series get a point at DateTime.UtcNow that repeats the latest
                    // sample's value. The inserts above never go past the last index, so the last
                    // item is still the newest log sample.
                    if (isAutosample)
                        // insert now last value of the log
                        valuesLog.Add(new LogItem(DateTime.UtcNow, valuesLog[valuesLog.Count - 1].Value, valuesLog[valuesLog.Count - 1].DataKind, valuesLog[valuesLog.Count - 1].UoM, valuesLog[valuesLog.Count - 1].ISAI_UoM));

                }
                else
                {
                    // Without matching logs the series gets only null points spanning the selected
                    // window, so the chart still shows that time range. An empty or Hour selection
                    // gives one hour; any unlisted text gives only the point at now.
                    if (SelectedTimeWindows == ApplicaStrings.Hour || string.IsNullOrWhiteSpace(SelectedTimeWindows))
                        valuesLog.Add(new LogItem(DateTime.Now.AddHours(-1), null));
                    if (SelectedTimeWindows == ApplicaStrings.Day)
                        valuesLog.Add(new LogItem(DateTime.Now.AddDays(-1), null));
                    if (SelectedTimeWindows == ApplicaStrings.Week)
                        valuesLog.Add(new LogItem(DateTime.Now.AddDays(-7), null));
                    if (SelectedTimeWindows == ApplicaStrings.Month)
                        valuesLog.Add(new LogItem(DateTime.Now.AddMonths(-1), null));
                    valuesLog.Add(new LogItem(DateTime.Now, null));
                }

                return valuesLog;
                #endregion
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A parameter qualifies when its name appears among the Vars values of any association in
        /// SelectedDataFilter and it has at least one watch value; at most seven are taken. Watch
        /// values are grouped by DateAndTime.ToSeconds of their time, and only the last in each
        /// group is kept.
        /// </summary>
        private List<LogItem> GetParametersHistory()
        {
            var app = MobileWorkspace.Current;
            List<LogItem> samples = app.ActiveProfile?.Parameters?
                .Where(p => SelectedDataFilter.DataAssociation.SelectMany(a => a.Vars).Any(item => item.Value == p.Name))
                .Where(p => p.Watch != null && p.Watch.Values != null && p.Watch.Values.Count > 0)
                .Take(7)
                .SelectMany(p => p.Watch.Values.GroupBy(val => DateAndTime.ToSeconds(val.Time)).Select(item => item.Last()).Select(v => new LogItem(v.Time, v.Value, p.DataKind, UnitOfMeasure.Parse(p.UoM), (ISAI_VarUoMT?)p.ISAI_UoM)
                {
                    LogName = CommissioningStrings.Parameters,
                    VarName = p.Name
                }))
                .OrderBy(l => l.Date)
                .ToList() ?? new List<LogItem>();

            // newList starts as a copy of the samples. For every variable and every distinct
            // timestamp it gains a point if that variable has none there, carrying the variable's
            // latest value at or before that time, or null. Example: A at t1 and t3 and B at t2
            // give A a t2 point with its t1 value. B gets a null t1 point and a t3 point with its
            // t2 value. Added points are appended, so the result is not in date order.
            var newList = samples.ToList();
            var varsName = samples.Select(log => log.VarName).Distinct();
            var dates = samples.Select(log => log.Date).Distinct().OrderBy(d => d);
            varsName.ForEach(name =>
            {
                var samplesForVar = samples.Where(log => log.VarName == name).DistinctBy(log => log.Date);
                dates.ForEach(date =>
                {
                    var val = samplesForVar.LastOrDefault(log => log.Date <= date)?.Value;
                    if (!newList.Any(log => log.Date == date && log.VarName == name))
                        newList.Add(new LogItem(date, val, samplesForVar.First().DataKind, samplesForVar.First().UoM, samplesForVar.First().ISAI_UoM)
                        {
                            LogName = CommissioningStrings.Parameters,
                            VarName = name
                        });
                });
            });

            return newList;
        }

        private void RefreshViewMenuItems()
        {
            // The view's OnRefreshMenuItems callback, if one is set, runs on the UI thread.
            DispatcherService.ExecuteOnUiThread(() => OnRefreshMenuItems?.Invoke());
        }

        /// <summary>
        /// The parameterless overloads back the page commands; the others carry a LoadingOperation
        /// from InitializeData, so the page refresh runs inside that operation.
        /// </summary>
        private void ExecuteShowEventsPage() => ExecuteShowEventsPage(null);
        private void ExecuteShowEventsPage(LoadingOperation operation)
        {
            SetSelectedPage(VisualizationType.EVENT, operation);
        }

        private void ExecuteShowPeriodicalPage() => ExecuteShowPeriodicalPage(null);
        private void ExecuteShowPeriodicalPage(LoadingOperation operation)
        {
            SetSelectedPage(VisualizationType.GRAPH, operation);
        }

        private void ExecuteShowLiveTrendPage() => ExecuteShowLiveTrendPage(null);
        private void ExecuteShowLiveTrendPage(LoadingOperation operation)
        {
            SetSelectedPage(VisualizationType.LIVE, operation);
        }

        /// <summary>
        /// The view's OnWebViewChange is awaited first. Then IsFullScreen is set, and the active
        /// page's series list raises a change event so the chart redraws. Landscape is requested on
        /// the UI thread, while the gesture menu is disabled directly on the calling thread.
        /// </summary>
        public async void ExecuteFullscreen()
        {
            if (OnWebViewChange != null)
                await OnWebViewChange();
            IsFullScreen = true;
            if (IsLiveTrendSelected)
                OnPropertyChanged(nameof(LiveSeriesList));
            else if (IsPeriodicalSelected)
                OnPropertyChanged(nameof(LogSeriesList));

            DispatcherService.ExecuteOnUiThread(() =>
            {
                var orientationService = IoC.Instance.Resolve<IOrientationService>();
                orientationService.ChangeOrientation(ScreenOrientationRequest.LandscapeLeft, false);
                orientationService.FullscreenFlag(true);
            });
            IoC.Instance.Resolve<IMobileNavigator>().GestureMenu(false);
        }

        /// <summary>
        /// Portrait is requested and the fullscreen flag cleared only if the display is currently
        /// landscape. The gesture menu is re-enabled in every case, and that call is not queued on
        /// the UI thread.
        /// </summary>
        public void ResetOrientation()
        {
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
            {
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    var orientationService = IoC.Instance.Resolve<IOrientationService>();
                    orientationService.ChangeOrientation(ScreenOrientationRequest.Portrait, true);
                    orientationService.FullscreenFlag(false);
                }
            });
            IoC.Instance.Resolve<IMobileNavigator>().GestureMenu(true);
        }

        /// <summary>
        /// Awaits the view's legend callback when one is set; with none, the tap does nothing.
        /// </summary>
        private async void ExecuteLegendVisibility()
        {
            if (OnLegendButtonTap != null)
                await OnLegendButtonTap();
        }
    }
}
