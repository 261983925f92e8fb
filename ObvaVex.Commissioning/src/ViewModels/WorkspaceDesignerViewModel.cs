/*
 * Runs a commissioning session against a connected runtime target. When the base class accepts a
 * connection, a cancellable multi-step load reads device info and profiles, checks the OEM
 * identity and ensures the content package. It then builds workspace data from cached files and
 * the device, lets the user pick and unlock a profile, and starts parameter monitoring.
 * Configurations come in Original, Cloned and Personal types; only Personal and Cloned ones are
 * written to the personal folder, and removals are remembered until the next save. Alarms are
 * assembled from profile parameters grouped by name prefix and kept in an id-keyed map until the
 * workspace closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.InternalErrors;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Utils;
using Newtonsoft.Json;
using Pribero.Compiler.DataModel;
using Pribero.Compiler.Helpers;
using System.ComponentModel;
using ObvaVex.Services;
using System.Globalization;

namespace ObvaVex.Commissioning.ViewModels
{
    public class WorkspaceDesignerViewModel : WorkspaceManagerViewModel
    {
        // --------------------- FIELDS ---------------------
        private readonly List<Parameter> visibilityParameters = new List<Parameter>();
        /// <summary>
        /// Filled by InitializeAlarms with sequential ids starting at 0, in the order of
        /// Workspace.Alarms. It is cleared on each InitializeAlarms call and by CloseWorkspace.
        /// </summary>
        private IDictionary<int, Alarm> alarmsLogMap = new Dictionary<int, Alarm>();

        /// <summary>
        /// Set near the start of the target load and used by later steps such as log retrieval and
        /// the IsConnected checks. CloseWorkspace clears it.
        /// </summary>
        private RuntimeTarget currentTarget;
        /// <summary>
        /// Backing field for the lazily resolved property below.
        /// </summary>
        private IConnectivityProfilesService connectivityProfilesService;

        private bool firstMonitoringCompleted;
        /// <summary>
        /// Mirrors the memory write-status event through Memory_WriteStatusChanged.
        /// </summary>
        private bool writePending;
        private ConnectionType connectionType;
        /// <summary>
        /// Configurations removed through RemoveConfiguration. SaveWorkspace deletes their files
        /// from the personal folder, and CloseWorkspace empties the list.
        /// </summary>
        private List<Configuration> removedConfigurations = new List<Configuration>();

        // --------------------- PROPERTIES ---------------------
        public bool IsAutoConnecting { get; set; } = true;
        /// <summary>
        /// Resolved from the IoC container on first use and cached. If the container returns null,
        /// the `??` makes the next access try again.
        /// </summary>
        public IConnectivityProfilesService ConnectivityProfilesService => connectivityProfilesService ?? (connectivityProfilesService = IoC.Instance.Resolve<IConnectivityProfilesService>());
        /// <summary>
        /// Rooted in the cloud cache directory. Product-specific folders (profiles, configurations,
        /// cloning, documents, manifest) only point at the right place after SetProductPath is
        /// called during the target load.
        /// </summary>
        public WorkspacePathsProvider Paths { get; } = new WorkspacePathsProvider() { AppFolder = CommissioningConstants.CloudCacheDir };
        /// <summary>
        /// Same folder layout rooted in the personal directory. In this class, user configurations
        /// and settings.user are written here and never under Paths.
        /// </summary>
        public WorkspacePathsProvider PersonalPaths { get; } = new WorkspacePathsProvider() { AppFolder = CommissioningConstants.PersonalDir };
        /// <summary>
        /// Rebuilt by InitializeManuals for the folder currently being browsed; CloseWorkspace
        /// clears it.
        /// </summary>
        public List<Manual> Manuals { get; } = new List<Manual>();
        public Dictionary<string, object> AtviseVars { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Set to true by MonitoringFirstLoopClosed when the target memory reports its first
        /// completed monitoring pass. CloseWorkspace resets it.
        /// </summary>
        public bool FirstMonitoringCompleted
        {
            get => firstMonitoringCompleted;
            // SetProperty raises change notification, so bindings waiting for the first monitoring
            // loop are updated.
            set => SetProperty(ref firstMonitoringCompleted, value);
        }
        public bool WritePending
        {
            get => writePending;
            set => SetProperty(ref writePending, value);
        }
        public bool IsConnectionAlive { get; set; }
        public bool IsDynamicUIAvailable { get; set; }
        public bool IsManualAvailable { get; set; }
        public bool IsConfigurationAvailable { get; set; }
        public bool IsCloneAvailable { get; set; }
        public string ProjectVersion { get; set; }
        public OemInfo TargetOemInfo { get; set; }
        public DateTime? ConnectionDateTime { get; set; }
        public CommissioningInfo CurrentCommissioningInfo { get; protected set; }
        public WorkspaceData CurrentWorkspaceData { get; protected set; }
        public ApplicationInfo ApplicationInfo { get; protected set; }
        public ProductManifest ProductManifest { get; set; }
        public Wizard Wizard { get; set; }
        public string ErrorWizard { get; set; }

        // Troubleshooting
        public Dictionary<string, List<string>> AlarmsTroubleshooting = new Dictionary<string, List<string>>();
        /// <summary>
        /// Column index of the current ISO language in the troubleshooting CSV, which
        /// InitializeAlarms loads. The first dictionary entry's values are treated as the list of
        /// language codes, and the match ignores case.
        /// </summary>
        public int TroubleshootingLanguageIndex
        {
            get
            {

                // Any exception yields -1. One case is an empty dictionary, where FirstOrDefault
                // returns a default pair whose list is null.
                try
                {
                    var kvp = AlarmsTroubleshooting.FirstOrDefault();
                    return kvp.Value.IndexOf(v => v.Equals(DateUtils.ISOLanguage, StringComparison.CurrentCultureIgnoreCase));
                }
                catch { return -1; }
            }
        }

        /// <summary>
        /// Connection type
        /// </summary>
        public ConnectionType ConnectionType
        {
            get => connectionType;
            set => SetProperty(ref connectionType, value);
        }

        /// <summary>
        /// Channel password protected
        /// </summary>
        public bool IsChannelPasswordProtected { get; set; }

        /// <summary>
        /// Hardware code
        /// </summary>
        public long? HWCode { get; set; }

        /// <summary>
        /// Machine type
        /// </summary>
        public long? MachineType { get; set; }

        // ------------- COMMANDS --------------------
        private ICommand cmdOpenDocumentFolder;
        /// <summary>
        /// Created on first access and reused afterwards; opens the product documents folder.
        /// </summary>
        public ICommand CmdOpenDocumentFolder => cmdOpenDocumentFolder ?? (cmdOpenDocumentFolder = new DelegateCommand(OpenDocumentFolder));

        // --------------------- CONSTANTS ---------------------
        private const string DESKTOP_IDIOM = "desktop";
        private const string CATEGORY_TARGET = "applica";
        private const string ASSOCIATION_FILE_NAME = "vars";
        private const string TROUBLESHOOTING_FILE_NAME = "troubleshooting";
        private const string DEFINITION_FILE_NAME = "enums";
        private const string LABEL_FILES_SEARCH_PATTERN = "descr*.csv";
        private const string STAR = "ic_star.png";
        private const string FILTER_CLEAR_ICON = "ic_filter_clear.png";
        private const string UNTAGGED = "ic_untagged.png";
        private const string DEFAULT_LANGUAGE = "en-US";

        // --------------------- METHODS ---------------------
        protected override void ApplyDefaultValuesToConfiguration(Configuration configuration)
        {
            // Only parameters that are configuration parameters and have a non-empty DefaultValue
            // are touched. Each one takes its default as its configuration value and is then
            // written into the given configuration.
            ProcessParametersOperation(() =>
            {
                foreach (var p in ActiveProfile.Parameters.Where(item =>
                    !string.IsNullOrEmpty(item.DefaultValue) &&
                    item.HasAttribute(ParameterAttributes.IsConfigurationParameter)))
                {
                    p.ConfigurationValue = p.DefaultValue;
                    SetConfigurationValue(configuration, p);
                }
            });
        }

        protected override bool ApplyConfiguration(Configuration configuration)
        {
            // Cloned configurations are never applied by this path; the caller receives false and
            // the base apply does not run.
            if (configuration.Type == ConfigurationType.Cloned)
            {
                return false;
            }

            return base.ApplyConfiguration(configuration);
        }

        protected override void ExportConfiguration(ConfigurationData configurationData, string filePath)
        {
            // Drops parameters that the active profile does not know before exporting. For
            // example, a configuration with A, B and C exported under a profile holding only A and
            // C writes A and C.
            configurationData.Parameters = configurationData.Parameters
                .Where(p => ActiveProfile.GetParameter(p.Name) is object)
                .ToArray();

            base.ExportConfiguration(configurationData, filePath);
        }

        protected override bool CanEditParameter(Parameter parameter, string propertyName)
        {
            // Only edits of ConfigurationValue are blocked, and only while the active
            // configuration is read-only (Original type or the base rule). Every other property
            // goes to the base check.
            if (propertyName == "ConfigurationValue" && ActiveConfiguration is object)
            {
                if (IsConfigurationReadOnly(ActiveConfiguration))
                {
                    return false;
                }
            }
            return base.CanEditParameter(parameter, propertyName);
        }

        public override void CloseWorkspace()
        {
            // The save prompt runs before base.CloseWorkspace and the resets below, while the
            // workspace and its modified configurations are still loaded.
            AskSaveWorkspace();
            // Cloning stays disabled until TryGetWorkspaceData finds cloning data for the next
            // product.
            CanClone = false;

            base.CloseWorkspace();
            removedConfigurations.Clear();
            alarmsLogMap.Clear();
            IsDynamicUIAvailable = false;
            IsManualAvailable = false;
            Manuals.Clear();
            IsConfigurationAvailable = false;
            IsCloneAvailable = false;
            IsSetTimeAvailable = false;
            IsConnectionAlive = false;
            ProductManifest = null;
            ProjectVersion = null;
            TargetOemInfo = default;
            ApplicationInfo = null;
            FirstMonitoringCompleted = false;
            WritePending = false;
            IsChannelPasswordProtected = false;
            currentTarget = null;
            CurrentCommissioningInfo = null;
            CurrentWorkspaceData = null;
            AtviseVars.Clear();

            // Connection time is reported only when OnLoadCompleted stamped ConnectionDateTime,
            // meaning a load ran to the end. For example, stamped at 10:00:00 and closed at
            // 10:05:30 sends 330 seconds. Clearing the stamp afterwards keeps a second close from
            // reporting again.
            if (ConnectionDateTime.HasValue)
            {
                var firebaseAnalytics = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                firebaseAnalytics?.PutDouble("pribero_Disconnect_connection_time", (DateTime.UtcNow - ConnectionDateTime.Value).TotalSeconds);
                firebaseAnalytics?.LogEvent("Action_Disconnect");

                ConnectionDateTime = null;
            }
        }

        protected override void CopyConfiguration(Configuration configurationToCopy)
        {
            // Suggests "<source name>_<localized copy word>". A null result means the user
            // cancelled the name request, so nothing is added.
            var cfgName = RequestConfigurationName($"{configurationToCopy.Name}_{ComponentsStrings.Copy}");
            if (cfgName is null)
            {
                return;
            }

            // The source is serialized to data first, so the copy gets its own parameter list
            // rather than sharing the source objects.
            var configurationData = configurationToCopy.Save();

            var parameters = new List<ParameterData>();
            // Only parameters the active profile knows are kept, matching what ExportConfiguration
            // does.
            foreach (var param in configurationData.Parameters)
            {
                if (ActiveProfile.GetParameter(param.Name) is object)
                {
                    parameters.Add(param);
                }
            }

            // The copy is always Personal, even when copied from an Original, so it is editable
            // and SaveWorkspace will persist it.
            AddConfiguration(cfgName, parameters, configurationToCopy.Info, ConfigurationType.Personal);
        }

        protected override void CopyValuesToConfiguration()
        {
            // Uses every parameter of the active profile as the source set.
            CopyValuesToConfiguration(ActiveProfile.Parameters);
        }

        protected override IEnumerable<Parameter> FilterVisibleParameters(IEnumerable<Parameter> parameters, MultiTagType multiTagType = MultiTagType.OR)
        {
            // The visibilityParameters field holds the controlling parameters found by the
            // previous call. Their ValueChanged handlers are removed before the list is rebuilt,
            // so repeated filtering does not stack subscriptions.
            var visibleParameters = new List<Parameter>();
            foreach (var item in visibilityParameters)
            {
                if (item?.Watch is object)
                {
                    item.Watch.ValueChanged -= OnVisibilityParameterChanged;
                }
            }
            visibilityParameters.Clear();

            foreach (var param in parameters)
            {
                // A parameter is shown when it has no controlling parameter, when the controlling
                // one has no Watch, or when the controlling value is known and its BOOL is true. A
                // controlling value that has not been read yet hides the parameter.
                if (param.VisibilityParameter is null ||
                    param.VisibilityParameter.Watch is null ||
                    (param.VisibilityParameter.ValueUnion.HasValue && param.VisibilityParameter.ValueUnion.Value.BOOL))
                {
                    visibleParameters.Add(param);
                }

                // Controlling parameters are tracked only for parameters that also carry a
                // Visibility setting. A later change of their value re-runs processing through
                // OnVisibilityParameterChanged.
                if (param.Visibility is object && param.VisibilityParameter is object)
                {
                    visibilityParameters.Add(param.VisibilityParameter);
                }
            }
            // Parameters without a Watch of their own are dropped after the visibility test,
            // whatever their visibility.
            visibleParameters = visibleParameters.Where(item => item.Watch is object).ToList();

            // Subscriptions are added only after the list is complete, so each tracked entry gets
            // one handler per call.
            foreach (var item in visibilityParameters)
            {
                if (item.Watch is object)
                {
                    item.Watch.ValueChanged += OnVisibilityParameterChanged;
                }
            }

            return base.FilterVisibleParameters(visibleParameters, multiTagType);
        }

        /// <summary>
        /// New configurations default to Personal, one of the two types SaveWorkspace persists.
        /// </summary>
        protected override ConfigurationType GetDefaultConfigurationType()
            => ConfigurationType.Personal;

        protected override void LoadTags()
        {
            // Retrieve tags from profile
            var tags = new Dictionary<string, HashSet<string>>();

            // Tags are gathered per parameter name across all profiles into hash sets, so a tag
            // repeated in several profiles is kept once.
            foreach (var profile in Workspace.Profiles)
            {
                foreach (var parameter in profile.Parameters)
                {
                    foreach (var tag in parameter.Data.Tags)
                    {
                        // A parameter name gets a set only when it has at least one tag, so
                        // untagged parameters never appear as keys.
                        if (!tags.Keys.Contains(parameter.Name))
                        {
                            tags[parameter.Name] = new HashSet<string>();
                        }
                        tags[parameter.Name].Add(tag);
                    }
                }
            }

            // Assign tags
            foreach (var parameterName in tags.Keys)
            {
                // The workspace parameter is looked up by name. Names that exist only in profiles,
                // with no workspace parameter, are skipped.
                var currentParameter = Workspace.GetParameter(parameterName);
                if (currentParameter is null)
                {
                    continue;
                }

                foreach (var paramTag in tags[parameterName])
                {
                    // Tags the parameter already has are skipped, so re-running LoadTags does not
                    // add duplicates.
                    if (currentParameter.HasTag(paramTag))
                    {
                        continue;
                    }

                    // GetOrAddTag returns the shared tag object for this name, so parameters
                    // carrying the same tag share one instance.
                    var tag = GetOrAddTag(paramTag);
                    currentParameter.Tags.Add(tag);
                }
            }

            // Fixed entries wrap whatever AvailableTags already holds: All goes to index 0,
            // Favourites to index 1, and Untagged to the end. For example, existing tags X and Y
            // become All, Favourites, X, Y, Untagged.
            AvailableTags.Insert(0, new ParameterTag(() => CommissioningStrings.All)
            {
                HasIcon = true,
                IconSource = FILTER_CLEAR_ICON
            });
            AvailableTags.Insert(1, new ParameterTag(() => CommissioningStrings.Favourites)
            {
                HasIcon = true,
                IconSource = STAR
            });
            AvailableTags.Insert(AvailableTags.Count(), new ParameterTag(() => CommissioningStrings.Untagged)
            {
                HasIcon = true,
                IconSource = UNTAGGED
            });
        }

        protected override Errs LoadWorkspace(WorkspaceData workspaceData)
        {
            // The extra setup below runs only when the base load succeeded; otherwise the base
            // error is returned unchanged.
            var result = base.LoadWorkspace(workspaceData);
            if (result.NotOk())
            {
                return result;
            }

            // Multistate data is loaded from the product folder that SetProductPath chose during
            // the target load.
            IoC.Instance.Resolve<MultistateService>().Load(Paths.MultistateFolder);

            // UI, manuals and languages are set up from the newly loaded workspace and its product
            // paths.
            InitializeDynamicUi();
            InitializeManuals();
            InitializeLanguages();

            return Errs.Ok;
        }

        protected override bool OnTargetConnected(RuntimeTarget target, LoadingOperation operation)
        {
            // The workspace load is started but not awaited, so true is returned as soon as the
            // base accepted the connection, while loading continues in the loading service.
            if (base.OnTargetConnected(target, operation))
            {
                LoadWorkspaceFromTargetAsync(target);

                return true;
            }

            return false;
        }

        protected override void OnTargetDisconnected(RuntimeTarget target, LoadingOperation operation)
        {
            // Device identity is cleared first. Closing an open workspace then prompts to save and
            // resets the session state before the base handles the disconnect.
            TargetOemInfo = default;
            ProjectVersion = null;

            if (Workspace.IsOpen)
            {
                CloseWorkspace();
            }

            IsConnectionAlive = false;

            base.OnTargetDisconnected(target, operation);
        }

        public override void SaveWorkspace()
        {
            // Nothing is written unless an open workspace has unsaved changes.
            if (!Workspace.IsOpen || !Workspace.IsModified)
            {
                return;
            }

            // Only Personal and Cloned configurations are persisted; Original ones always come
            // from the content package.
            var cfgToWrite = Workspace.Save().Configurations
                .Where(item => item.Type == ConfigurationType.Personal || item.Type == ConfigurationType.Cloned);

            // The personal configurations folder may not exist yet for a newly seen product, so it
            // is created on demand.
            var directory = PersonalPaths.ConfigurationsFolder;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Removing configuration deleted
            foreach (var config in removedConfigurations)
            {
                // Files of removed configurations are deleted before the remaining ones are
                // written. A configuration removed and then re-added under the same name is
                // therefore deleted first and written again, so its file survives.
                var fileName = $"{config.Name}{(config.Type == ConfigurationType.Cloned ? ".stclone" : ".stconfiguration")}";
                FileUtils.DeleteSafe(PathUtils.Combine(PersonalPaths.ConfigurationsFolder, fileName));
            }

            // Saving configuration changed
            foreach (var personalConfig in cfgToWrite)
            {
                // The file name is the configuration name plus an extension chosen by type. For
                // example, a Cloned "Line2" is saved as Line2.stclone and a Personal "Line2" as
                // Line2.stconfiguration.
                var cfgFilePath = PathUtils.Combine(directory, $"{personalConfig.Name}{(personalConfig.Type == ConfigurationType.Cloned ? ".stclone" : ".stconfiguration")}");
                personalConfig.Save(cfgFilePath, true);
            }
        }

        public override bool SetCurrentTime()
            => SetTime(DateTime.UtcNow, TimeZoneInfo.Local, ActiveProfile);

        protected override void LoadUserSettings()
        {
            // Same file that SaveUserSettings writes, in the personal version folder of the
            // current product.
            var settingsFile = PathUtils.Combine(PersonalPaths.VersionFolder, "settings.user");
            LoadUserSettings(settingsFile);
        }

        protected override void SaveUserSettings()
        {
            // Without an open workspace there are no user settings to store, so the file is left
            // untouched.
            if (Workspace is null || !Workspace.IsOpen)
            {
                return;
            }

            var workspaceUserOptionsData = StoreUserSettings();

            var path = PathUtils.Combine(PersonalPaths.VersionFolder, "settings.user");

            if (!string.IsNullOrEmpty(path))
            {
                // The version folder may not exist yet for a new product, so it is created before
                // the XML is written.
                DirectoryUtils.CreateDirIfNeeded(Path.GetDirectoryName(path));

                var xml = workspaceUserOptionsData.ToXml();
                xml.Save(path);
            }
        }

        protected override bool IsConfigurationReadOnly(Configuration cfg)
        {
            // Original configurations are always read-only; every other type defers to the base
            // rule.
            return cfg.Type == ConfigurationType.Original || base.IsConfigurationReadOnly(cfg);
        }
        #region Testa methods
        /// <summary>
        /// Does nothing here. The load path calls it without awaiting the returned task, so an
        /// exception raised by an override is not observed by those callers.
        /// </summary>
        public async virtual Task Close(bool navigate = true)
        {
            await Task.CompletedTask;
        }
        protected bool OnTestaTargetConnected(RuntimeTarget target, LoadingOperation operation)
        {
            // Same flow as OnTargetConnected, exposed as a separate method: the load starts only
            // when the base accepts the connection.
            if (base.OnTargetConnected(target, operation))
            {
                LoadWorkspaceFromTargetAsync(target);

                return true;
            }

            return false;
        }
        /// <summary>
        /// Application code to be run when the whole page has finished loading.
        /// </summary>
        public virtual void OnLoadCompleted()
        {
            // Stamps the start of the connection used by CloseWorkspace for its duration
            // telemetry. The target load calls this as its last step, just before monitoring
            // starts.
            ConnectionDateTime = DateTime.UtcNow;
        }
        #endregion Testa methods
        protected override void OnActiveProfileChanged(Profile profile)
        {
            base.OnActiveProfileChanged(profile);

            // Skipped for null and the NoProfile placeholder. For a real profile, set-time support
            // is computed, and configuration and clone features are enabled only if some parameter
            // carries the matching attribute.
            if (!(profile is null) && profile != NoProfile)
            {
                InitializeSetTime();

                IsConfigurationAvailable = profile.Parameters.Any(p => p.HasAttribute(ParameterAttributes.IsConfigurationParameter));
                IsCloneAvailable = profile.Parameters.Any(p => p.HasAttribute(ParameterAttributes.IsClonableParameter));
            }
        }

        protected override void OnActiveConfigurationChanged(Configuration configuration)
        {
            // Copying is allowed only for a real configuration that is neither Original nor
            // Cloned. The flag is set before the base call, so it is already current while the
            // base handles the change.
            CanCopyConfiguration = configuration != NoConfiguration && configuration.Type != ConfigurationType.Original && configuration.Type != ConfigurationType.Cloned;
            base.OnActiveConfigurationChanged(configuration);
        }

        protected virtual ProfileData RetrieveProfile(CancellationToken? token = null)
        {
            // Fallback used when neither the cache nor the device supplies a profile: the user
            // picks one .stprofile from the Profiles folder under Documents.
            var dir = PathUtils.Combine(PlatformService.DocumentsDirectory, "Profiles");
            var file = DialogService.BrowseFile(new DialogFileSettings(CommissioningStrings.OpenProfile, null, ".stprofile", CommissioningStrings.Profile, dir, false));
            // Cancelling the dialog or returning an empty selection yields null, which the caller
            // treats as "no profile added".
            if (file is null || file.Length == 0 || string.IsNullOrEmpty(file[0]))
            {
                return null;
            }

            var profile = SecuredData<ProfileData>.Load(file[0]);
            return profile;
        }

        protected override void RemoveConfiguration(Configuration configuration)
        {
            base.RemoveConfiguration(configuration);
            removedConfigurations.Add(configuration);
        }

        protected virtual Profile SelectProfile(out string password, CancellationToken? token = null)
        {
            password = null;
            // With no profiles, this is null and no dialog appears, so null is returned.
            Profile profile = Workspace.Profiles.FirstOrDefault();
            // The dialog appears only when there is a choice or a password to enter. For example,
            // one profile without password is returned at once with password null, while two
            // profiles always show the dialog.
            if (Workspace.Profiles.Count > 1 || (profile?.Password is object))
            {
                var dialog = new ProfileLoginViewModel
                {
                    Profiles = Workspace.Profiles.ToArray(),
                    Title = CommissioningStrings.ProfileSelection,
                    SelectedProfile = profile
                };

                // Cancelling logs and shows an access-denied message, then returns null, which
                // TryAccessToProfile treats as giving up.
                if (dialog.AppearDialog() != DialogResult.Ok)
                {
                    DebugLogsUtils.WriteLine(CommissioningStrings.AccessDenied + ":" + CommissioningStrings.LoginCanceled);
                    DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.LoginCanceled, CommissioningStrings.AccessDenied, DialogMessageType.Error, DialogButton.OK, token));
                    return null;
                }

                profile = dialog.SelectedProfile;
                // The typed password is passed out only for protected profiles; for others it
                // stays null.
                if (profile.Password is object)
                {
                    password = dialog.Password;
                }
            }

            return profile;
        }

        protected virtual void UpdateFirmware()
        {
            // Only logs and shows an information message. Callers return right after it, so the
            // load stops without closing the workspace.
            DebugLogsUtils.WriteLine(CommissioningStrings.AccessDenied + ":" + CommissioningStrings.UpdateFirmwareMandatory);
            DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.UpdateFirmwareMandatory, CommissioningStrings.AccessDenied, DialogMessageType.Information, DialogButton.OK));
        }

        public virtual string[] GetLanguagesToDownload()
        {
            // Keeps the part of each configured culture name before the first hyphen. For example,
            // "en-US" becomes "en" and "it" stays "it".
            return ApplicationOptions.AvailableLanguages.Values.Select(lang => lang.Split('-').First()).ToArray();
        }
        public virtual string[] GetCategoriesToDownload()
        {
            // Content categories requested from the package provider during the target load.
            return new string[] {
                WorkspacePackageProvider.CATEGORY_CLONING,
                WorkspacePackageProvider.CATEGORY_CONFIGURATIONS,
                WorkspacePackageProvider.CATEGORY_I18N,
                WorkspacePackageProvider.CATEGORY_PROFILES,
                WorkspacePackageProvider.CATEGORY_VARIABLES_MODEL
            };
        }
        public virtual string GetCategoryTargetToDownload()
        {
            // Value passed to EnsureWorkspacePackage as the target category.
            return CATEGORY_TARGET;
        }

        public virtual string GetDeviceIdiom()
        {
            // Device idiom passed to EnsureWorkspacePackage.
            return DESKTOP_IDIOM;
        }

        public virtual string GetEnvironment()
        {
            // Null here. The connect telemetry then reports "PUBLIC" as the environment.
            return null;
        }

        public virtual string GetTenant()
        {
            return null;
        }

        public virtual Task<string> GetToken()
        {
            // Completed task with a null token; derived classes can supply one for the package
            // download.
            return Task.FromResult((string)null);
        }

        public virtual bool CheckPackageValidity()
        {
            // False here, so a missing product manifest does not stop the load unless an override
            // returns true.
            return false;
        }

        public virtual uint GetLastManagedTargetLogDate()
        {
            // Passed to RetrieveLogs as the last managed log date; 0 here.
            return 0;
        }

        /// <summary>
        /// Does nothing here. RetrieveLogsFromTarget calls it with each successful log download, so
        /// overrides can store the logs.
        /// </summary>
        public virtual void StorePeriodicLogsOnLocalCache(CommissioningInfo commissioningInfo, DeviceLogs deviceLogs, ulong serialNumber)
        {

        }

        public virtual async Task ClearOldCachedLogs()
        {
            // Completes immediately here.
            await Task.CompletedTask;
        }
        public virtual string GenerateDefaultConfigurationName()
        {
            // Empty here; derived classes may produce a name.
            return string.Empty;
        }

        public virtual string GetMissingContentMessage()
        {
            // Message shown when required content for the target is missing.
            return CommissioningStrings.MissingDataForTargetCommunication;
        }

        protected virtual ConfigurationData[] LoadConfigurations()
        {
            var cfg = new List<ConfigurationData>();

            // Configurations from the cloud cache are read first and personal ones after them, so
            // the array lists cache entries before personal ones.
            if (Directory.Exists(Paths.ConfigurationsFolder))
            {
                // Union merges the two extension searches and removes only identical paths.
                // Same-named configurations from the cache and personal folders both end up in the
                // result.
                foreach (var file in Directory.GetFiles(Paths.ConfigurationsFolder, "*.stconfiguration").Union(Directory.GetFiles(Paths.ConfigurationsFolder, "*.stclone")))
                {
                    var configuration = SecuredData<ConfigurationData>.Load(file);

                    cfg.Add(configuration);
                }
            }


            if (Directory.Exists(PersonalPaths.ConfigurationsFolder))
            {
                foreach (var file in Directory.GetFiles(PersonalPaths.ConfigurationsFolder, "*.stconfiguration").Union(Directory.GetFiles(PersonalPaths.ConfigurationsFolder, "*.stclone")))
                {
                    var personalConfiguration = SecuredData<ConfigurationData>.Load(file);

                    cfg.Add(personalConfiguration);
                }
            }

            return cfg.ToArray();
        }

        protected virtual ProfileData[] LoadProfiles(CommissioningInfo commissioningInfo)
        {
            var profilesList = new List<ProfileData>();
            // Without a profiles folder in the cache, an empty array is returned and the caller
            // relies on device or user profiles.
            if (Directory.Exists(Paths.ProfilesFolder))
            {
                // Retrieve localized descriptions
                var files = Directory.GetFiles(Paths.ProfilesFolder, "*.csv");
                Dictionary<string, List<string>> labels = new Dictionary<string, List<string>>();
                List<string> languages = new List<string>();

                // Localized names are read only when exactly one CSV file is present; with none or
                // several, profiles keep only their plain names.
                if (files is object && files.Length == 1)
                {
                    labels = CsvUtils.ReadFromCSV(files.FirstOrDefault());
                    // The first CSV entry's values are used as language codes, in column order.
                    languages = labels.FirstOrDefault().Value ?? new List<string>();
                }

                // Retrieve profiles
                foreach (var file in Directory.GetFiles(Paths.ProfilesFolder, "*.stprofile"))
                {
                    ProfileData profile = SecuredData<ProfileData>.Load(file);

                    // ProfileMatch returns an error string on mismatch and null on match, so a
                    // string result means the profile belongs to another application and is
                    // skipped.
                    if (ProfileMatch(profile, commissioningInfo.Info) is string)
                    {
                        continue;
                    }

                    // For a profile whose name is a CSV key, language i maps to label i, and the
                    // language key is lowercased. For example, languages [EN-US, IT-IT] and a row
                    // "Service" with values [a, b] give {"en-us": a, "it-it": b}.
                    if (labels.ContainsKey(profile.Name))
                    {
                        profile.LocalizedNames = new Dictionary<string, string>();
                        for (int i = 0; i < languages.Count(); i++)
                        {
                            profile.LocalizedNames.Add(languages[i]?.ToLower(), labels[profile.Name][i]);
                        }
                    }
                    profilesList.Add(profile);
                }
            }

            return profilesList.ToArray();
        }

        protected virtual LanguageData[] LoadLanguages()
        {
            List<LanguageData> embeddedLanguageList = new List<LanguageData>();
            if (Directory.Exists(Paths.LocalizationsFolder))
            {
                // Only the first .sti18n file found is read; any others are ignored.
                var i18nFile = Directory.GetFiles(Paths.LocalizationsFolder, "*.sti18n").FirstOrDefault();
                if (i18nFile is object)
                {
                    var i18ndata = InternationalizationData.Load(i18nFile);

                    foreach (var language in i18ndata.Languages)
                    {
                        embeddedLanguageList.Add(language);
                    }
                }
            }
            // Empty when the folder or file is missing. The target load then asks the device for
            // its languages.
            return embeddedLanguageList.ToArray();
        }

        public virtual void SetProjectTopic(string prjGuid)
        {
        }

        protected override void ToggleCfgComparingMode()
        {
            // Compares configurations using the active profile.
            ToggleCfgComparingMode(ActiveProfile);
        }

        protected override void InitializeSetTime()
        {
            // Reset first, so the feature stays off for null or NoProfile.
            IsSetTimeAvailable = false;
            if ((ActiveProfile is object) && (ActiveProfile != NoProfile))
            {
                // Attributes come only from monitored parameters, meaning those with a Watch.
                var attFlags = ActiveProfile
                    .Parameters
                    .Where(p => p.Watch is object)
                    .SelectMany(p => p.Attributes);

                // All three attributes must be present, but they can sit on different parameters.
                IsSetTimeAvailable = attFlags.Contains(ParameterAttributes.IsParameterCAL3Setting)
                                  && attFlags.Contains(ParameterAttributes.IsParameterCANAddressing)
                                  && attFlags.Contains(ParameterAttributes.IsTimeParameter);
            }
        }

        protected string ProfileMatch(ProfileData profile, ApplicationInfo info)
        {
            // Returns error text instead of a bool: null means the profile's application GUID
            // equals the device's. A profile without Info always mismatches.
            if (profile.Info is null || !profile.Info.Guid.Equals(info.Guid))
            {
                return CommissioningStrings.ProfileInvalidForApplication;
            }
            return null;
        }

        protected Profile TryAccessToProfile(CancellationToken? token = null)
        {
            Profile activeProfile = null;
            // Repeats until a profile is accepted or the user gives up, in which case null is
            // returned.
            while (activeProfile is null)
            {
                activeProfile = SelectProfile(out string profilePwd, token);

                // Cancel profile login
                if (activeProfile is null)
                {
                    break;
                }

                // Password is mandatory
                if (activeProfile.Password is object && profilePwd is null)
                {
                    activeProfile = null;
                    if (Workspace.Profiles.Count > 1)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }

                // Check password if mandatory
                if (activeProfile.Password is object)
                {
                    var pwdParam = activeProfile.Password;

                    // The typed text is converted to the parameter's encoded value. A non-empty
                    // returned string is treated as a failed conversion.
                    var encodedPwd = pwdParam.ParseAndConvertValue(profilePwd, out ValueUnion encodedUnion);

                    // The stored password is read from the device through the parameter's Watch,
                    // so the check depends on the live connection.
                    var readEncodedPwd = TryReadParameterValue(pwdParam);

                    // Access is denied if conversion produced a message, the device value could
                    // not be read, or the two encoded values differ. The loop then shows the
                    // selection dialog again.
                    if (!string.IsNullOrEmpty(encodedPwd) || !readEncodedPwd.HasValue || !readEncodedPwd.Equals(encodedUnion))
                    {
                        DebugLogsUtils.WriteLine(CommissioningStrings.AccessDenied + ":" + CommissioningStrings.WrongPassword);
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.WrongPassword, CommissioningStrings.AccessDenied, DialogMessageType.Error, DialogButton.OK, token));
                        activeProfile = null;
                    }
                }
            }

            return activeProfile;
        }

        protected WorkspaceData TryGetWorkspaceData(CommissioningInfo commissioningInfo)
        {
            // A null commissioning info means no workspace data can be built.
            if (commissioningInfo is null)
            {
                return null;
            }

            // RETRIEVE CLONABLE PARAMETERS
            var parametersPath = PathUtils.Combine(Paths.CloningFolder, "Parameters.xml");
            // When cloning/Parameters.xml exists, cloning is enabled. Each listed parameter that
            // the device also reports gets the IsClonableParameter bit OR-ed in, before
            // conversion, so the flag carries into the workspace data.
            if (Directory.Exists(Paths.CloningFolder) &&
                File.Exists(parametersPath))
            {
                CanClone = true;
                ProfileData profile = SecuredData<ProfileData>.Load(parametersPath);
                foreach (var item in profile.Parameters)
                {
                    ParameterInfo parInfo = commissioningInfo.GetParameter(item.Name);
                    if (parInfo is object)
                    {
                        parInfo.Attributes |= (ulong)ParameterAttributes.IsClonableParameter;
                    }
                }
            }

            // Languages, profiles and configurations all come from cached files under the product
            // paths that were set earlier in the load.
            return WorkspaceConverter.ToWorkspaceData(commissioningInfo, ProductManifest?.PackageMeaningufulName, LoadLanguages(), LoadProfiles(commissioningInfo), LoadConfigurations());
        }

        protected ValueUnion? TryReadParameterValue(Parameter parameter)
        {
            // Null when the parameter is not monitored or the read fails, so callers cannot tell
            // those two cases apart.
            if (parameter.Watch is null)
            {
                return null;
            }

            if (parameter.Watch.Read(out ValueUnion? value))
            {
                return value;
            }

            return null;
        }

        protected virtual void LoadWorkspaceFromTargetAsync(RuntimeTarget target)
        {
            LoadingOperation operation = null;
            string autoconnectingOperationMessage = string.Empty;
            string autoconnectingOperationTitle = string.Empty;

            // In auto-connect mode, the new operation copies the message, title and hidden flag of
            // the last operation in the loading service. Manual connects show step 1 of 4 instead.
            if (IsAutoConnecting)
            {
                var loadingService = IoC.Instance.Resolve<ILoadingService>();
                var autoconnectingOperation = loadingService.Operations.LastOrDefault();
                autoconnectingOperationMessage = autoconnectingOperation.Message;
                autoconnectingOperationTitle = autoconnectingOperation.Title;

                operation = new LoadingOperation(autoconnectingOperation.Message, autoconnectingOperation.Title)
                {
                    Hidden = autoconnectingOperation.Hidden
                };
            }
            else
            {
                operation = new LoadingOperation(CommissioningStrings.RetrieveDevInfo, string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 4));
            }

            // The user can cancel. The flag is checked between steps, and each check closes and
            // returns.
            operation.Cancelable = true;

            LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                // Telemetries variables
                var cts = new CancellationTokenSource();
                // Any close or loss of the connection cancels this token. It is passed to the
                // profile file dialog and the profile login, so those dialogs can stop.
                EventHandler onDisconnection = (sender, e) => cts.Cancel();

                IFirebasePerformanceService performance = IoC.Instance.Resolve<IFirebasePerformanceService>();
                try
                {
                    performance?.StartTrace("Perf_ConnectSteps");

                    if (target?.Master is object)
                    {
                        // Subscribed for this load only; the finally block removes both handlers.
                        target.Master.OnConnectionClose += onDisconnection;
                        target.Master.OnConnectionLost += onDisconnection;
                    }

                    // Handle to manage disconnection when this function is ended

                    CloseWorkspace();

                    // The previous workspace was closed just above, so the new session state
                    // starts empty.
                    IsConnectionAlive = true;

                    currentTarget = target;

                    // Check FW sanity
                    target.Master.GetRTOption(RTOptions.IsSafe, out object isSafeRT);
                    // A nonzero IsSafe byte stops the load after a firmware message. Close is not
                    // called on this path.
                    if (isSafeRT is byte isSafe && isSafe != 0)
                    {
                        UpdateFirmware();
                        return;
                    }

                    // Same pattern repeats after each long step: a cancelled operation starts
                    // Close without awaiting it and ends the load.
                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // In Autonnecting, we need another operation because
                    // the one from PollingService is closed to free the UI thread after 3s when the connection takes time
                    LoadingOperation tmpOperation;
                    // In auto-connect mode each long step runs under its own cancellable
                    // sub-operation. The main operation's Cancelled event is forwarded to it, and
                    // the handler is removed afterwards so later cancels do not reach a finished
                    // step.
                    if (IsAutoConnecting)
                    {
                        tmpOperation = new LoadingOperation
                        {
                            Cancelable = true
                        };

                        EventHandler tmpOperationCancelled = (sender, e) => tmpOperation.IsCanceled = true;
                        operation.Cancelled += tmpOperationCancelled;
                        CurrentCommissioningInfo = RetrieveCommissioningInfo(currentTarget, tmpOperation);
                        operation.Cancelled -= tmpOperationCancelled;
                    }
                    else
                    {
                        CurrentCommissioningInfo = RetrieveCommissioningInfo(currentTarget, operation);
                    }

                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // A null commissioning info is reported as a firmware problem.
                    if (CurrentCommissioningInfo is null)
                    {
                        UpdateFirmware();
                        return;
                    }

                    ApplicationInfo = CurrentCommissioningInfo.Info;

                    // Retrieve profiles (only authenticated from our side, '.stprofile' extension)
                    string val;
                    ProfileData[] profiles = null;

                    if (IsAutoConnecting)
                    {
                        LoadingOperation tmpOperationGetProfile = new LoadingOperation
                        {
                            Cancelable = true
                        };

                        EventHandler tmpOperationGetProfileCancelled = (sender, e) => tmpOperationGetProfile.IsCanceled = true;
                        operation.Cancelled += tmpOperationGetProfileCancelled;

                        profiles = RetrieveProfiles(currentTarget, tmpOperationGetProfile);

                        operation.Cancelled -= tmpOperationGetProfileCancelled;
                    }
                    else {
                        profiles = RetrieveProfiles(currentTarget, operation);
                    }

                    // Device profiles whose application GUID differs from the connected
                    // application are dropped.
                    profiles = profiles.Where(profile => string.IsNullOrEmpty(ProfileMatch(profile, CurrentCommissioningInfo.Info))).ToArray();

                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // Reading the OEM info returns error text. A non-empty result ends the load
                    // without a message.
                    var sanityResult = currentTarget.Master.GetRTOption(RTOptions.OemInfo, out object oemInfoObj);
                    if (!string.IsNullOrEmpty(sanityResult))
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }
                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    string benchmarkMsg = "{0}";
                    // Milliseconds since the operation started, sent as the first step's
                    // telemetry. For example, 1530.7 ms becomes "1530", since the cast truncates
                    // and the format string only inserts the number.
                    long pollingDownloadTime = (long)((DateTime.Now - operation.StartTime).Value.TotalMilliseconds);
                    string performanceTelemetries = string.Format(benchmarkMsg, pollingDownloadTime);

                    if (!IsAutoConnecting)
                    {
                        operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 4);
                        operation.Message = CommissioningStrings.CheckingCloudContent;
                    }

                    TargetOemInfo = (OemInfo)oemInfoObj;
                    ProjectVersion = CurrentCommissioningInfo.Info.Version;

                    // OV_OemID is used when valid, else OemId. Machine code follows the same
                    // choice below, so both values come from the same record.
                    var OemID = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_OemID : TargetOemInfo.OemId;
                    // A non-empty whitelist must contain the OEM id as a string; an empty
                    // whitelist accepts every OEM. Verbose debug adds a troubleshooting button to
                    // the warning.
                    if (CommissioningConstants.Whitelist_OEMID.Count > 0 && !CommissioningConstants.Whitelist_OEMID.Contains(OemID.ToString()))
                    {
                        if (PlatformService.IsVerboseDebugEnabled)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.MissingOrInvalidOemIDError, null, new Action[]
                            {
                                null,
                                new Action(() => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.MissingOrInvalidOemIDErrorCause, TroubleshootingStrings.MissingOrInvalidOemIDErrorDevSuggestion))),
                            }, DialogMessageType.Warning, DialogButton.OKTroubleshooting));
                        }
                        else
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.MissingOrInvalidOemIDError, DialogMessageType.Warning, DialogButton.OK));
                        }
                        Close().ConfigureAwait(false);
                        return;
                    }

                    var machineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
                    // Both path roots are switched to this product before any package, manifest or
                    // file access, since every later load reads folders under them.
                    Paths.SetProductPath(OemID, CurrentCommissioningInfo.Info.Guid, CurrentCommissioningInfo.Info.Version, machineCode);
                    PersonalPaths.SetProductPath(OemID, CurrentCommissioningInfo.Info.Guid, CurrentCommissioningInfo.Info.Version, machineCode);

                    // The package is ensured with the same arguments in both modes. Auto-connect
                    // only wraps the call in a hidden, linked sub-operation. A non-empty returned
                    // string is an error message.
                    if (IsAutoConnecting)
                    {
                        LoadingOperation tmpEnsureWorkspacePackageOperation = new LoadingOperation(autoconnectingOperationMessage, autoconnectingOperationTitle)
                        {
                            Cancelable = true,
                            Hidden = true
                        };

                        EventHandler tmpEnsureWorkspacePackageCancelled = (sender, e) => tmpEnsureWorkspacePackageOperation.IsCanceled = true;
                        operation.Cancelled += tmpEnsureWorkspacePackageCancelled;

                        var plaformService = PlatformService;
                        var paths = Paths;
                        var tmpOper = tmpEnsureWorkspacePackageOperation;
                        var updatePackage = IsEnabledAutoPacketUpdate(RegistryService, ConnectivityProfilesService);
                        var deviceIdiom = GetDeviceIdiom();
                        var categoryTarget = GetCategoryTargetToDownload();
                        var categories = GetCategoriesToDownload();
                        var languages = GetLanguagesToDownload();
                        var environment = GetEnvironment();
                        var tenant = GetTenant();
                        var token = await GetToken();
                        val = await WorkspacePackageProvider.EnsureWorkspacePackage(plaformService, paths, tmpOper, updatePackage, deviceIdiom, categoryTarget, categories, languages, environment, tenant, token);

                        operation.Cancelled -= tmpEnsureWorkspacePackageCancelled;
                    }
                    else
                    {
                        var plaformService = PlatformService;
                        var paths = Paths;
                        var oper = operation;
                        var updatePackage = IsEnabledAutoPacketUpdate(RegistryService, ConnectivityProfilesService);
                        var tenant = GetTenant();
                        var environment = GetEnvironment();
                        var categories = GetCategoriesToDownload();
                        var languages = GetLanguagesToDownload();
                        var categoryTarget = GetCategoryTargetToDownload();
                        var deviceIdiom = GetDeviceIdiom();
                        var token = await GetToken();
                        val = await WorkspacePackageProvider.EnsureWorkspacePackage(plaformService, paths, oper, updatePackage, deviceIdiom, categoryTarget, categories, languages, environment, tenant, token);
                    }

                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // A package error is shown but does not end the load; the cached content may
                    // still be usable. The project topic is set only when the package step
                    // succeeded.
                    if (!string.IsNullOrEmpty(val))
                    {
                        DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + val);
                        if (PlatformService.IsVerboseDebugEnabled)
                        {
                            if (val.Contains(CommissioningStrings.DownloadFailed))
                            {
                                DialogService.ShowMessage(new DialogMessageSettings(val, ComponentsStrings.Error, new Action[]
                                {
                                null,
                                new Action(() => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.DownloadFailedCause, TroubleshootingStrings.DownloadFailedSuggestion))),
                                }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                            }
                            else
                            {
                                DialogService.ShowMessage(new DialogMessageSettings(val, ComponentsStrings.Error, new Action[]
                                {
                                null,
                                new Action(() => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.InvalidContentCause, TroubleshootingStrings.InvalidContentDevSuggestion))),
                                }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                            }                           
                        }
                        else
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(val, ComponentsStrings.Error, DialogMessageType.Error, DialogButton.OK));
                        }                        
                    }
                    else
                    {
                        SetProjectTopic(CurrentCommissioningInfo.Info.Guid.ToString());
                    }

                    // The manifest is read from the cache whether or not the download succeeded.
                    // Verbose mode also shows its details.
                    ProductManifest = ProductManifest.Load(Paths.ManifestFilePath);
                    if (PlatformService.IsVerboseDebugEnabled && ProductManifest is object)
                    {
                        ShowDebugInfo(ProductManifest);
                    }

                    // Active only when CheckPackageValidity is overridden to return true. When
                    // IsPriberoUser is set, the load continues despite the missing manifest.
                    if (CheckPackageValidity() && ProductManifest is null)
                    {
                        DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + GetMissingContentMessage());
                        if (PlatformService.IsVerboseDebugEnabled)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(GetMissingContentMessage(), CommissioningStrings.Error, new Action[]
                            {
                                null,
                                new Action(() => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.MissingProductManifestCause, TroubleshootingStrings.MissingProductManifestSuggestion))),
                            }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                        }
                        else
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(GetMissingContentMessage(), CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
                        }  

                        if (!IsPriberoUser)
                        {
                            Close().ConfigureAwait(false);
                            return;
                        }
                    }
                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // Built from cached files; null only when the commissioning info is null.
                    CurrentWorkspaceData = TryGetWorkspaceData(CurrentCommissioningInfo);
                    if (CurrentWorkspaceData is null)
                    {
                        DebugLogsUtils.WriteLine(CommissioningStrings.DownloadFailed ?? "");
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.DownloadFailed, DialogMessageType.Warning, DialogButton.OK));
                        Close().ConfigureAwait(false);
                        return;
                    }
                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // Check workspace data sanity
                    if (!currentTarget.Master.IsConnected())
                    {
                        // The device may have dropped during the downloads, so the connection is
                        // checked before device reads continue.
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // Languages are requested from the device only when the cache supplied none.
                    // Entries are merged by name so each language appears once.
                    if (CurrentWorkspaceData.Languages == null || CurrentWorkspaceData.Languages.Length == 0)
                    {
                        LanguageData[] embeddedLanguages;
                        if (IsAutoConnecting)
                        {
                            LoadingOperation tmpOperationGetLanguage = new LoadingOperation
                            {
                                Cancelable = true
                            };

                            EventHandler tmpOperationGetLangCancelled = (sender, e) => tmpOperationGetLanguage.IsCanceled = true;
                            operation.Cancelled += tmpOperationGetLangCancelled;

                            embeddedLanguages = RetrieveLanguages(currentTarget, tmpOperationGetLanguage);

                            operation.Cancelled -= tmpOperationGetLangCancelled;
                        }
                        else
                        {
                            embeddedLanguages = RetrieveLanguages(currentTarget, operation);
                        }
                        var embeddedLanguageList = new List<LanguageData>(CurrentWorkspaceData.Languages ?? new LanguageData[0]);

                        foreach (var embeddedLanguage in embeddedLanguages)
                        {
                            if (!embeddedLanguageList.Any(item => item.Name == embeddedLanguage.Name)) // avoid super-script multiple addition languages
                            {
                                embeddedLanguageList.Add(embeddedLanguage);
                            }
                        }

                        CurrentWorkspaceData.Languages = embeddedLanguageList.ToArray();
                    }

                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // Cached profiles come first, and device profiles are added only under names
                    // not already present, so a cached profile wins over a same-named device one.
                    var profileList = new List<ProfileData>(CurrentWorkspaceData.Profiles);

                    foreach (var embeddedProfile in profiles)
                    {
                        if (!profileList.Any(item => item.Name == embeddedProfile.Name))
                        {
                            profileList.Add(embeddedProfile);
                        }
                    }

                    // As a last resort, the user picks a profile file. A file for another
                    // application is reported and aborts the load; cancelling adds nothing.
                    if (profileList.Count == 0)
                    {
                        ProfileData selectedProfile = RetrieveProfile(cts.Token);

                        if (selectedProfile is object)
                        {
                            val = ProfileMatch(selectedProfile, CurrentCommissioningInfo.Info);
                            if (!string.IsNullOrEmpty(val))
                            {
                                DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + val);

                                if (PlatformService.IsVerboseDebugEnabled)
                                {
                                    DialogService.ShowMessage(new DialogMessageSettings(val, CommissioningStrings.Error, new Action[]
                                    {
                                null,
                                new Action(() => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.ProfileInvalidForApplicationCause, null))),
                                    }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                                }
                                else
                                {
                                    DialogService.ShowMessage(new DialogMessageSettings(val, CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
                                }                                    

                                Close().ConfigureAwait(false);
                                return;
                            }

                            profileList.Add(selectedProfile);
                        }
                    }

                    // When IsPriberoUser is set, an extra profile holding every workspace
                    // parameter is added. Parameters found in the filtered set (default value, not
                    // read-only) also get IsConfigurationParameter, so they can be used in
                    // configurations.
                    if (IsPriberoUser)
                    {
                        var reservedProfile = new ProfileData("ReservedPriberoProfile")
                        {
                            Parameters = CurrentWorkspaceData.Parameters.Select(p => new ParameterData(p)).ToArray()
                        };
                        var clonableParams = CurrentWorkspaceData.Parameters.Where(item => item.Attributes is object && item.Attributes.Contains(ParameterAttributes.HasDefaultValue) && !item.ReadOnly);
                        foreach (var param in reservedProfile.Parameters)
                        {
                            if (clonableParams.Contains(param))
                            {
                                param.Attributes = param.Attributes.Concat(new[] { ParameterAttributes.IsConfigurationParameter }).ToArray();
                            }
                        }
                        profileList.Add(reservedProfile);
                    }

                    // With still no profile, there is nothing the user could log in to, so the
                    // load reports missing content and closes.
                    if (profileList.Count == 0)
                    {
                        DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + GetMissingContentMessage());
                        if (PlatformService.IsVerboseDebugEnabled)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(GetMissingContentMessage(), CommissioningStrings.Error, new Action[]
                            {
                                null,
                                new Action(() => DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.MissingDataForTargetCommunicationCause, TroubleshootingStrings.MissingDataForTargetCommunicationDevSuggestion)))
                            }, DialogMessageType.Error, DialogButton.OKTroubleshooting));
                        }
                        else
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(GetMissingContentMessage(), CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
                        }

                        Close().ConfigureAwait(false);
                        return;
                    }

                    CurrentWorkspaceData.Profiles = profileList.ToArray();

                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // The time is cumulative from the operation start, not per step. For example,
                    // 1530 followed by 4200 means the second step took 2670 ms.
                    pollingDownloadTime = (long)((DateTime.Now - operation.StartTime).Value.TotalMilliseconds);
                    string downloadTime = string.Format(benchmarkMsg, pollingDownloadTime);

                    // Logs are downloaded on connect only when the registry flag is set; it
                    // defaults to false, and then "0" is reported.
                    RegistryService.TryGetValue("LogMgmtDownloadOnConnection", out bool downloadLogsOnConnection, false);
                    string logsDownloadTime = "0";
                    if (downloadLogsOnConnection)
                    {
                        if (!IsAutoConnecting)
                        {
                            operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 3, 4);
                            operation.Message = CommissioningStrings.RetrievingDeviceLogs;
                        }

                        if (IsAutoConnecting)
                        {
                            LoadingOperation tmpOperationRetrieveLogs = new LoadingOperation(autoconnectingOperationMessage, autoconnectingOperationTitle)
                            {
                                Cancelable = true,
                                Hidden = true
                            };

                            EventHandler tmpOperationRetrieveLogsCancelled = (sender, e) => tmpOperationRetrieveLogs.IsCanceled = true;
                            operation.Cancelled += tmpOperationRetrieveLogsCancelled;

                            RetrieveLogsFromTarget(tmpOperationRetrieveLogs);

                            operation.Cancelled -= tmpOperationRetrieveLogsCancelled;
                        }
                        else
                        {
                            RetrieveLogsFromTarget(operation);
                        }

                        // Log download can outlast the connection, so the connection is checked
                        // again afterwards.
                        if (!currentTarget.Master.IsConnected())
                        {
                            Close().ConfigureAwait(false);
                            return;
                        }

                        logsDownloadTime = string.Format(benchmarkMsg, (long)((DateTime.Now - operation.StartTime).Value.TotalMilliseconds));
                    }

                    if (!IsAutoConnecting)
                    {
                        operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 4, 4);
                        operation.Message = CommissioningStrings.OpeningWorkspace;
                    }

                    // Calls the override above, so multistate data, dynamic UI, manuals and
                    // languages are also set up.
                    if (LoadWorkspace(CurrentWorkspaceData).NotOk())
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    if (operation is object && operation.IsCanceled)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    if (!currentTarget.Master.IsConnected())
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // The parameter layout is loaded before login, so the profile password check
                    // can read through the parameters' Watches.
                    LoadParametersLayout(currentTarget, false);

                    // Null means the user cancelled or gave up on the login, which ends the
                    // session.
                    Profile workingProfile = TryAccessToProfile(cts.Token);

                    if (workingProfile is null)
                    {
                        Close().ConfigureAwait(false);
                        return;
                    }

                    // Setting ActiveProfile runs OnActiveProfileChanged, which computes set-time,
                    // configuration and clone availability.
                    ActiveProfile = workingProfile;

                    // Start monitoring
                    foreach (var p in Workspace.Parameters)
                    {
                        // Every watched parameter of the workspace is monitored, not only those of
                        // the active profile.
                        if (p.Watch is object)
                        {
                            p.Watch.IsMonitored = true;
                        }
                    }

                    // The first-loop handler removes itself once it fires. The write-status
                    // handler is removed before being added, so repeated loads on the same memory
                    // keep a single subscription.
                    currentTarget.Memory.FirstMonitoringCompleted += MonitoringFirstLoopClosed;
                    currentTarget.Memory.WriteStatusChanged -= Memory_WriteStatusChanged;
                    currentTarget.Memory.WriteStatusChanged += Memory_WriteStatusChanged;

                    var wizardWarpper = WizardHelper.LoadAndValidate(Paths.WizardPath);
                    // The wizard's validation error text is stored in ErrorWizard, and val is
                    // reused to hold it.
                    ErrorWizard = val = wizardWarpper.Item1;
                    Wizard wizard = Wizard = wizardWarpper.Item2;

                    // Store telemetries data
                    var firebase = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
                    // Connection properties are attached before the Action_Connect event is
                    // logged, so they go with it.
                    firebase?.PutString("pribero_Connect_connection_type", $"{ConnectionType}");
                    firebase?.PutString("pribero_Connect_autoconnection", $"{IsAutoConnecting}");
                    firebase?.PutString("pribero_Connect_channel_password", IsChannelPasswordProtected.ToString());
                    firebase?.PutString("pribero_Connect_hw_core", "STONE");
                    firebase?.PutLong("pribero_Connect_hw_code", HWCode);
                    firebase?.PutLong("pribero_Connect_hw_type", MachineType);
                    firebase?.PutString("pribero_Connect_hw_os", DeviceInfo.FirmwareVersion ?? "");
                    firebase?.PutString("pribero_Connect_oem_id", Paths.OemId ?? "");
                    firebase?.PutString("pribero_Connect_machine_code", Paths.MachineCode ?? "");
                    firebase?.PutString("pribero_Connect_project_guid", $"{CurrentCommissioningInfo.Info.Guid}");
                    firebase?.PutString("pribero_Connect_project_ver", CurrentCommissioningInfo.Info.Version ?? "");
                    var cmEnvironment = GetEnvironment();
                    cmEnvironment = string.IsNullOrWhiteSpace(cmEnvironment) ? "PUBLIC" : cmEnvironment;
                    firebase?.PutString("pribero_Connect_cm_env", cmEnvironment ?? "");
                    firebase?.PutString("pribero_Connect_profile", ActiveProfile.Name ?? "");
                    firebase?.LogEvent("Action_Connect");

                    // Names and values pair by position: device info, then cumulative elapsed
                    // times after steps 1 to 3, then total time.
                    performance?.SendTrace(new[]
                        {
                            "pribero_ConnectSteps_deviceInfo",
                            "pribero_ConnectSteps_step1",
                            "pribero_ConnectSteps_step2",
                            "pribero_ConnectSteps_step3",
                            "pribero_ConnectSteps_step4",
                        },
                        new[]
                        {
                            string.Format("{0}|{1}|{2}|{3}",
                                HWCode,
                                MachineType,
                                CurrentCommissioningInfo.Info.Guid,
                                CurrentCommissioningInfo.Info.Version),
                            performanceTelemetries,
                            downloadTime,
                            logsDownloadTime,
                            string.Format(benchmarkMsg, (long)((DateTime.Now - operation.StartTime).Value.TotalMilliseconds))
                        });

                    // The connection is stamped before monitoring starts, marking the point where
                    // the load is complete.
                    OnLoadCompleted();
                    Monitoring?.Start();
                }
                catch (Exception ex)
                {
                    // Any exception stops the performance trace, logs the error with its stack,
                    // and shows details in verbose mode or a generic message otherwise. The
                    // session is then closed.
                    performance?.StopTrace();
                    DebugLogsUtils.WriteLine("Error on loading workspace:" + ex.Message + Environment.NewLine + ex.StackTrace);
                    LoggerService.Error("Error on loading workspace", ex);
                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings("Error on loading workspace:" + ex.Message + Environment.NewLine + ex.StackTrace, CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.UnableToOpenWorkspace, CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
                    }
                    Close().ConfigureAwait(false);
                }
                finally
                {
                    // Runs on every exit path, including early returns, so the cancellation
                    // handlers never outlive this load.
                    if (target?.Master is object)
                    {
                        target.Master.OnConnectionClose -= onDisconnection;
                        target.Master.OnConnectionLost -= onDisconnection;
                    }
                }
            });
        }

        private void Memory_WriteStatusChanged(object sender, bool e)
        {
            // Raised by the target memory when pending writes start or finish.
            WritePending = e;
        }

        private void OnVisibilityParameterChanged(object sender, WatchValue e)
        {
            // Any change of a controlling value re-runs ProcessParametersOperation with no
            // operation and WorkspaceContext.None.
            ProcessParametersOperation(null, WorkspaceContext.None);
        }

        private void MonitoringFirstLoopClosed(object sender, EventArgs eventArgs)
        {
            // One-shot handler: it unsubscribes itself from the memory that raised it.
            FirstMonitoringCompleted = true;

            if (sender is CommMemory mem)
            {
                mem.FirstMonitoringCompleted -= MonitoringFirstLoopClosed;
            }
        }

        private void OpenDocumentFolder()
            => TaskUtils.DoAction(() => PlatformService.OpenFilePath(Paths.DocumentsFolder));

        protected void InitializeAlarms()
        {
            // Both collections are rebuilt from scratch, so ids restart at 0.
            alarmsLogMap.Clear();
            AlarmsTroubleshooting.Clear();

            // Retrieving parameters of alarms
            var alarms = new List<Parameter>();
            // Active profile parameters carrying any of the three alarm attributes are collected
            // first.
            foreach (ProfileParameter param in ActiveProfile.Parameters)
            {
                if (param.Attributes.Contains(ParameterAttributes.AlarmLogGroup)
                    || param.Attributes.Contains(ParameterAttributes.AlarmCode)
                    || param.Attributes.Contains(ParameterAttributes.AlarmTimestamp))
                {
                    alarms.Add(param);
                }
            }

            // Mapping parameters in Alarm objects
            int alarmId = 0;
            // For each group name in Workspace.Alarms, the first code, timestamp and status
            // (AlarmLogGroup) parameters whose names start with that group name, ignoring case,
            // are chosen. Prefix matching means "Alarm1" also matches "Alarm10_Code" if that comes
            // first. A role with no match stays null.
            foreach (var logAlarmGroupName in Workspace.Alarms)
            {
                Alarm alarmLog = new Alarm
                {
                    Code = alarms.FirstOrDefault(param => param.Attributes.Contains(ParameterAttributes.AlarmCode)
                        && param.Name.StartsWith(logAlarmGroupName, StringComparison.OrdinalIgnoreCase)),
                    TimeStamp = alarms.FirstOrDefault(param => param.Attributes.Contains(ParameterAttributes.AlarmTimestamp)
                        && param.Name.StartsWith(logAlarmGroupName, StringComparison.OrdinalIgnoreCase)),
                    Status = alarms.FirstOrDefault(param => param.Attributes.Contains(ParameterAttributes.AlarmLogGroup)
                        && param.Name.StartsWith(logAlarmGroupName, StringComparison.OrdinalIgnoreCase))
                };
                alarmLog.Id = alarmId;
                alarmsLogMap.Add(alarmLog.Id, alarmLog);
                alarmId++;
            }

            // Retrieving troubleshooting.csv
            string troubleshootingFileName = PathUtils.Combine(Paths.MultistateFolder, "troubleshooting.csv");
            // Read from the multistate folder. A missing file gives an empty dictionary, so
            // TroubleshootingLanguageIndex then returns -1.
            AlarmsTroubleshooting = File.Exists(troubleshootingFileName) ? CsvUtils.ReadFromCSV(troubleshootingFileName) : new Dictionary<string, List<string>>();
        }

        public IEnumerable<Alarm> GetAlarms()
        {
            // Every mapped alarm, including those whose code is 0.
            return alarmsLogMap.Values;
        }

        public IEnumerable<Alarm> GetActiveAlarms()
        {
            // Filter only alarm with code != 0
            var data = alarmsLogMap.Values.Where(alarm =>
            {
                // Alarms with an empty or zero code are dropped; int.Parse is used on the code
                // text.
                return alarm.Code is object && !string.IsNullOrWhiteSpace(alarm.Code.Value) && int.Parse(alarm.Code.Value) != 0;
            })
                .OrderByDescending(alarm => alarm.TimeStamp?.Value)
                .GroupBy(alarm => alarm.Code.Value)
                .Select(g =>
                {
                    // Alarms are sorted newest first and grouped by code, so the first of each
                    // group is the latest entry. That code counts as active only if its status INT
                    // is 0. For example, code 12 at times 5 (status 0) and 3 (status 1) returns
                    // the time-5 entry.
                    var status = g.FirstOrDefault().Status?.ValueUnion;
                    if (status.HasValue && status.Value.INT == 0)
                    {
                        return g.FirstOrDefault();
                    }
                    return null;
                })
                .Where(alarm => alarm is object)
                .ToList();
            return data;
        }
        public IEnumerable<Alarm> GetAlarmsHistory()
        {
            return (alarmsLogMap.Values.Where(alarm =>
            {
                // Unlike GetActiveAlarms, the code is parsed with TryParse, so non-numeric codes
                // are dropped. No grouping is done: every nonzero entry appears, newest first.
                if (alarm is object && alarm?.Code?.Value is string && int.TryParse(alarm.Code.Value, out int codeRaw))
                {
                    return codeRaw != 0;
                }
                return false;
            })).OrderByDescending(alarm => alarm.TimeStamp?.Value).ToList();
        }

        public Alarm GetAlarmsLog(int alarmId)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown id;
            // TryGetAlarmsLog below returns false instead.
            return alarmsLogMap[alarmId];
        }

        public bool TryGetAlarmsLog(int alarmId, out Alarm alarm)
        {
            return alarmsLogMap.TryGetValue(alarmId, out alarm);
        }

        public virtual void ResetAlarms()
        {
            // Does nothing when the active profile has no ResetAlarm parameter.
            var resetAlarm = ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.ResetAlarm));
            if (resetAlarm is null)
            {
                return;
            }
            // Writes true, converted to text in the parameter's data kind, as a command to the
            // device.
            SetParameterValue(resetAlarm, new ValueUnion(true).ToText(resetAlarm.DataKind));
        }

        public void ResetAlarm(int ID)
        {
        }

        public void WipeHistory()
        {
            // Does nothing when the active profile has no ClearAlarmLog parameter.
            var wipeHistory = ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.ClearAlarmLog));
            if (wipeHistory is null)
            {
                return;
            }

            // The analytics event is logged before the clear command is written.
            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_AlarmClear");
            SetParameterValue(wipeHistory, new ValueUnion(true).ToText(wipeHistory.DataKind));
        }

        public void RetrieveLogsFromTarget(LoadingOperation operation)
        {
            // Needs both the commissioning info and the workspace data, for the log metadata and
            // the language list.
            if (CurrentCommissioningInfo is null || CurrentWorkspaceData is null)
            {
                return;
            }

            var performance = IoC.Instance.Resolve<IFirebasePerformanceService>();
            if (performance is object)
            {
                performance.StartTrace("Perf_LogsDownload");
            }

            uint lastLogDate = GetLastManagedTargetLogDate();
            // An empty returned string means success. Logs newer than the date from
            // GetLastManagedTargetLogDate are requested, which is 0 here.
            var targetDeviceLogs = currentTarget.RetrieveLogs(CurrentCommissioningInfo, true, lastLogDate, operation, out DeviceLogs deviceLogs);
            var logsSize = 0u;
            if (string.IsNullOrWhiteSpace(targetDeviceLogs) && deviceLogs is object)
            {
                deviceLogs.Geolocation = GeolocationPosition.Unknown;
                deviceLogs.CacheCloudLogsInfo(CurrentCommissioningInfo, CurrentWorkspaceData.Languages, null, 0, currentTarget.Name);
                // Device id 0 is used when the target has no master.
                StorePeriodicLogsOnLocalCache(CurrentCommissioningInfo, deviceLogs, currentTarget?.Master?.DeviceID.ID ?? 0);
                foreach (var item in deviceLogs.Logs)
                {
                    // Total log size is sent with the trace and stays 0 when the download failed.
                    logsSize += item.Size;
                }
            }
            if (performance is object)
            {
                performance.SendTrace(new[] { "pribero_LogsDownload_Size" }, new[] { logsSize.ToString() });
            }
        }

        public void ShowDebugInfo(ProductManifest productManifest)
        {
            var retrivedInfo =
                $"{Environment.NewLine}{Environment.NewLine}" +
                $"CONTENT MANAGER COORDINATES{Environment.NewLine}" +
                $"MachineCode: {productManifest.MachineCode}{Environment.NewLine}" +
                $"OemID: {productManifest.OemID}{Environment.NewLine}" +
                $"PackageMeaningufulName: {productManifest.PackageMeaningufulName}{Environment.NewLine}" +
                $"PackageRevision: {productManifest.PackageRevision}{Environment.NewLine}" +
                $"ProjectID: {productManifest.ProjectID}{Environment.NewLine}" +
                $"ProjectVersion: {productManifest.ProjectVersion}";

            var packContent = string.Empty;

            if (!string.IsNullOrWhiteSpace(productManifest.OemID) && !string.IsNullOrWhiteSpace(productManifest.ProjectID))
            {
                // Lists the subfolders of the first subfolder of the cache folder named
                // "<OemID>-<ProjectID>"; this runs only when both values are set.
                var contentPath = Directory.GetDirectories(Directory.GetDirectories(CommissioningConstants.CloudCacheDir + "/" + productManifest.OemID + "-" + productManifest.ProjectID).FirstOrDefault()).ToList();
                var directoryName = contentPath.Select(directory => new DirectoryInfo(directory).Name).ToList();

                packContent = $"{Environment.NewLine}{Environment.NewLine}" +
                    $"PACK CONTENTS{Environment.NewLine}" +
                    $"{String.Join(Environment.NewLine, directoryName)}{Environment.NewLine}" +
                    $"{Environment.NewLine}";
            }

            var message = retrivedInfo + packContent;

            DebugLogsUtils.WriteLine("Diagnosis: packet info:" + message);

            IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(message, "Diagnosis: packet info", DialogMessageType.Warning, DialogButton.OK));
        }

        // This is a way to search all the files with .pdf extension , .index.html extension and .link extension
        public void InitializeManuals(string directory = null)
        {
            // Browses one folder level per call, starting at the documents folder. With no
            // documents folder, manuals are unavailable.
            if (!Directory.Exists(Paths.DocumentsFolder))
            {
                IsManualAvailable = false;
                return;
            }

            if (directory is null)
            {
                directory = Paths.DocumentsFolder;
            }

            var dirs = Directory.GetDirectories(directory);
            var pdfFiles = Directory.GetFiles(directory, "*.pdf");
            var htmlFiles = Directory.GetFiles(directory, "*index.htm");
            // Link files whose names start with a dot are excluded. The "*index.htm" pattern also
            // matches ".html" names, because .NET treats a three-character extension in a search
            // pattern as a prefix.
            var linkFiles = Directory.GetFiles(directory, "*.link").Where(p => !Path.GetFileName(p).StartsWith(".")).ToArray();

            // For a folder with no entries the flag turns false but Manuals is not cleared, so the
            // previous listing stays.
            if (pdfFiles.Count() == 0 && htmlFiles.Count() == 0 && linkFiles.Count() == 0 && dirs.Count() == 0)
            {
                IsManualAvailable = false;
                return;
            }
            Manuals.Clear();

            // Subfolders get a ".." entry pointing to the parent, so the user can go back up; the
            // root folder gets none.
            if (!directory.Equals(Paths.DocumentsFolder))
            {
                /* Back Dir function */
                DirectoryInfo dirinfo = Directory.GetParent(directory);

                Manuals.Add(new Manual
                {
                    Name = "..",
                    Path = dirinfo.FullName,
                    Type = Manual.ManualType.NONE,
                    IsBackFolder = true
                });
            }

            // Entries are listed as folders, then PDFs, then HTML pages, then links.
            foreach (var item in dirs)
            {
                string dirName = Path.GetFileNameWithoutExtension(item);
                Manuals.Add(new Manual
                {
                    Name = dirName,
                    Path = item,
                    Type = Manual.ManualType.NONE
                });
            }
            foreach (var item in pdfFiles)
            {
                string fileName = Path.GetFileNameWithoutExtension(item);
                Manuals.Add(new Manual
                {
                    Name = fileName,
                    Path = item,
                    Type = Manual.ManualType.PDF
                });
            }

            foreach (var item in htmlFiles)
            {
                // HTML manuals point at their containing folder rather than the index file.
                string manualFolder = Path.GetDirectoryName(item);
                string fileName = Path.GetFileNameWithoutExtension(item);
                Manuals.Add(new Manual
                {
                    Name = fileName,
                    Path = manualFolder,
                    Type = Manual.ManualType.HTML
                });
            }

            foreach (var item in linkFiles)
            {
                string fileName = Path.GetFileNameWithoutExtension(item);
                Manuals.Add(new Manual
                {
                    Name = fileName,
                    Path = item,
                    Type = Manual.ManualType.LINK
                });
            }
            // True even when the only entry is "..".
            IsManualAvailable = Manuals.Count > 0;
        }

        protected void InitializeDynamicUi()
        {
            var indexFile = PathUtils.Combine(GetCurrentUIFolderPath(), "index.htm");
            // Only sets the flag to true; CloseWorkspace resets it.
            if (File.Exists(indexFile))
            {
                IsDynamicUIAvailable = true;
            }
        }

        public virtual string GetCurrentUIFolderPath()
        {
            // UI folder of the current product; overridable.
            return Paths.UIDesktopFolder;
        }

        protected void InitializeLanguages()
        {
            // Looks up the default thread UI culture's two-letter code in upper case (for example
            // "it" becomes "IT"). Falls back to the workspace's first language, or null when it
            // has none.
            ActiveLanguage = Workspace.GetLanguage(CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant()) ?? Workspace.Languages.FirstOrDefault();
        }

        public static bool IsEnabledAutoPacketUpdate(IRegistryService registryService, IConnectivityProfilesService connectivityProfilesService)
        {
            // EnabledWiFi needs Wi-Fi. Enabled accepts Wi-Fi or cellular. Undefined, the default
            // when the key is missing, and any other value give false.
            registryService.TryGetValue("AutoPacketUpdate", out AutoUpdatePackageStatus autoUpdate, AutoUpdatePackageStatus.Undefined);
            bool enableAutoUpdate = (autoUpdate == AutoUpdatePackageStatus.EnabledWiFi) && connectivityProfilesService.IsWifiConnectionAvailable();
            enableAutoUpdate = enableAutoUpdate || (autoUpdate == AutoUpdatePackageStatus.Enabled && (connectivityProfilesService.IsWifiConnectionAvailable() || connectivityProfilesService.IsCellularConnectionAvailable()));
            return enableAutoUpdate;
        }
    }
}
