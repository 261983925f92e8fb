/*
 * Builds an info page with two tabs, application info and device info, each a list of name/value
 * rows filled once in the constructor from the current workspace and from resolved platform
 * services. Every row goes through AddInfo, which drops rows that have a blank name, or a blank
 * value and no click action, so each list shows only what is known. While the page is shown, a
 * background loop keeps the device date row up to date. Initialize starts that loop, and
 * Initialize or Release stops it through a shared counter. Commands switch tabs, export the device
 * rows, export everything, or upload a diagnostic log.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Timers;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Services;
using System.Globalization;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using Xamarin.Forms;
using ObvaVex.Modbus;
using ObvaVex.Targeting;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Components.Resources;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.IoC;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Utils;
using ObvaVex.Components.Commands;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.ViewModels;
using ObvaVex.Commissioning.Resources;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class InfoViewModel : BaseMobileNavigableViewModel
    {
        ICommand cmdChangePage;
        ICommand cmdExportInfos;
        ICommand cmdExportAll;
        ICommand cmdExportDiagnostic;
        /// <summary>
        /// Loop built in the constructor so it can capture the device date row. Each Initialize
        /// starts a fresh run of it.
        /// </summary>
        private readonly Func<Task> readDeviceDate;
        /// <summary>
        /// Generation counter for the date loop: a run captures it on start and stops once
        /// Initialize or Release bumps it. It is volatile so the background loop sees the change.
        /// </summary>
        private volatile int deviceDateReadings;
        /// <summary>
        /// One row in either list. Value raises a change notification through SetProperty, which
        /// lets the date row refresh on screen. The other display properties are set only at
        /// construction.
        /// </summary>
        public class InfoAdapter : BaseViewModel
        {
            string value;
            public string Name { get; }
            public string Value
            {
                get
                {
                    return value;
                }
                set
                {
                    SetProperty(ref this.value, value);
                }
            }
            public string Image { get; }
            public bool ShowImage => !string.IsNullOrWhiteSpace(Image);
            public string url { get; set; }
            public Action OnClick { get; }
            public Dictionary<string, Action<object>> MenuActions { get; }
            public bool ShowMenu => MenuActions.Count > 0;
            public bool IsEnabled { get; set; }
            public bool ShowArrow { get; set; }
            public InfoAdapter(string name, string value, Action onClick, List<(Func<string> title, Action<object> action)?> menuActions, string image = null, bool showArrow = false, bool isEnabled = false)
            {
                Name = name;
                Value = value;
                Image = image;
                OnClick = onClick;
                // Titles are evaluated once here to become the keys, and a null entry or null
                // title gives the empty-string key. ToDictionary throws if two entries end up with
                // the same key. A null list gives an empty dictionary, so ShowMenu is false.
                MenuActions = menuActions?.ToDictionary(item => item?.title == null ? string.Empty : item?.title.Invoke(), item => item?.action) ?? new Dictionary<string, Action<object>>();
                ShowArrow = showArrow;
                IsEnabled = isEnabled;
            }
        }
        public int PageIndex { get; set; }
        /// <summary>
        /// Fixed tab indices: 0 is the application tab and 1 is the device tab. OnChangePage
        /// compares PageIndex against them.
        /// </summary>
        public int AppPageIndex => 0;
        public int DevicePageIndex => 1;
        public bool IsDeviceInfoVisible => DeviceInfos.Count > 0;
        public bool IsApplicaInfoSelected => PageIndex == AppPageIndex;
        public bool IsDeviceInfoSelected => PageIndex == DevicePageIndex;
        private DateTime? DeviceDateTime { get; set; } 
        /// <summary>
        /// Each command is created on its first read and then reused.
        /// </summary>
        public ICommand ChangePage => cmdChangePage ?? (cmdChangePage = new DelegateCommand<int>(OnChangePage));
        public ICommand ExportInfos => cmdExportInfos ?? (cmdExportInfos = new DelegateCommand(OnExportInfos));
        public ICommand ExportAll => cmdExportAll ?? (cmdExportAll = new DelegateCommand(OnExportAll));
        public ICommand ExportDiagnostic => cmdExportDiagnostic ?? (cmdExportDiagnostic = new DelegateCommand(OnExportDiagnostic));
        public ObservableCollection<InfoAdapter> ApplicaInfos { get; set; } = new ObservableCollection<InfoAdapter>();
        public ObservableCollection<InfoAdapter> DeviceInfos { get; set; } = new ObservableCollection<InfoAdapter>();
        public InfoViewModel()
        {
            // Rows appear in the order added. The three name sources share one label, and each
            // shows only if its own value is non-blank.
            AddDeviceInfo(ApplicaStrings.Plant, MobileWorkspace.Current.RemotePlantName);
            AddDeviceInfo(ApplicaStrings.Name, MobileWorkspace.Current.RemoteDeviceName);
            AddDeviceInfo(ApplicaStrings.Name, MobileWorkspace.Current.PgdxDeviceName);
            AddDeviceInfo(ApplicaStrings.Name, MobileWorkspace.Current.BleDeviceName);
            AddDeviceInfo(ApplicaStrings.SerialNumberAcu, MobileWorkspace.Current.DeviceInfo?.SerialNumber);
            AddDeviceInfo(ApplicaStrings.OemField + " 1", MobileWorkspace.Current.TargetOemInfo.OemField1);
            AddDeviceInfo(ApplicaStrings.OemField + " 2", MobileWorkspace.Current.TargetOemInfo.OemField2);
            AddDeviceInfo(ApplicaStrings.OemField + " 3", MobileWorkspace.Current.TargetOemInfo.OemField3);
            AddDeviceInfo(ApplicaStrings.BootVersion, MobileWorkspace.Current.DeviceInfo?.BootloaderVersion);
            AddDeviceInfo(ApplicaStrings.AFirmwareVersion, MobileWorkspace.Current.DeviceInfo?.FirmwareVersion);
            // The label depends on the device firmware. With no A firmware version, the project
            // version is shown as a plain version; otherwise it is shown as the B firmware
            // version.
            AddDeviceInfo(string.IsNullOrWhiteSpace(MobileWorkspace.Current.DeviceInfo?.FirmwareVersion) ? ApplicaStrings.Version : ApplicaStrings.BFirmwareVersion, MobileWorkspace.Current.ProjectVersion);
            // The OV machine code is used when the OV OEM id is valid; otherwise the plain machine
            // code is used.
            AddDeviceInfo(ApplicaStrings.MachineType, MobileWorkspace.Current.TargetOemInfo.OV_OemID.IsValid() ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode);
            AddDeviceInfo(ApplicaStrings.MeaningfulName, MobileWorkspace.Current.ProductManifest?.PackageMeaningufulName);
            AddDeviceInfo(ApplicaStrings.BLEManufacturer, MobileWorkspace.Current.BLEDeviceInformation?.ManufacturerNameString);
            AddDeviceInfo(ApplicaStrings.BLEModel, MobileWorkspace.Current.BLEDeviceInformation?.ModelNumberString);
            AddDeviceInfo(ApplicaStrings.BLESerial, MobileWorkspace.Current.BLEDeviceInformation?.SerialNumberString);
            AddDeviceInfo(ApplicaStrings.BLEHardware, MobileWorkspace.Current.BLEDeviceInformation?.HardwareRevisionString);
            AddDeviceInfo(ApplicaStrings.BLEFirmware, MobileWorkspace.Current.BLEDeviceInformation?.FirmwareRevisionString);
            // A production date equal to either minimum value means "not set", and null drops the
            // row. Any other date uses the "g" pattern (short date and time) in the default UI
            // culture.
            AddDeviceInfo(ApplicaStrings.ProductionDate, MobileWorkspace.Current.TargetOemInfo.ProductionDate != DateTime.MinValue && MobileWorkspace.Current.TargetOemInfo.ProductionDate != DateAndTime.MinValue ? MobileWorkspace.Current.TargetOemInfo.ProductionDate.ToString("g", CultureInfo.DefaultThreadCurrentUICulture) : null);
            // Placeholder value so the row exists at once and can be found by its label on the
            // next line.
            AddDeviceInfo(ApplicaStrings.DeviceDate, ApplicaStrings.Loading);
            var infoDateAdapter = DeviceInfos.FirstOrDefault(info => info.Name == ApplicaStrings.DeviceDate);
            // The device's time is read while the page is shown: from Initialize until Release, or the next Initialize.
            readDeviceDate = async () =>
            {
                // Snapshot of the generation. A later Initialize or Release changes the counter
                // and ends this run at the next check.
                int reading = deviceDateReadings;
                // The loop also ends once the row has been removed from the list.
                while (reading == deviceDateReadings && infoDateAdapter != null && DeviceInfos?.Contains(infoDateAdapter) == true)
                {
                    // A null reading means the device time can't be read, so the row is removed on
                    // the UI thread and polling stops.
                    DeviceDateTime = await MobileWorkspace.Current.CanGetTimeAsync();
                    if (DeviceDateTime.HasValue == false)
                    {
                        DispatcherService.ExecuteOnUiThreadAsync(() => DeviceInfos.Remove(infoDateAdapter));
                        break;
                    }
                    infoDateAdapter.Value = DeviceDateTime?.ToString(DateUtils.DateTimeFormat);
                    DeviceDateTime = DeviceDateTime?.AddSeconds(0.25);
                    // Poll again about every 250 ms, each pass reading the time anew from the
                    // device.
                    await Task.Delay(250);
                }
                // After the loop, a row still showing the placeholder never got a time, so it is
                // removed.
                DispatcherService.ExecuteOnUiThreadAsync(() =>
                {
                    if (infoDateAdapter.Value.Equals(ApplicaStrings.Loading))
                        DeviceInfos.Remove(infoDateAdapter);
                });
            };

            // The signature row is only for developer users once data is loaded. The check runs on
            // a worker thread and the row is added on the UI thread, so it lands after the rows
            // added above.
            if (MobileWorkspace.Current.DataLoaded && MobileWorkspace.Current.IsDeveloperUser)
            {
                _ = Task.Run(() =>
                {
                    var (isSigned, signerName) = MobileWorkspace.Current.IsSigned();
                    DispatcherService.ExecuteOnUiThreadAsync(() => AddDeviceInfo(ComponentsStrings.Signature, isSigned 
                                                            ? ApplicaStrings.Signed + " - " + signerName
                                                            : ApplicaStrings.Unsigned));
                });
            }

            // Optional logo row. It uses the generic name and value labels so that AddInfo keeps
            // it, and it carries the image.
            if (!string.IsNullOrWhiteSpace(Constants.INFO_PAGE_LOGO))
            {
                AddApplicationInfo(ApplicaStrings.Name, ApplicaStrings.Value, null, null, Constants.INFO_PAGE_LOGO);
            }
            AddApplicationInfo(ApplicaStrings.Version, IoC.Instance.Resolve<IPlatformService>().AssemblyVersion);
            // The WebView details are read through the UI dispatcher. The row is added only when
            // both name and version are known.
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => {
                var currentWebView = IoC.Instance.Resolve<IWebViewInfo>()?.GetCurrent();
                if (currentWebView?.Name != null && currentWebView?.Version != null)
                    AddApplicationInfo("WebView", currentWebView?.Name + " (" + currentWebView?.Version + ")");
            });
            AddApplicationInfo(ApplicaStrings.Device, IoC.Instance.Resolve<IIdiomService>()?.GetTargetIdiom().ToString());
            // The empty value is kept because the row has a click action that opens the credits
            // view. It shows an arrow and is enabled.
            AddApplicationInfo(ComponentsStrings.Credits, string.Empty, () => IoC.Instance.Resolve<CreditsViewModel>()?.Appear(), null, null, true, true);
            if (ApplicationConstants.AdditionalInfos.Count > 0)
            {
                // Title and description are functions evaluated here to skip blank entries, and
                // evaluated again when the row is tapped. The tap opens an information popup.
                foreach (var (Title, Description, SelectedChangeAction) in ApplicationConstants.AdditionalInfos)
                {
                    if (!string.IsNullOrWhiteSpace(Title.Invoke()) && !string.IsNullOrWhiteSpace(Description.Invoke()))
                    {
                        AddApplicationInfo(Title.Invoke(), string.Empty, () => TaskUtils.DoAction(() => IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(Description.Invoke(), Title.Invoke(), DialogMessageType.Information, DialogButton.OK))), SelectedChangeAction, null, false, true);
                    }
                }
            }
            // Open on the application tab, which also sets the page title.
            OnChangePage(AppPageIndex);
        }

        /// <summary>
        /// Bumping the counter first ends any loop still running from an earlier showing before a
        /// new one starts on the thread pool.
        /// </summary>
        public override void Initialize()
        {
            deviceDateReadings++;
            Task.Run(readDeviceDate);
        }

        /// <summary>
        /// Ends the running date loop after its current pass.
        /// </summary>
        public override void Release() => deviceDateReadings++;

        /// <summary>
        /// Any index other than the device index gets the application title, for example 0 and 2
        /// both do. The PageIndex setter raises no notification, so the derived flags are announced
        /// here.
        /// </summary>
        public void OnChangePage(int index)
        {
            PageTitle = index == DevicePageIndex ? ApplicaStrings.DeviceInfo : ApplicaStrings.ApplicationInfo;
            PageIndex = index;
            OnPropertyChanged(nameof(IsApplicaInfoSelected));
            OnPropertyChanged(nameof(IsDeviceInfoSelected));
        }

        /// <summary>
        /// Device rows never carry an image.
        /// </summary>
        void AddDeviceInfo(string key, string value, Action onClick = null, List<(Func<string> title, Action<object> action)?> menuActions = null, bool showArrow = false, bool isEnabled = false)
        {
            AddInfo(DeviceInfos, key, value, onClick, menuActions, null, showArrow, isEnabled);
        }

        void AddApplicationInfo(string key, string value, Action onClick = null, List<(Func<string> title, Action<object> action)?> menuActions = null, string image = null, bool showArrow = false, bool isEnabled = false)
        {
            AddInfo(ApplicaInfos, key, value, onClick, menuActions, image, showArrow, isEnabled);
        }

        void AddInfo(ObservableCollection<InfoAdapter> collection, string key, string value, Action onClick, List<(Func<string> title, Action<object> action)?> menuActions, string image = null, bool showArrow = false, bool isEnabled = false)
        {
            // Example: a name with a null value and no click action is skipped. The credits row,
            // with an empty value but a click action, is kept.
            if (!string.IsNullOrWhiteSpace(key) && (!string.IsNullOrWhiteSpace(value) || onClick != null))
            {
                collection.Add(new InfoAdapter(key, value, onClick, menuActions, image, showArrow, isEnabled));
            }
        }

        void OnExportInfos()
        {
            // Runs on a worker thread. The export gets a copy of the device rows taken while the
            // loading indicator is shown.
            _ = Task.Run(async () =>
            {
                var exportSuccess = false;
                string filePath = null;
                await LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading), async () =>
                {
                    (filePath, exportSuccess) = await MobileWorkspace.Current.ExportDeviceInfo(DeviceInfos.ToList());
                });
                var analyticsService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                // The success flag is logged whatever the outcome. Only a missing file path stops
                // the flow before the export choice.
                analyticsService?.PutString("pribero_InfoExport_position", exportSuccess.ToString());
                analyticsService?.LogEvent("Action_InfoExport");
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return;
                }
                // Short pause before the export choice popup opens. A null choice cancels.
                await Task.Delay(500);
                var result = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
                if (result == null)
                {
                    return;
                }
                // MenuTitle is a function. Its result is used when non-blank, otherwise the
                // nameless-device label is used.
                var deviceName = MobileWorkspace.Current.MenuTitle != null && !string.IsNullOrWhiteSpace(MobileWorkspace.Current.MenuTitle.Invoke()) ? MobileWorkspace.Current.MenuTitle.Invoke() : ApplicaStrings.NamelessDevice;
                var oemCode = MobileWorkspace.Current.TargetOemInfo.OV_OemID.IsValid() ? MobileWorkspace.Current.TargetOemInfo.OV_MachineCode : MobileWorkspace.Current.TargetOemInfo.MachineCode;
                var projectVersion = MobileWorkspace.Current.Workspace.Info?.Version;
                switch (result?.Item2)
                {
                    case ExportType.SendEmail:
                        // Subject built from the prefix and device name, followed by the machine
                        // code and project version in brackets.
                        var mailSubject = $"{ApplicaStrings.DataExportMailSubject} {deviceName} [{oemCode} v{projectVersion}]";
                        MobileWorkspace.Current.SendAttachmentsViaMail(mailSubject, new string[] { filePath });
                        break;
                    case ExportType.ShareWith:
                        (IoC.Instance.Resolve<IDialogService>() as Services.MobileDialogService).SaveFile(new string[] { filePath });
                        break;
                    default:
                        break;
                }
            });
        }

        void OnExportAll()
        {
            // The five export sections, each mapped to false, are passed on to the workspace
            // export.
            var dict = new List<string>{
                ApplicaStrings.ParameterList,
                ApplicaStrings.ActiveAlarms,
                ApplicaStrings.AlarmHistory,
                CommissioningStrings.Logs,
                ApplicaStrings.Info}.ToDictionary(k => k, k => false);
            MobileWorkspace.Current.ExportAll(true, "app", dict);
        }

        /// <summary>
        /// Guard that makes taps ignored while a diagnostic upload is in progress. It is cleared
        /// after the loading operation completes.
        /// </summary>
        bool isAlreadyExporting = false;
        async void OnExportDiagnostic()
        {
            if (isAlreadyExporting) return;

            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_DiagnosticExport");
            var loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
            isAlreadyExporting = true;
            await LoadingService.ExecuteOperationAsync(loadingOperation, async () =>
            {
                // Connectivity is checked first, so an offline device gets a message instead of an
                // upload attempt.
                var isConnected = await PlatformService.IsConnectedAsync(5000);
                if (isConnected)
                {
                    await MobileWorkspace.Current.UploadDiagnosticLog(IoC.Instance.Resolve<CloudServices.Extensions.Contracts.IFirebasePerformanceService>());
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.PleaseCheckYourInternetConnection, DialogMessageType.Information, DialogButton.OK));
                }
            });
            isAlreadyExporting = false;
        }
    }
}
