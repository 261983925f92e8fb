/*
 * Singleton workspace for the mobile commissioning app, built on the designer workspace view model
 * and steered through its overridable hooks. When a target connects, the hooks record the physical
 * channel and follow its Bluetooth signal strength. They also subscribe to connection loss, and
 * the matching disconnect hook undoes that. Finishing a load raises LoadCompleted and then runs a
 * background chain of user notices. Most settings come from RegistryService: content environment,
 * tenant, sign-in token and credentials, log download period and user flags. Device logs are
 * flattened into rows for a local log database, and old rows and exported files are cleared from
 * there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Utils;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Plugin.BluetoothLE;
using Essentials = Xamarin.Essentials;
using Xamarin.Forms;
using ApplicaServices = ObvaVex.Commissioning.Mobile.Services;
using ApplicaServicesInterfaces = ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Targeting.Messages;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.NFC;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Pribero.Compiler.DataModel;
using Claim = System.Security.Claims.Claim;
using JwtRegisteredClaimNames = Microsoft.IdentityModel.JsonWebTokens.JwtRegisteredClaimNames;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : Commissioning.ViewModels.WorkspaceDesignerViewModel
    {
        #region Workspace
        /// <summary>
        /// Created on first read of Current; IsInitialized tells whether that has happened without
        /// creating the instance.
        /// </summary>
        private static MobileWorkspace _current;
        public static MobileWorkspace Current => _current ?? (_current = new MobileWorkspace());

        public static bool IsInitialized => _current != null;

        const ushort ACU_HWCODE = 434;
        const ushort BCU_HWCODE = 525;
        const ushort HEOS_HWCODE = 551;
        const ushort CPCO_MACHINE_TYPE = 312;

        /// <summary>
        /// Read by OnTargetDisconnected: while it is true, losing a target does not lead to
        /// OnDisconnect(true).
        /// </summary>
        private bool closing;

        /// <summary>
        /// LegacyManager has no setter, so the instance and its Disconnected subscription made here
        /// last for the whole workspace.
        /// </summary>
        public MobileWorkspace():base()
        {
            LegacyManager = new LegacyManager();
            LegacyManager.Disconnected += this.LegacyMaster_OnConnectionLost;
        }

        protected bool IsKeepAliveActive { get; set; } = false;

        public bool IsFirstTimeNFCWriteNotify { get; set; } = true;

        public bool DataLoaded { get; private set; }

        public event EventHandler LoadCompleted;
        public event EventHandler Disconnected;
        public event EventHandler RedConnected;
        public event EventHandler RedDisconnected;

        public event EventHandler MenuTitleChanged;
        public event EventHandler MenuSubTitleChanged;
        public event EventHandler HasNewsChanged;

        /// <summary>
        /// True when at least one tag has a name other than the untagged placeholder, so a list
        /// holding only that placeholder counts as having no tags.
        /// </summary>
        public bool HasAvailableTags => AvailableTags.Count(t => t.Name() != CommissioningStrings.Untagged) > 0;

        public bool LegacyTarget { get; set; } = false;
        public Dictionary<string, string> LegacyAlarmsName { get; set; }

        public ulong CurrentSerialNumber { get; protected set; }

        /// <summary>
        /// Both user flags are read from the registry on every access and are false when the key is
        /// absent.
        /// </summary>
        public override bool IsPriberoUser
        {
            get
            {
                RegistryService.TryGetValue("PriberoUserEnabled", out bool value, false);
                return value;
            }
        }

        public override bool IsDeveloperUser
        {
            get
            {
                RegistryService.TryGetValue("LoggedAsDeveloper", out bool value, false);
                return value;
            }
        }

        public string UIBackgroundColor { get; set; }

        private string searchText;
        public string SearchText
        {
            // A null backing field is replaced by an empty string on read, so bindings never
            // receive null even after null is assigned.
            get => searchText ?? (searchText = string.Empty);
            set => this.SetProperty(ref searchText, value);
        }

        private string bleDeviceName;
        public string BleDeviceName 
        { 
            get => bleDeviceName; 
            set 
            {
                // The name is cleaned of invalid characters and trimmed before comparison, and the
                // menu title is replaced only when the cleaned value differs from the stored one.
                if (this.SetProperty(ref bleDeviceName, value.RemoveInvalidCharacters().Trim()))
                {
                    // The lambda reads the backing field each time it runs rather than capturing
                    // the current string.
                    MenuTitle = () => bleDeviceName;
                }
            }
        }

        public string RemotePlantName { get; set; }

        public string RemoteDeviceName { get; set; }

        private Func<string> menuTitle;
        public Func<string> MenuTitle 
        { 
            get => menuTitle;
            // Raises MenuTitleChanged on every assignment, even when the same delegate is assigned
            // again, with null event args.
            set
            {
                menuTitle = value;
                MenuTitleChanged?.Invoke(this, null);
            }
        }

        private Func<string> menuSubTitle;
        public Func<string> MenuSubTitle
        {
            get => menuSubTitle;
            set
            {
                menuSubTitle = value;
                MenuSubTitleChanged?.Invoke(this, null);
            }
        }

        public string PgdxDeviceName { get; set; }

        public bool LogsChecked { get; set; }

        private int? rssi;
        public int? Rssi 
        { 
            get => rssi;
            set
            {
                // ShowRssi is derived from Rssi, so its change is raised by hand after every
                // assignment.
                SetProperty(ref rssi, value);
                OnPropertyChanged(nameof(ShowRssi));
            }
        }
        public bool ShowRssi => Rssi != null;

        private ICommChannel channel;
        public ICommChannel Channel
        {
            get => channel;
            set
            {
                // When a different Bluetooth LE channel is replaced, its RSSI handler is detached
                // and then run once with null args before the new channel is stored.
                if (channel != null && channel != value && channel is CommChannelBluetoothLE bleChannel)
                {
                    bleChannel.RssiChanged -= BleChannel_RssiChanged;
                    BleChannel_RssiChanged(this, null);
                }
                SetProperty(ref channel, value);
                // Only Bluetooth LE channels report signal strength, so other channel types get no
                // subscription.
                if (value is CommChannelBluetoothLE newBleChannel)
                    newBleChannel.RssiChanged += BleChannel_RssiChanged;
            }
        }

        private DeviceType deviceType;
        public DeviceType ConnectedDeviceType 
        { 
            get => deviceType;
            set => SetProperty(ref deviceType, value);
        }

        protected DateTime LastModbusWriteExecutedTime { get; set; } = DateTime.MinValue;

        private BaseNFCManager _nfcManager;
        public BaseNFCManager NfcManager
        {
            get
            {
                // Resolved from the container on first access only, so the two write events are
                // subscribed once; both the full write and the header write end in the same
                // handler.
                if (_nfcManager == null)
                {
                    _nfcManager = ObvaVex.IoC.Instance.Resolve<BaseNFCManager>();
                    _nfcManager.NfcWriteCompleted += NfcService_NfcWriteCompleted;
                    _nfcManager.NfcWriteHeaderCompleted += NfcService_NfcWriteCompleted;
                }

                return _nfcManager;
            }
        }

        public BaseHttpManager HttpManager { get; private set; }

        /// <summary>
        /// Null when no channel is set or the channel is not Bluetooth LE.
        /// </summary>
        public BLEDeviceInformation BLEDeviceInformation => (Channel as CommChannelBluetoothLE)?.DeviceInformation;

        private CommunicationStatusService communicationStatus;

        /// <summary>
        /// Resolved from the container the first time it is read and reused afterwards.
        /// </summary>
        protected CommunicationStatusService CommunicationStatus
            => communicationStatus ?? (communicationStatus = ObvaVex.IoC.Instance.Resolve<CommunicationStatusService>());

        public LegacyManager LegacyManager { get; }

        public ModbusReportSlaveResponse CurrentSlaveIdResponse { get; private set;  }

        /// <summary>
        /// Null when there is no targets manager or the active target is not a RuntimeTarget.
        /// </summary>
        protected RuntimeTarget CurrentTarget 
            => TargetsManager?.ActiveTarget as RuntimeTarget;

        private List<string> unsupportedDataTypes;
        public List<string> UnsupportedDataTypes 
        { 
            // Created empty on first read; OnLoadCompleted reports whatever entries it holds to
            // the user.
            get => unsupportedDataTypes ?? (unsupportedDataTypes = new List<string>()); 
            private set => SetProperty(ref unsupportedDataTypes, value); 
        }
        #endregion

        #region Methods
        #region Targeting Methods
        /// <summary>
        /// Returns the localized unknown-error text when no RuntimeTarget is active. Otherwise it
        /// sends the Program and then the Connect messages before handing the file to the target
        /// and returning the target's own result string.
        /// </summary>
        public virtual string FullDownloadSmart(byte[] file, LoadingOperation operation)
        {            
            var target = this.TargetsManager.ActiveTarget as RuntimeTarget;
            if (target == null)
                return ApplicaStrings.UnknownError;

            //Notify operation start
            Messenger.Instance.Send(new TargetMessage(TargetOperation.BeforeFullDownload, target));
            Messenger.Instance.Send(new TargetMessage(TargetOperation.Connection, target));
            return target.FullDownloadSmart(file, operation);
        }

        /// <summary>
        /// Runs on the thread pool, applies the configuration and then always saves it, whatever
        /// the result, before returning the apply result.
        /// </summary>
        public virtual async Task<(bool, DiagnosticsContainer)> ApplyConfiguration(Configuration configuration, LoadingOperation operation)
        {
            return await Task.Run(async () =>
            {
                var r = await ApplyConfigurationAsync(configuration, operation).ConfigureAwait(false);
                SaveLocalConfiguration(configuration);
                return r;
            });
        }
        #endregion

        /// <summary>
        /// Left empty, so the base class's prompt to save the workspace does nothing here.
        /// </summary>
        protected override void AskSaveWorkspace()
        {
        }

        protected override bool OnTargetConnected(RuntimeTarget target, LoadingOperation operation)
        {
            // When the target's channel wraps a base channel, the base channel is stored, so RSSI
            // tracking attaches to the physical link rather than to the wrapper.
            if (target.Master.Channel is ICommChannel2ndLevel secondChannel)
                Channel = secondChannel.BaseChannel;
            else
                Channel = target.Master.Channel;

            // Subscribed before base.OnTargetConnected runs; OnTargetDisconnected removes the same
            // handler.
            target.Master.OnConnectionLost += Master_OnConnectionLost;
            var result = base.OnTargetConnected(target, operation);

            // A device system error file left at the fixed path is copied into a
            // DeviceSystemErrors folder under MyDocuments. The name combines a UTC timestamp and a
            // new GUID, so each copy gets a new name instead of replacing an older one.
            if (File.Exists(CommissioningConstants.DeviceSystemErrorFilePath))
            {
                var errorPath = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DeviceSystemErrors");
                Directory.CreateDirectory(errorPath);
                FileUtils.CopySafe(CommissioningConstants.DeviceSystemErrorFilePath, 
                    PathUtils.Combine(errorPath, $"{DateTime.UtcNow:u} {Guid.NewGuid()}.xml"), true);
                
            }
            return result;
        }

        protected override void OnTargetDisconnected(RuntimeTarget target, LoadingOperation operation)
        {
            // Detaching here stops a later reconnect from attaching the handler a second time to
            // the same master.
            target.Master.OnConnectionLost -= Master_OnConnectionLost;
            base.OnTargetDisconnected(target, operation);

            // OnDisconnect(true) runs only while the workspace is not closing.
            if (!closing)
                OnDisconnect(true);
        }

        /// <summary>
        /// DataLoaded is set and LoadCompleted is raised synchronously. The notices then run on a
        /// task that nobody awaits, so callers return before any dialog appears.
        /// </summary>
        public override void OnLoadCompleted()
        {
            base.OnLoadCompleted();

            this.DataLoaded = true;

            //Notify dataloaded
            LoadCompleted?.Invoke(this, null);

            Task.Run(async () =>
            {
                //notify unsupported datatypes
                if (this.UnsupportedDataTypes.Count > 0)
                {
                    var msg = string.Join("\n", UnsupportedDataTypes);
                    DebugLogsUtils.WriteLine($"{ApplicaStrings.UnsupportedDataTypesFound}:{msg}");
                    DialogService.ShowMessage(new DialogMessageSettings(msg, ApplicaStrings.UnsupportedDataTypesFound, DialogMessageType.Warning, DialogButton.OK));
                }

                // The unit-of-measure notice, the infrared log upload and the date notice run only
                // when NotifyFirmwareUpdate returns false.
                if (!await NotifyFirmwareUpdate())
                {
                    RegistryService.TryGetValue("ContentUoM", out string temperatureMode, ConversionService.NoConversionZoneId);
                    if (CanChangeUoM(ActiveProfile) && string.Equals(temperatureMode, "NO"))
                    {
                        await NotifyUoMChange();
                    }
                    if (ConnectionType == ConnectionType.IR || ConnectionType == ConnectionType.IR_USB)
                    {
                        // With DayCountToExport returning 7, the range runs from midnight seven
                        // days before today to 23:59:59 today.
                        var today = DateTime.Today;
                        var startDate = today.AddDays(-LogSettingsViewModel.DayCountToExport());
                        var endDate = today.AddDays(1).AddSeconds(-1);
                        await AutoSendLogs(startDate, endDate); ;
                    }

                    await NotifySetDate();
                }
            });
        }

        /// <summary>
        /// DisconnectOnCancel is set before Appear, so cancelling the firmware upload disconnects
        /// the device.
        /// </summary>
        protected override void UpdateFirmware()
        {
            var vm = ObvaVex.IoC.Instance.Resolve<UploadFirmwareViewModel>();
            vm.DisconnectOnCancel = true;
            vm.Appear();
        }

        /// <summary>
        /// Returns null with a null password when there are no profiles or the user cancels the
        /// choice. A single profile is taken without a prompt, and a password is asked for only
        /// when the profile defines one.
        /// </summary>
        protected override Profile SelectProfile(out string password, CancellationToken? token = null)
        {
            password = null;

            // Check if at least one profile has been defined
            if (Workspace.Profiles == null || Workspace.Profiles.Count == 0)
                return null;

            var profile = Workspace.Profiles[0];

            // If more than one profile, ask to user to select one
            if (Workspace.Profiles.Count > 1)
                profile = DialogService.SelectInput(new DialogInputSettings<Profile>(ApplicaStrings.ChooseProfile, ApplicaStrings.Profile,
                    Workspace.Profiles, p => p.LocalizedName, p => true, false, null, token))?.FirstOrDefault();

            if (profile == null)
                return null;

            // If profile required password, ask to insert it
            if (profile?.Password != null)
            {
                // A password whose DataKind matches Protected is requested through the NFC-capable
                // input type; any other password uses the plain password input.
                var isNfcInProgress = ObvaVex.Targeting.DataKindExtensions.MatchWith(profile.Password.DataKind, DataKind.Protected);
                password = DialogService.RequestInput(
                    new DialogInputSettings(ApplicaStrings.InsertProfilePasswordRequest, ApplicaStrings.Profile, isNfcInProgress ? DialogInputType.PasswordNFC : DialogInputType.Password,
                        ApplicaStrings.NFCPasswordPlaceHolder, null, token));
            }

            // Return the choosen profile by user            
            return profile;
        }

        /// <summary>
        /// Always null, so no profile data is retrieved here.
        /// </summary>
        protected override ProfileData RetrieveProfile(CancellationToken? token = null) => null;

        protected override void OnActiveProfileChanged(Profile profile)
        {
            base.OnActiveProfileChanged(profile);

            // Alarms are set up only for a real profile, not for null or the NoProfile
            // placeholder.
            if (profile != null && profile != WorkspaceManagerViewModel.NoProfile)
            {
                InitializeAlarms();
            }
        }

        /// <summary>
        /// User settings are neither loaded nor saved in this class; both hooks are empty.
        /// </summary>
        protected override void LoadUserSettings()
        {
        }

        protected override void SaveUserSettings()
        {
        }

        /// <summary>
        /// Passes the language service from the container to the static helper.
        /// </summary>
        public override string[] GetLanguagesToDownload()
            => CustomGetLanguagesToDownload(ObvaVex.IoC.Instance.Resolve<LanguageService>());

        //NOTE: Useful for Xamarin Designer tests
        public static string[] CustomGetLanguagesToDownload(LanguageService languageService)
            => languageService.ManagedLanguagesKeys.Select(lang => lang.Split('-').First()).ToArray();

        public override string GetCategoryTargetToDownload()
            => CustomGetCategoryTargetToDownload();

        //NOTE: Useful for Xamarin Designer tests
        public static string CustomGetCategoryTargetToDownload()
            => ApplicationConstants.ContentManagerApp;

        public override string[] GetCategoriesToDownload()
            => CustomGetCategoriesToDownload();

        //NOTE: Useful for Xamarin Designer tests
        public static string[] CustomGetCategoriesToDownload()
            => new[] { ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_CLONING,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_CONFIGURATIONS,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_CWEB,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_DOCS,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_FIRMWARE,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_I18N,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_LOGO,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_MULTISTATE,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_PROFILES,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_VARIABLES_MODEL,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_DATA_PRESENTATION,
                        ObvaVex.Commissioning.DataModels.WorkspacePackageProvider.CATEGORY_WIZARD};

        public override string GetDeviceIdiom()
        {
            try
            {
                // Any exception from resolving or asking the idiom service falls back to the base
                // class's idiom.
                return ObvaVex.IoC.Instance.Resolve<ApplicaServices.Contracts.IIdiomService>().GetIdiom();
            }
            catch
            {
            }
            return base.GetDeviceIdiom();
        }

        public override string GetEnvironment()
        {
            // Returns whatever the registry holds under ContentEnvironment.
            RegistryService.TryGetValue("ContentEnvironment", out string environment);
            return environment;
        }

        public override string GetTenant()
        {
            RegistryService.TryGetValue("ContentTenant", out string tenant);

            // override tenant
            if (!string.IsNullOrWhiteSpace(ApplicationConstants.GetWelsaliaDefaultTenant(RegistryService)) && string.IsNullOrWhiteSpace(tenant))
                tenant = ApplicationConstants.GetWelsaliaDefaultTenant(RegistryService);

            return tenant;
        }

        /// <summary>
        /// A stored token that has not expired is returned as is. An expired one is replaced by a
        /// login with the stored tenant, user and password. With no stored token, the login uses
        /// the default tenant and default credentials, passing true as the last argument instead of
        /// false.
        /// </summary>
        public override async Task<string> GetToken()
        {
            RegistryService.TryGetValue("ContentToken", out string token);

            if (!string.IsNullOrWhiteSpace(token))
            {
                // check if the token is expired
                if (GetJwtExpirationDate(token) < DateTime.UtcNow)
                {
                    // login with password or service account
                    RegistryService.TryGetValue("ContentTenant", out string tenant);
                    RegistryService.TryGetValue("ContentUser", out string username);
                    RegistryService.TryGetValue("ContentPassword", out string password);

                    token = await WelsaliaLogin(RegistryService, base.PlatformService, base.DialogService, tenant, username, password, false);
                }
            }
            else
            {
                token = await WelsaliaLogin(RegistryService, base.PlatformService, base.DialogService, ApplicationConstants.GetWelsaliaDefaultTenant(RegistryService),
                    ApplicationConstants.WelsaliaDefaultUsername, ApplicationConstants.WelsaliaDefaultPassword, true);
            }
            
            return token;
        }

        public override void SetProjectTopic(string prjGuid)
            => ObvaVex.IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics($"prj_{prjGuid}");        

        /// <summary>
        /// Always reports the package as valid.
        /// </summary>
        public override bool CheckPackageValidity()
            => true;

        /// <summary>
        /// Returns the start of the log download window as whole seconds since
        /// DateAndTime.MinValue. The registry value LogMgmtDownloadPeriod picks the window and is 3
        /// when absent: 1 gives one day, 2 seven days, 3 one month and 4 six months. Any other
        /// value falls to the one-day case.
        /// </summary>
        public override uint GetLastManagedTargetLogDate()
        {
            // In mobile app we dont use local storage and we need 24 hours ago
            var createdAt = Convert.ToUInt32((DateTime.UtcNow.AddDays(-1) - DateAndTime.MinValue).TotalSeconds);

            RegistryService.TryGetValue("LogMgmtDownloadPeriod", out int range, 3);
            switch (range)
            {
                default:
                case 1:
                    createdAt = Convert.ToUInt32((DateTime.UtcNow.AddDays(-1) - DateAndTime.MinValue).TotalSeconds);
                    break;
                case 2:
                    createdAt = Convert.ToUInt32((DateTime.UtcNow.AddDays(-7) - DateAndTime.MinValue).TotalSeconds);
                    break;
                case 3:
                    createdAt = Convert.ToUInt32((DateTime.UtcNow.AddMonths(-1) - DateAndTime.MinValue).TotalSeconds);
                    break;
                case 4:
                    createdAt = Convert.ToUInt32((DateTime.UtcNow.AddMonths(-6) - DateAndTime.MinValue).TotalSeconds);
                    break;

            }

            return createdAt;
        }

        /// <summary>
        /// Old database rows are deleted first, then .xlsx and .csv files directly in the databases
        /// folder. If the row deletion throws, the file cleanup is skipped, and the exception is
        /// not passed to the caller.
        /// </summary>
        public override async Task ClearOldCachedLogs()
        {
            try
            {
                await IoC.Instance.Resolve<ILogsDbService>().DeleteOldItems();

                // Clear temp files
                if (Directory.Exists(CommissioningConstants.DatabasesDir))
                    Directory.GetFiles(CommissioningConstants.DatabasesDir)
                        .Where(f => f.EndsWith(".xlsx") || f.EndsWith(".csv"))
                        .ForEach(f => File.Delete(f));
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Skips serial number 0 altogether.
        /// </summary>
        public override void StorePeriodicLogsOnLocalCache(CommissioningInfo commissioningInfo, DeviceLogs deviceLogs, ulong serialNumber)
        {
            if (serialNumber == 0)
                return;

            try
            {
                var dbLogs = new List<LogItem>();
                // CPCO_WEB_API_V2 devices are keyed by the decimal serial number; others by 16
                // uppercase hex digits, so 255 becomes "00000000000000FF".
                var deviceUUID = ConnectedDeviceType == DeviceType.CPCO_WEB_API_V2 ? serialNumber.ToString() : serialNumber.ToString("X16");

                deviceLogs.Logs?.ForEach(log =>
                {
                    log.Variables?.ForEach(variable =>
                    {
                        // The counter is reset for each variable. Samples at seconds 100, 100 and
                        // 101 get extra ticks 0, 1 and 0, so the first two are stored 100 ns
                        // apart.
                        uint lastTimestamp = 0;
                        var ticks = 0L;
                        variable.Samples?.ForEach(sample =>
                        {
                            // When there are multiple samples stored on the same second, we have to use 100ns precision to differentiate them
                            if (lastTimestamp != sample.TimeStamp)
                            {
                                ticks = 0L;
                                lastTimestamp = sample.TimeStamp;
                            }
                            else ticks++;
                            // The parameter is matched by variable name; when none matches,
                            // DataKind 0 and no units are used.
                            var p = commissioningInfo.Parameters.FirstOrDefault(pi => pi.Name == variable.Name);

                            // The parsed value is stored only when TryParseValue returns an empty
                            // or whitespace string; otherwise the row is saved with a null value.
                            var parsedValue = DataTypeConverter.TryParseValue(sample.Value?.ToString(), p?.DataKind ?? 0, out var value);
                            dbLogs.Add(new LogItem(
                                    DateAndTime.MinValue.AddSeconds(sample.TimeStamp).AddTicks(ticks),
                                    string.IsNullOrWhiteSpace(parsedValue) ? value : default(ValueUnion?),
                                    p?.DataKind ?? 0, UnitOfMeasure.Parse(p?.UoM), (ISAI_VarUoMT?)p?.ISAI_UoM)
                                {
                                    LogType = (int)log.Kind,
                                    VarName = variable.Name,
                                    DeviceUUID = deviceUUID,
                                    LogId = log.ID.ToString(),
                                    LogName = log.Name
                                });
                        });
                    });
                });

                // The folder is created before the save, and the save blocks until the rows are
                // written. Any exception on the way ends the method without saving and without
                // rethrowing.
                Directory.CreateDirectory(CommissioningConstants.DatabasesDir);
                IoC.Instance.Resolve<ILogsDbService>().SaveItemsAsync(dbLogs).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// ReadJwtToken only parses the string, with no signature or lifetime check; a malformed
        /// string makes it throw, and nothing here catches that.
        /// </summary>
        public static Dictionary<string, List<string>> DeserializeJWTToken(string token)
        {
            var tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
            var tokenS = tokenHandler.ReadJwtToken(token);

            var claimsDict = new Dictionary<string, List<string>>();
            // Claims are grouped by type, so each type maps to all its values, for example two
            // "role" claims give one key holding both values.
            var claimsGrouped = tokenS.Claims.GroupBy(x => x.Type);
            foreach (var cg in claimsGrouped)
            {
                if (cg.Count() > 1)
                {
                    // This is the roles group
                    var claimValues = new List<string>();
                    foreach (var claimValue in cg)
                    {
                        claimValues.Add(claimValue.Value);
                    }
                    claimsDict.Add(cg.Key, claimValues);
                }
                else
                {
                    // We do not really need the list here
                    claimsDict.Add(cg.Key, new List<string> { cg.First().Value });
                }
            }

            return claimsDict;
        }


        #region Commissioning Methods
        public override string GetMissingContentMessage()
        {
            // Joins the missing-data text and the pointer to the device manager with a platform
            // newline.
            return $"{CommissioningStrings.MissingDataForTargetCommunication}{Environment.NewLine}{CommissioningStrings.GoToDeviceManager}";
        }

        public override string GenerateDefaultConfigurationName()
        {
            string machineCode;
            // The overridden machine code is used whenever the overriding OEM ID is valid, even
            // when that code is blank; a blank result then falls back to the package name.
            if (TargetOemInfo.OV_OemID.IsValid())
                machineCode = TargetOemInfo.OV_MachineCode;
            else
                machineCode = TargetOemInfo.MachineCode;

            if (String.IsNullOrWhiteSpace(machineCode))
                machineCode = ProductManifest?.PackageMeaningufulName;

            // With code "X10" and workspace version "1.2.3" the base name is "X10_1-2-3"; when no
            // code is found, the generic configuration name is used without a version.
            if(!String.IsNullOrWhiteSpace(machineCode))
                machineCode += $"_{Workspace?.Info?.Version.Replace(".", "-")}";
            else
                machineCode = CommissioningStrings.Configuration;

            var numberedDeduplicator = 0;
            var suggestedName = $"{machineCode}.stconfiguration";
            // Counts up until no file with that name and the .stconfiguration extension exists in
            // the configurations folder. If "X10_1-2-3.stconfiguration" exists and
            // "X10_1-2-3_1.stconfiguration" does not, the result is "X10_1-2-3_1".
            while (File.Exists(PathUtils.Combine(PersonalPaths.ConfigurationsFolder, suggestedName)))
            {
                numberedDeduplicator++;
                suggestedName = $"{machineCode}_{numberedDeduplicator}.stconfiguration";
            }

            if (numberedDeduplicator > 0)
                machineCode = machineCode + $"_{numberedDeduplicator}";

            // The returned name has no extension.
            return machineCode;
        }

        public override string GetCurrentUIFolderPath()
        {
            // Only "tablet" selects the tablet folder; "mobile" and any other idiom use the mobile
            // folder.
            switch (GetDeviceIdiom())
            {
                case "tablet":
                    return Paths.UITabletFolder;
                case "mobile":
                default: return Paths.UIMobileFolder;
            }
        }
		#endregion
        
        #endregion
    }
}
