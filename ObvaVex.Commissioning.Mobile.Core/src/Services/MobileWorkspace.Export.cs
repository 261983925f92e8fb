/*
 * Builds the export reports for the connected device. Two methods render device data into styled
 * HTML tables and hand them to a PDF service. ExportAll gathers a parameter PDF, alarm and log
 * spreadsheets and a device-info file into one zip under the reports folder, then offers it by
 * mail or share. The reports share one file-name scheme: device name, label, application code,
 * version and a timestamp made file-safe. UploadDiagnosticLog writes diagnostic info plus debug
 * lines to a text file and uploads it. The two Red handlers raise connection events, and
 * disconnect first clears stored tokens and any Red auto-connect settings.
 */
using File2CFHelper;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Compression;
using ObvaVex.CloudServices.Extensions.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Tmds.MDns;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Timer = System.Timers.Timer;
using File = System.IO.File;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Renders the visible parameters into an A4 PDF with 10 mm margins and returns whatever
        /// the PDF service returns for the target path. Fonts are embedded as base64 data URIs so
        /// the renderer needs no installed fonts, and every color comes from the resource
        /// dictionary.
        /// </summary>
        public async Task<string> ExportParametersList()
        {
            // Load resources from dictionaries
            IResourcesDictionaryService resources = IoC.Instance.Resolve<IResourcesDictionaryService>();
            // A blank or missing menu title falls back to the nameless-device string, and invalid
            // file-name characters are then stripped from whichever is chosen.
            string deviceName = (MenuTitle?.Invoke() is { } menuTitle && !string.IsNullOrWhiteSpace(menuTitle) ? menuTitle : ApplicaStrings.NamelessDevice).RemoveInvalidCharacters();
            // When the OEM id is valid the OEM machine code goes into the file name, otherwise the
            // base machine code.
            string applicationName = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
            string applicationVersion = Workspace.Info.Version;
            // After invalid characters are stripped, any colon left becomes a dot, so a time part
            // such as 14:05:30 appears as 14.05.30.
            string date = DateTime.Now.ToString(DateUtils.DateTimeFormat).RemoveInvalidCharacters().Replace(':', '.');
            // Spaces anywhere in the joined name become underscores, so a device titled My Pump
            // yields a file starting with My_Pump_.
            string filePath = PathUtils.Combine(PersonalPaths.ReportsFolder,
                $"{deviceName}_{CommissioningStrings.Parameters}_{applicationName}_{applicationVersion}_{date}.pdf".Replace(' ', '_'));
            // The same weight is applied to headings, spans, header cells and first-column cells
            // in the style sheet below.
            string fontWeight = ApplicationUtils.GetFontWeight();
            // Regular and bold font files are read as raw bytes here and base64-encoded inside the
            // @font-face rules below.
            byte[] fontBase64 = IoC.Instance
                .Resolve<IAssetsOrBundleResourcesReader>()
                ?.GetBytes(Application.Current.Resources["FontRegular"].ToString())?.ReadAllBytes();
            byte[] fontBoldBase64 = IoC.Instance
                .Resolve<IAssetsOrBundleResourcesReader>()
                ?.GetBytes(Application.Current.Resources["FontBold"].ToString())?.ReadAllBytes();

            // Set the HTML
            string html = $@"<html>
<head>
    <style type='text/css'>
        @font-face {{font-family: 'Font-Regular'; src: url(data:application/x-font-ttf;charset=utf-8;base64,{Convert.ToBase64String(fontBase64)}) format('truetype');}}
        @font-face {{font-family: 'Font-Bold'; src: url(data:application/x-font-ttf;charset=utf-8;base64,{Convert.ToBase64String(fontBoldBase64)}) format('truetype');}}
        *{{font-family: 'Font-Regular'; color: {resources.Get("Export_TextColor")};}}
        body{{padding: 15pt;background-color: {resources.Get("Export_PrimaryBackgroundColor")};}}
        h1, span{{text-align: left;font-family: 'Font-Bold';font-weight: {fontWeight};}}  
        table{{width:100%; border-spacing: 0; text-align: center; table-layout:fixed;}}
        tr:nth-child(even){{background-color: {resources.Get("Export_SecondaryBackgroundColor")};}}
        th{{border-bottom: solid 2px {resources.Get("Export_PrimaryLineColor")};vertical-align: bottom;}}
        td{{border-bottom: solid 1px {resources.Get("Export_SecondaryLineColor")}; padding-top: 8pt; padding-bottom: 8pt;}}
        th:nth-child(1), th:nth-child(2), td:nth-child(1), td:nth-child(2){{text-align: left;}}
        td:nth-child(1), th{{font-family: 'Font-Bold';font-weight: {fontWeight}; line-break: anywhere;}}
    </style>
</head>
<body>
    <h1>{ApplicaStrings.ParametersStateTitle}</h1>
    <p>{ApplicaStrings.Device}: <span>{BleDeviceName ?? RemoteDeviceName}</span></p>
    <p>{ApplicaStrings.DateTime}: <span>{DateTime.Now.ToString(DateUtils.DateTimeFormat)}</span></p>
    <table>
		<colgroup>
			<col span='1' style='width: 20%; padding-left: 5px;'>
			<col span='1' style='width: 60%; padding-left: 5px;'>
			<col span='1' style='width: 20%; padding-left: 5px;'>
		</colgroup>
        <thead>
            <tr>
                <th>{ApplicaStrings.Parameter}</th>
                <th>{ApplicaStrings.Description}</th>
                <th>{CommissioningStrings.Value}</th>
            </tr>
        </thead>
        <tbody>{string.Join(string.Empty, VisibleParameters.Select(p => $@"<tr>
                <td>{HttpUtility.HtmlEncode(p?.Name ?? "")}</td>
                <td>{HttpUtility.HtmlEncode(p?.Description ?? "")}</td>
                <td>{HttpUtility.HtmlEncode(p?.MultistateValue + (string.IsNullOrWhiteSpace(p?.UoMSymbol) ? "" : " " + p?.UoMSymbol))}</td>
            </tr>")).Replace("'", "'").Replace("16#", "0x")}
        </tbody>
    </table>
</body>
</html>";

            // The returned string goes straight to the caller; ExportAll keeps it only if it names
            // an existing file.
            return await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, filePath, PageSize.IsoA4, PageMargin.CreateInMillimeters(10));
        }

        /// <summary>
        /// Builds a four-column PDF that compares each changed parameter's value in the given
        /// configuration with the device's current value. A current-value cell that differs from
        /// the configuration value is highlighted by swapping text and background colors.
        /// </summary>
        public async Task<string> ExportConfigurationParametersCompare(ObvaVex.Commissioning.BusinessModels.Configuration configuration)
        {
            // Load resources from dictionaries
            IResourcesDictionaryService resources = IoC.Instance.Resolve<IResourcesDictionaryService>();
            string deviceName = (MenuTitle?.Invoke() is { } menuTitle && !string.IsNullOrWhiteSpace(menuTitle) ? menuTitle : ApplicaStrings.NamelessDevice).RemoveInvalidCharacters();
            string applicationName = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
            string applicationVersion = Workspace.Info.Version;
            string date = DateTime.Now.ToString(DateUtils.DateTimeFormat).RemoveInvalidCharacters().Replace(':', '.');
            // The configuration name sits between the device name and the compare title in the
            // file name.
            string filePath = PathUtils.Combine(PersonalPaths.ReportsFolder,
                $"{deviceName}_{configuration.Name}_{ApplicaStrings.ParameterCompareTitle}_{applicationName}_{applicationVersion}_{date}.pdf"
                    .Replace(' ', '_'));
            // A separate compare view model works out the differences for the given configuration;
            // its Changes list feeds the table rows.
            ParametersCompareViewModel viewModel = new ParametersCompareViewModel()
            {
                ShowInChildPage = true,
                CurrentConfiguration = configuration,
            };
            // Must run before Changes is read in the HTML below, since it fills that list for
            // CurrentConfiguration set just above.
            viewModel.UpdateChanges(true);
            string fontWeight = ApplicationUtils.GetFontWeight();
            byte[] fontBase64 = IoC.Instance
                .Resolve<IAssetsOrBundleResourcesReader>()
                ?.GetBytes(Application.Current.Resources["FontRegular"].ToString())?.ReadAllBytes();
            byte[] fontBoldBase64 = IoC.Instance
                .Resolve<IAssetsOrBundleResourcesReader>()
                ?.GetBytes(Application.Current.Resources["FontBold"].ToString())?.ReadAllBytes();

            // Set the HTML
            string html = $@"<html>
    <head>
        <style type='text/css'>
            @font-face {{font-family: 'Font-Regular'; src: url(data:application/x-font-ttf;charset=utf-8;base64,{Convert.ToBase64String(fontBase64)}) format('truetype');}}
            @font-face {{font-family: 'Font-Bold'; src: url(data:application/x-font-ttf;charset=utf-8;base64,{Convert.ToBase64String(fontBoldBase64)}) format('truetype');}}
            *{{font-family: 'Font-Regular';color: {resources.Get("Export_TextColor")};}}
            body{{padding: 15pt;background-color: {resources.Get("Export_PrimaryBackgroundColor")};}}
            h1, span{{text-align: left;font-family: 'Font-Bold';font-weight: {fontWeight};}}  
            table{{width:100%; border-spacing: 0; text-align: center; table-layout:fixed;}}
            tr:nth-child(even){{background-color: {resources.Get("Export_SecondaryBackgroundColor")};}}
            th{{border-bottom: solid 2px {resources.Get("Export_PrimaryLineColor")};vertical-align: bottom;}}
            td{{border-bottom: solid 1px {resources.Get("Export_SecondaryLineColor")}; padding-top: 8pt; padding-bottom: 8pt;}}
            th:nth-child(1), th:nth-child(2), td:nth-child(1), td:nth-child(2){{text-align: left;}}
            td:nth-child(1), th{{font-family: 'Font-Bold';font-weight: {fontWeight}; line-break: anywhere;}}
        </style>
    </head>
    <body>
        <h1>{ApplicaStrings.CompareParameters}</h1>
        <p>{ApplicaStrings.Device}: <span>{BleDeviceName ?? RemoteDeviceName}</span></p>
        <p>{ApplicaStrings.CompareConfiguration}: <span>{configuration?.Name}</span></p>
        <p>{ApplicaStrings.DateTime}: <span>{DateTime.Now.ToString(DateUtils.DateTimeFormat)}</span></p>
        <table>		
            <colgroup>
			    <col span='1' style='width: 20%; padding-left: 5px;'>
			    <col span='1' style='width: 40%; padding-left: 5px;'>
			    <col span='1' style='width: 20%; padding-left: 5px;'>
                <col span='1' style='width: 20%; padding-left: 5px;'>
		    </colgroup>
            <thead>
                <tr>
                    <th>{ApplicaStrings.Parameter}</th>
                    <th>{ApplicaStrings.Description}</th>
                    <th>{CommissioningStrings.ExportConfigTitle}</th>
                    <th>{CommissioningStrings.ExportCurrentTitle}</th>
                </tr>
            </thead>
            <tbody>{string.Join(string.Empty, viewModel.Changes.Select(p => $@"<tr>
                    <td>{HttpUtility.HtmlEncode(p?.Alias ?? "")}</td>
                    <td>{HttpUtility.HtmlEncode(p?.Description ?? "")}</td>
                    <td>{HttpUtility.HtmlEncode(p?.ConfigurationValue + " " + p?.Uom)}</td>
                    <td{(p?.ParameterValue != p?.ConfigurationValue ? $" style = '{HttpUtility.HtmlEncode($"background: {resources.Get("Export_TextColor")};color: {resources.Get("Export_PrimaryBackgroundColor")}")}'" : "")}>{HttpUtility.HtmlEncode(p?.ParameterValue + " " + p?.Uom)}</td>
                </tr>")).Replace("'", "'").Replace("16#", "0x")}
            </tbody>
        </table>
    </body>
</html>";
            // Same PDF settings as the parameter list: ISO A4 with 10 mm margins.
            return await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, filePath, PageSize.IsoA4, PageMargin.CreateInMillimeters(10));
        }

        /// <summary>
        /// Collects the selected report files, zips them and offers the zip for mailing or sharing.
        /// All flags default to true; only when initialFlags is given are they read, either from a
        /// checkbox popup or from the dictionary directly. A key missing from that dictionary turns
        /// its flag off, because TryGetValue sets the out value to false.
        /// </summary>
        public async void ExportAll(bool showDialog, string source, Dictionary<string, bool> initialFlags = null)
        {
            // Stays empty unless the work below yields no file or no zip path; it decides between
            // the share popup and the error message.
            string error = string.Empty;
            // position takes the value ExportDeviceInfo reports and is sent to analytics
            // afterwards; it stays false when info is not exported.
            bool exportParametersList = true, exportActiveAlarms = true, exportHistoryAlarms = true, exportLogs = true, exportInfo = true, position = false;
            if (initialFlags != null)
            {
                Dictionary<string, bool> values = null;
                if (showDialog)
                {
                    // A null result means the popup was dismissed, which ends the export with no
                    // message.
                    values = await IoC.Instance.Resolve<IPopupService>().RequestMultipleCheckbox(null, ApplicaStrings.ExportOptions, initialFlags);
                }
                else
                {
                    values = initialFlags;
                }
                if (values is null)
                {
                    return;
                }
                // Keys are localized resource strings, so the caller must build the dictionary
                // with the same strings.
                values.TryGetValue(ApplicaStrings.ParameterList, out exportParametersList);
                values.TryGetValue(ApplicaStrings.ActiveAlarms, out exportActiveAlarms);
                values.TryGetValue(ApplicaStrings.AlarmHistory, out exportHistoryAlarms);
                values.TryGetValue(CommissioningStrings.Logs, out exportLogs);
                values.TryGetValue(ApplicaStrings.Info, out exportInfo);
                // With nothing selected there is nothing to do, and no message is shown.
                if (!exportParametersList && !exportActiveAlarms && !exportHistoryAlarms && !exportLogs && !exportInfo)
                {
                    return;
                }
            }

            // Every report except device info reads monitored data, so these wait for the first
            // monitoring pass. Until it completes, a warning shows for 2000 ms and the export
            // stops.
            if ((exportParametersList || exportActiveAlarms || exportHistoryAlarms || exportLogs) && !Current.FirstMonitoringCompleted)
            {
                _ = DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Warning), 2000);
                return;
            }
            string zipFilePath = null;

            // Here spaces in the fallback name become underscores, because the alarm and log file
            // names below get no space replacement of their own.
            string deviceName = (MenuTitle?.Invoke() is { } menuTitle && !string.IsNullOrWhiteSpace(menuTitle) ? menuTitle : ApplicaStrings.NamelessDevice.Replace(' ', '_')).RemoveInvalidCharacters();
            string applicationName = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
            // Version may be null here, which leaves an empty segment in the file names.
            string applicationVersion = Workspace.Info?.Version;
            string date = DateTime.Now.ToString(DateUtils.DateTimeFormat).RemoveInvalidCharacters().Replace(':', '.');
            // This operation is passed to the history and log readers so they update the same
            // loading dialog.
            LoadingOperation operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Export);
            await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                string fileName = null;
                List<string> results = new List<string>();
                // Alarm and log files use the extension stored in the registry, with xlsx when
                // none is stored.
                RegistryService.TryGetValue("LogMgmtExtension", out string logExtension, "xlsx");
                if (exportParametersList)
                {
                    // Its PDF path, or null, is added now and filtered by existence before
                    // zipping.
                    results.Add(await this.ExportParametersList());
                }
                if (exportActiveAlarms)
                {
                    fileName = $"{deviceName}_{ApplicaStrings.ActiveAlarms.Replace(' ', '_')}_{applicationName}_{applicationVersion}_{date}.{logExtension}";
                    string filePath = Path.Combine(PersonalPaths.ReportsFolder, fileName);
                    // Creates the reports folder if needed before a file is written there.
                    Directory.CreateDirectory(PersonalPaths.ReportsFolder);
                    // Active alarms are exported only when some workspace parameter carries the
                    // alarm attribute; otherwise no file is added.
                    if (Workspace.Parameters.Any(p => p.HasAttribute(ParameterAttributes.Alarm)))
                    {
                        var alarms = await LoadAlarmsDataActive();
                        CreateAlarmsCSV(alarms, filePath, false);
                        results.Add(filePath);
                    }
                }
                if (exportHistoryAlarms)
                {
                    fileName = $"{deviceName}_{ApplicaStrings.AlarmHistory.Replace(' ', '_')}_{applicationName}_{applicationVersion}_{date}.{logExtension}";
                    string filePath = Path.Combine(PersonalPaths.ReportsFolder, fileName);
                    Directory.CreateDirectory(PersonalPaths.ReportsFolder);
                    // Alarm history is read only over RED or TERA connections; other connection
                    // types add no file.
                    if (ConnectionType == ConnectionType.RED || ConnectionType == ConnectionType.TERA)
                    {
                        List<AlarmInfoModel> alarms = await GetDeviceAlarms_HistoryProfibus(operation);
                        CreateAlarmsCSV(alarms, filePath, true);
                        results.Add(filePath);
                    }
                }
                if (exportLogs)
                {
                    // Logs are first pulled from the device, then read back by the device serial
                    // number; a null result adds no log file.
                    await RetrieveLogsFromDevice(operation, true);
                    var logs = await RetrieveStoredLogsForDeviceAsync(DeviceInfo?.SerialNumber);
                    if (logs != null)
                    {
                        fileName = $"{deviceName}_{CommissioningStrings.Logs.Replace(' ', '_')}_{applicationName}_{applicationVersion}_{date}.{logExtension}";
                        string filePath = Path.Combine(PersonalPaths.ReportsFolder, fileName);
                        Directory.CreateDirectory(PersonalPaths.ReportsFolder);
                        GenerateLogsFile(filePath, logs);
                        results.Add(filePath);
                    }
                }
                if (exportInfo)
                {
                    // A fresh InfoViewModel supplies the info entries that ExportDeviceInfo
                    // writes.
                    ObservableCollection<InfoViewModel.InfoAdapter> deviceInfo = new InfoViewModel()?.DeviceInfos;
                    var (deviceInfoFile, deviceInfoPosition) = await ExportDeviceInfo(deviceInfo);
                    position = deviceInfoPosition;
                    results.Add(deviceInfoFile);
                }
                // Drops blank entries and paths that do not exist, so a failed sub-export just
                // leaves its file out of the zip.
                results = results.Where(r => !string.IsNullOrWhiteSpace(r) && File.Exists(r)).ToList();
                // The zip name carries no report label, for example Pump_X1_2.0_date.zip.
                zipFilePath = PathUtils.Combine(PersonalPaths.ReportsFolder, $"{deviceName}_{applicationName}_{applicationVersion}_{date}.zip");
                // Zero remaining files gives the no-exportable-files error instead of an empty
                // archive.
                if (results.Count() > 0)
                {
                    // Disposing the stream completes the archive before its source files are
                    // deleted.
                    using (var zipStream = new ZipOutputStream(File.Create(zipFilePath)))
                    {
                        foreach (var file in results)
                            ZipUtils.CompressFile(zipStream, file, 0, 0);
                    }
                    // The source files are removed once zipped, leaving only the archive in the
                    // reports folder.
                    results.ForEach(f => FileUtils.DeleteSafe(f));
                }
                else
                {
                    error = ApplicaStrings.NoExportableFiles;
                }
            });

            // Analytics are sent after the loading operation whatever its outcome; the service may
            // not be registered, hence the null checks.
            IFirebaseAnalyticsService firebaseAnalytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
            firebaseAnalytics?.PutString("pribero_ExportAll_position", position.ToString());
            firebaseAnalytics?.PutString("pribero_ExportAll_source", source);
            firebaseAnalytics?.LogEvent("Action_ExportAll");
            // zipFilePath is assigned only inside the operation body, so it stays null if that
            // body did not reach the assignment.
            if (string.IsNullOrWhiteSpace(zipFilePath))
            {
                error = ApplicaStrings.UnknownError;
            }

            if (string.IsNullOrWhiteSpace(error))
            {
                // The share popup opens after a 500 ms delay.
                await TaskUtils.DoActionDelayed(500, async () =>
                {
                    var selection = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
                    // A dismissed popup ends the export without further action.
                    if (selection is null)
                    {
                        return;
                    }
                    switch (selection?.Item2)
                    {
                        case ExportType.SendEmail:
                            // Default recipients come from the registry as one comma-separated
                            // string, split into separate To entries; when none is stored the
                            // string is empty.
                            RegistryService.TryGetValue("LogExportDefaultMail", out string email, String.Empty);
                            string subject = ApplicaStrings.DataExportMailSubject + " " + deviceName + " [" + applicationName + " v" + applicationVersion + "]";
                            this.SendAttachmentsViaMail(subject, new string[] { zipFilePath }, to: email?.Split(','));
                            break;
                        // Sharing casts the resolved dialog service to the mobile implementation
                        // to reach SaveFile.
                        case ExportType.ShareWith:
                            (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new string[] { zipFilePath });
                            break;
                        default:
                            return;
                    }
                }, nameof(ExportAll));
            }
            else
            {
                // Shows the collected error, either no exportable files or unknown error when no
                // zip path was set.
                await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, ApplicaStrings.Error, DialogMessageType.Error));
            }
        }

        /// <summary>
        /// Writes diagnostic info, a newline and the debug log lines in reverse of their stored
        /// order to a dated text file, then uploads it under diagnostic-logs. On success it shows a
        /// notice and deletes the local copy. Any exception is caught and ignored, so a failure
        /// shows no message.
        /// </summary>
        public async Task UploadDiagnosticLog(IFirebasePerformanceService firebasePerformance = null)
        {
            try
            {
                if (!Directory.Exists(CommissioningConstants.DiagnosticLogsDir))
                {
                    Directory.CreateDirectory(CommissioningConstants.DiagnosticLogsDir);
                }
                string devicePlatform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
                string deviceName = MenuTitle?.Invoke() is { } menuTitle && !string.IsNullOrWhiteSpace(menuTitle) ? menuTitle : ApplicaStrings.NamelessDevice;
                string date = DateTime.Now.ToString(DateUtils.DateTimeFormat).RemoveInvalidCharacters().Replace(':', '.');
                // The file name is made of platform, app name, assembly version and timestamp,
                // with spaces turned into underscores.
                string fileName = PathUtils.Combine(CommissioningConstants.DiagnosticLogsDir,
                    $"{devicePlatform}_{ApplicationConstants.AppName}_{IoC.Instance.Resolve<IPlatformService>().AssemblyVersion}_{date}.txt".Replace(' ', '_'));
                
                var lines = IoC.Instance.Resolve<IInfoService>()?.GetDiagnosticInfo();
                lines.Add(Environment.NewLine);
                List<string> debugLogs = DebugLogsUtils.DiagnosticList;
                debugLogs.Reverse();
                lines.AddRange(debugLogs);
                File.WriteAllLines(fileName, lines);

                // The remote path keeps only the file name under diagnostic-logs; the local file
                // is kept unless the upload reports success.
                if (await ApplicationUtils.TryUploadFile(fileName, PathUtils.Combine("diagnostic-logs", Path.GetFileName(fileName)), firebasePerformance))
                {
                    // The notice is not awaited; it shows for 2000 ms while the local file is
                    // deleted.
                    IoC.Instance.Resolve<IPopupService>().ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.DiagnosticUploadMessage, DialogMessageType.Warning), 2000).ConfigureAwait(false);
                    FileUtils.DeleteSafe(fileName);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Raises RedConnected, passing EventArgs.Empty when no arguments are given.
        /// </summary>
        public void OnRedConnected(object sender = null, EventArgs e = null)
        {
            RedConnected?.Invoke(sender, e ?? EventArgs.Empty);
        }

        /// <summary>
        /// Clears the stored Red auth and refresh tokens, and drops the auto-connect settings only
        /// when they point at a RED connection. It then raises RedDisconnected.
        /// </summary>
        public void OnRedDisconnected(object sender = null, EventArgs e = null)
        {
            RegistryService.Remove("RedAuthToken");
            RegistryService.Remove("RedRefreshToken");

            // A missing key reads as NONE, so the auto-connect entries stay.
            RegistryService.TryGetValue("AutoConnectType", out ConnectionType autoConnectType, ConnectionType.NONE);
            if (autoConnectType == ConnectionType.RED)
            {
                RegistryService.Remove("AutoConnectType");
                RegistryService.Remove("AutoConnectDevice");
                RegistryService.Remove("AutoConnectDeviceName");
            }

            RedDisconnected?.Invoke(sender, e ?? EventArgs.Empty);
        }
    }
}
