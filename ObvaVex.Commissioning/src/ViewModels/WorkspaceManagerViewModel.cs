/*
 * Abstract view model for a commissioning workspace. It keeps the active configuration, profile
 * and language, filters the workspace parameters into VisibleParameters by context and tag, and
 * applies, clones, imports, exports, compares and edits configurations on a connected runtime
 * target. Most list-changing work runs through ProcessParametersOperation, which holds SyncRoot,
 * stops list-change events on VisibleParameters and ComparedItems, runs an action, then rebuilds
 * and rebinds the lists. TargetMessage broadcasts on connection and disconnection start or stop a
 * background device-status poller and set up or tear down watches. Device writes go either through
 * ConfigurationManager, wrapped so monitoring pauses, or through SetParameterValue's serialized
 * task chain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.Views;

using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;

using ObvaVex.Components;
using ObvaVex.Components.Collections;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Input;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components.Utils;
using ObvaVex.Components.ViewModels;


using ObvaVex.InternalErrors;
using ObvaVex.Services;

using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.Messages;
using ObvaVex.Targeting.Resources;
using ObvaVex.Targeting.Services;

using ObvaVex.Utils;

namespace ObvaVex.Commissioning.ViewModels
{
    public abstract class WorkspaceManagerViewModel : BaseNavigableViewModel
    {
        public const string Id = "WorkspaceManagerViewModel";
        public const string NoneText = "(None)";
        /// <summary>
        /// Shared sentinel for no selected configuration. HasActiveConfiguration compares against
        /// this exact instance with !=, and CloseWorkspace and RemoveConfiguration fall back to it.
        /// </summary>
        static public Configuration NoConfiguration { get; } = new Configuration(new ConfigurationData(NoneText), null);
        /// <summary>
        /// Shared sentinel for no selected profile. HasActiveProfile tests against it, and
        /// OnActiveConfigurationChanged skips it when it looks for the UI profile.
        /// </summary>
        static public Profile NoProfile { get; } = new Profile(new ProfileData(NoneText), null);

        //Device Status Task
        private CancellationTokenSource deviceStatusToken;
        /// <summary>
        /// Background poller for the device status, with its cancellation source. A non-null task
        /// means a poller was started for the current connection, and StartDeviceStatusTask will
        /// not start another until StopDeviceStatusTask clears it.
        /// </summary>
        private Task deviceStatusTask;
        /// <summary>
        /// Parameter source that VisibleParameters was last built from. ProcessParametersOperation
        /// unhooks its ParametersChanged event before running an action and hooks the newly
        /// resolved manager afterwards. SetConfigurationValue also looks up min/max dependents in
        /// it.
        /// </summary>
        private IParametersManager parametersManager;

        /// <summary>
        /// SetParameterValue appends every write to setParameterValueTask while holding this lock,
        /// so writes run one after another in call order. The task starts completed so the first
        /// continuation can run at once.
        /// </summary>
        private readonly object setParameterValueLock = new object();
        private Task setParameterValueTask = Task.CompletedTask;

        /// <summary>
        /// Names of the parameters shown in the monitoring chart. User settings load and store
        /// them, and Monitoring_OnParameterListChanged refreshes them whenever the chart's watch
        /// list changes.
        /// </summary>
        protected WorkspaceUserOptionsData.ChartsUserOptionsData.ChartParameter[] chartParameters;

        /// <summary>
        /// Set once InitChartsParameters has added the chart watches for the current connection.
        /// OnTargetDisconnected clears it so the next connection rebuilds them.
        /// </summary>
        protected bool chartParametersInialized;

        private Configuration activeConfiguration;

        public Configuration ActiveConfiguration
        {
            get => activeConfiguration;
            set
            {
                // The dependent flags are raised only on a real change.
                // OnActiveConfigurationChanged runs first, so parameters already hold the new
                // configuration values when bindings re-read the flags.
                if (SetProperty(ref activeConfiguration, value))
                {
                    OnActiveConfigurationChanged(activeConfiguration);
                    OnPropertyChanged("HasActiveConfiguration");
                    OnPropertyChanged("HasActiveClonedConfiguration");
                    OnPropertyChanged("HasActiveNotClonedConfiguration");
                }
            }
        }

        private Profile activeProfile;

        public Profile ActiveProfile
        {
            get => activeProfile;
            set
            {
                if (SetProperty(ref activeProfile, value))
                {
                    // The profile change is wrapped so that VisibleParameters is rebuilt
                    // afterwards from whatever GetParametersManager returns for the new profile.
                    ProcessParametersOperation(() =>
                    {
                        OnActiveProfileChanged(ActiveProfile);

                        OnPropertyChanged("HasActiveProfile");
                    });
                }
            }
        }

        private Language activeLanguage;

        public Language ActiveLanguage
        {
            get => activeLanguage;
            set
            {
                // The handler is detached from the old language before the assignment and attached
                // to the current one afterwards. Only one language at a time pushes description
                // edits. Assigning the same object detaches and reattaches it, so it is never
                // subscribed twice.
                if (activeLanguage is not null)
                    activeLanguage.ValueChanged -= OnLanguageValueChanged;

                if (SetProperty(ref activeLanguage, value))
                {
                    OnActiveLanguageChanged(ActiveLanguage);

                    OnPropertyChanged("HasActiveLanguage");
                }

                if (activeLanguage is not null)
                    activeLanguage.ValueChanged += OnLanguageValueChanged;
            }
        }

        protected ConfigurationManager ConfigurationManager { get; }
        /// <summary>
        /// Both setters see a change from null, so each already runs ProcessParametersOperation and
        /// rebuilds VisibleParameters. The profile is set first: GetParametersManager returns
        /// ActiveProfile here, and the rebuild triggered by the configuration change reads
        /// ActiveProfile.Name.
        /// </summary>
        public WorkspaceManagerViewModel()
        {
            ActiveProfile = NoProfile;
            ActiveConfiguration = NoConfiguration;

            InitializeMessages();

            ConfigurationManager = new ConfigurationManager();
            // Every apply run reports its progress through this handler. It gates the run on the
            // device's permission semaphore and closes the IDE event when the run ends.
            ConfigurationManager.OnProcess += OnApplyConfigurationProcess;

            // Ctrl+S calls SaveWorkspace, which does nothing here unless a derived class overrides
            // it.
            AddKeyboardAction(InputKey.S, ModifierKey.Control, SaveWorkspace);
        }

        /// <summary>
        /// Overload that applies with default options and always reports the diagnostics afterwards
        /// in a dialog titled Apply Configuration.
        /// </summary>
        protected virtual bool ApplyConfiguration(Configuration configuration)
        {
            bool ret = ApplyConfiguration(configuration, out DiagnosticsContainer diagnostics);

            ShowDiagnostics(diagnostics, "Apply Configuration", configuration.Name);

            return ret;
        }

        /// <summary>
        /// Monitoring is suspended around Init and ApplyConfiguration so watch polling is paused
        /// while values are written. Init receives the verify, delay, stop-on-error and smart-apply
        /// options before ApplyConfiguration runs. Diagnostics are read after the suspended block
        /// returns, from the manager's shared container.
        /// </summary>
        protected virtual bool ApplyConfiguration(Configuration configuration, out DiagnosticsContainer diagnostics, bool verify = false, int verifyDelay = 0, bool stopOnError = false, bool smartApply = false, Action<int, int> onProgress = null)
        {
            bool ok = false;

            DoActionSuspendingMonitoring(() =>
            {
                ConfigurationManager.Init(verify, verifyDelay, stopOnError, smartApply);

                ok = ConfigurationManager.ApplyConfiguration(configuration, onProgress);
            });

            diagnostics = ConfigurationManager.Diagnostics;

            return ok;
        }

        /// <summary>
        /// Runs the clone apply on the loading service with a progress operation. The call returns
        /// without waiting for the result.
        /// </summary>
        protected void ApplyClonedConfigurationAsync(Configuration configuration)
        {
            var operation = new LoadingOperation(CommissioningStrings.ApplyingCloneCfg, CommissioningStrings.Clone, 1000, -1);

            LoadingService.ExecuteOperationAsync(operation, () =>
            {
                ApplyClonedConfiguration(configuration, operation);
            });
        }

        /// <summary>
        /// ApplyClone leaves diagnostics null when it stops early (wrong type, offline, unreadable
        /// device info, wrong password, unknown device, cancelled download dialog). In those cases
        /// no report dialog is shown.
        /// </summary>
        private bool ApplyClonedConfiguration(Configuration configuration, LoadingOperation operation)
        {
            bool ret = ApplyClone(configuration, operation, out var diagnostics);

            if (diagnostics is not null)
                ShowDiagnostics(diagnostics, "Apply Cloned Configuration", configuration.Name);

            return ret;
        }

        protected void ShowDiagnostics(DiagnosticsContainer diagnostics, string operationName, string operationItemName)
        {
            // The description of the last diagnostic entry is the headline of the dialog.
            string message = diagnostics.Last().Description;
            DialogMessageType messageType = DialogMessageType.Information;

            // The whole container is saved as a CSV only when there are errors or warnings. The
            // file goes under the reports folder, in a subfolder named after the operation, with
            // the workspace name, item name and a timestamp in the file name. Underscores replace
            // colons in the time part. Errors make the dialog an error; warnings alone make it a
            // warning.
            if (diagnostics.HasErrorsOrWarnings)
            {
                string path = PathUtils.Combine(CommissioningConstants.ReportsDir, operationName, $"{Workspace.Name}-{operationItemName}-{System.DateTime.Now.ToString("yyyy-MM-dd-HH_mm_ss")}.csv");
                diagnostics.Save(path, $"{operationName} {operationItemName} ({Workspace.Name})");

                message += Environment.NewLine + string.Format(CommissioningStrings.ShowDiagnosticReportsMsg_0, path);
                messageType = diagnostics.HasErrors ? DialogMessageType.Error : DialogMessageType.Warning;
            }

            DialogService.ShowMessage(new DialogMessageSettings(message, operationName, messageType));
        }

        /// <summary>
        /// Returns false without diagnostics unless the configuration is Cloned and the active
        /// target is an online RuntimeTarget. The device's commissioning info then decides between
        /// two paths. If a binary download is needed, the user confirms a package in
        /// ApplyCloneConfigurationViewModel, the clone is written with monitoring suspended, and
        /// the target is disconnected. Otherwise the clone is applied like an ordinary
        /// configuration with default options.
        /// </summary>
        protected bool ApplyClone(Configuration configuration, LoadingOperation operation, out DiagnosticsContainer diagnostic)
        {
            bool ret;
            diagnostic = null;

            if (configuration.Type != ConfigurationType.Cloned)
                return false;

            if (TargetsManager.ActiveTarget is not RuntimeTarget target || !target.OnLine)
                return false;

            var commInfo = RetrieveCommissioningInfo(target, operation);
            // A missing commissioning block stops the apply. The error dialog is shown without
            // blocking this thread.
            if (commInfo is null)
            {
                DialogService.ShowMessageAsync(new DialogMessageSettings(CommissioningStrings.ApplyCloneCantGetDeviceInfo, CommissioningStrings.ApplyCloneConfigurationFailed, DialogMessageType.Error), 2000);
                return false;
            }

            // The cloning password is asked only after the device info has been read, so a user on
            // an offline or unreadable device is never prompted.
            if (!CheckCloningPermission())
            {
                DialogService.ShowMessage(new DialogMessageSettings(ComponentsStrings.WrongPassword, ComponentsStrings.Error, DialogMessageType.Error));
                return false;
            }

            if (ConfigurationManager.NeedBinaryDownload(configuration.Info, commInfo.Info, target.Master.DeviceVer))
            {
                ret = false;

                // The device's family and model IDs must map to a known TargetInfo. Otherwise the
                // device is reported as not compatible and nothing is sent.
                TargetInfo deviceTargetInfo = IoC.Instance.Resolve<TargetsInfoManager>().GetTargetInfo((int)target.Master.DeviceID.DevFamilyID, (int)target.Master.DeviceID.DevModelID);
                if (deviceTargetInfo is null)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(TargetingStrings.DevNotCompatibleTitle, ComponentsStrings.Error, DialogMessageType.Error));
                    return false;
                }

                var vm = new ApplyCloneConfigurationViewModel(configuration, target.Master.DeviceVer, commInfo.Info, deviceTargetInfo, target.Master.DeviceVer.Core);
                if (vm.AppearDialog() == DialogResult.Ok)
                {
                    // The package to download comes from the dialog, and only a confirmed dialog
                    // leads to ApplyCloneConfiguration.
                    var packet = vm.Packet;
                    DoActionSuspendingMonitoring(() =>
                    {
                        ret = ConfigurationManager.ApplyCloneConfiguration(configuration, target, packet, operation);
                    });

                    diagnostic = ConfigurationManager.Diagnostics;
                }

                // This disconnect runs on every path after the dialog, including when the user
                // cancels it.
                target.Disconnect();
                return ret;
            }
            else
                return ApplyConfiguration(configuration, out diagnostic);
        }

        /// <summary>
        /// Decides for each bound column whether a parameter may be edited. ConfigurationValue
        /// needs a non-cloned active configuration and the Configurable attribute. Value needs the
        /// Monitoring context and a watch. ValueA needs a writable compared row that already has a
        /// value. ValueB is never editable. ReadOnly parameters are excluded for the first two, and
        /// unknown column names give false.
        /// </summary>
        protected virtual bool CanEditParameter(Parameter parameter, string propertyName)
        {
            bool ret = false;
            switch (propertyName)
            {
                case "ConfigurationValue":
                    if (HasActiveNotClonedConfiguration && !parameter.ReadOnly)
                        ret = parameter.HasAttribute(ParameterAttributes.Configurable);
                    break;
                case "Value":
                    if (CurrentContext == WorkspaceContext.Monitoring && !parameter.ReadOnly)
                        ret = parameter.Watch is not null;
                    break;
                case "ValueA":
                    if (parameter is ComparedParameter cparam && !cparam.IsReadOnlyA && !string.IsNullOrEmpty(cparam.ValueA))
                        ret = true;
                    break;
                case "ValueB":
                    ret = false;
                    break;
                default:
                    break;
            }
            return ret;
        }

        protected virtual bool CheckCloningPermission()
        {
            // An empty stored password means the active profile does not protect cloning.
            if (string.IsNullOrEmpty(ActiveProfile.CloningPassword))
                return true;

            string pass = DialogService.RequestInput(new DialogInputSettings(ComponentsStrings.RequestPasswordInsert, ComponentsStrings.PasswordRequest, DialogInputType.Password, 16));

            if (!string.IsNullOrEmpty(pass))
            {
                // The stored password is the Base64 SHA-256 of the UTF-8 text, so the typed text
                // is hashed the same way before comparing. A cancelled or empty entry fails.
                string hashPass = HashCloningPassword(pass);

                if (ActiveProfile.CloningPassword == hashPass)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Prompts only for an open, modified workspace, and saves only on Yes.
        /// </summary>
        protected virtual void AskSaveWorkspace()
        {
            if (!Workspace.IsOpen)
                return;

            if (!Workspace.IsModified)
                return;

            var res = DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.SaveWorkspaceText, CommissioningStrings.SaveWorkspaceTitle, DialogMessageType.Question, DialogButton.YesNo));
            if (res != (DialogResult.Yes))
                return;

            SaveWorkspace();
        }

        /// <summary>
        /// Layout and user settings are saved before Unload, while the data they read is still
        /// loaded. Resetting configuration and profile afterwards rebuilds VisibleParameters for
        /// the empty workspace. Comparing mode is turned off through the toggle so ComparedItems is
        /// cleared too.
        /// </summary>
        public virtual void CloseWorkspace()
        {
            PlatformService.SaveViewsLayout(this);
            SaveUserSettings();
            Workspace.Unload();
            ActiveConfiguration = NoConfiguration;
            ActiveProfile = NoProfile;
            AvailableTags.Clear();

            if (IsComparingMode)
                ToggleCfgComparingMode();

            Monitoring?.Stop();
        }

        /// <summary>
        /// The suggested name is the source name, an underscore and the localized copy word;
        /// RequestConfigurationName then appends a counter. A cancelled dialog returns null and
        /// nothing is added. The type is kept only if it is Cloned, because AddConfiguration
        /// replaces every other type with the default.
        /// </summary>
        protected virtual void CopyConfiguration(Configuration configurationToCopy)
        {
            string name = RequestConfigurationName(configurationToCopy.Name + "_" + ComponentsStrings.Copy);
            if (name == null)
                return;

            List<ParameterData> parData = new();
            // Parameter data is taken from the source's saved form and copied into a new list,
            // which the new configuration receives.
            foreach (var par in configurationToCopy.Save().Parameters)
                parData.Add(par);

            AddConfiguration(name, parData, configurationToCopy.Info, configurationToCopy.Type);
        }

        /// <summary>
        /// Nothing is filtered when no tag, every tag, or the All tag is enabled. Otherwise
        /// Untagged matches parameters without tags and Favourites matches starred ones, in both
        /// modes. In OR mode a parameter also passes if any of its tags is enabled. In AND mode a
        /// single enabled tag behaves like OR; with more, the parameter must carry every enabled
        /// tag other than Untagged and Favourites.
        /// </summary>
        protected virtual IEnumerable<Parameter> FilterVisibleParameters(IEnumerable<Parameter> parameters, MultiTagType multiTagType = MultiTagType.OR)
        {
            var allTag = AvailableTags.FirstOrDefault(t => t.Name() == CommissioningStrings.All);
            int selectedTagsCount = AvailableTags.Count(t => t.Enabled);
            if (selectedTagsCount == 0 || selectedTagsCount == AvailableTags.Count() || allTag?.Enabled == true)
                return parameters;

            var noneTag = AvailableTags.FirstOrDefault(t => t.Name() == CommissioningStrings.Untagged);
            var starredTag = AvailableTags.FirstOrDefault(t => t.Name() == CommissioningStrings.Favourites);

            // Example for AND mode: with tags A and B enabled, a parameter tagged A, B and C is
            // kept and one tagged only A is dropped. Contains compares tag objects, which works
            // because GetOrAddTag hands out one shared ParameterTag per name.
            var selectedPackTags = AvailableTags.Where(t => t.Enabled).ToList();
            selectedPackTags.Remove(noneTag);
            selectedPackTags.Remove(starredTag);

            if (multiTagType == MultiTagType.AND)
            {
                return parameters.Where(item =>
                                    {
                                        if ((noneTag is not null && item.Tags.Count == 0 && noneTag.Enabled) ||
                                            (starredTag is not null && starredTag.Enabled && item.IsStarred))
                                            return true;

                                        // The count here includes Untagged and Favourites. With
                                        // only one of them enabled and already unmatched above,
                                        // the parameter passes only if one of its own tags is
                                        // enabled.
                                        if (selectedTagsCount == 1)
                                            return item.Tags.Any(tag => tag.Enabled);

                                        bool ok = true;
                                        for (int i = 0; i < selectedPackTags.Count; i++)
                                        {
                                            if (!item.Tags.Contains(selectedPackTags[i]))
                                            {
                                                ok = false;
                                                break;
                                            }
                                        }
                                        return ok;
                                    });
            }
            else
            {
                return parameters.Where(item =>
                                    ((noneTag is not null && item.Tags.Count == 0 && noneTag.Enabled) ||
                                    (starredTag is not null && starredTag.Enabled && item.IsStarred)) ||
                                    item.Tags.Any(tag => tag.Enabled));
            }
        }

        /// <summary>
        /// AddConfiguration gives this type to every configuration that is not Cloned, so an
        /// override changes the type of all new non-cloned configurations.
        /// </summary>
        protected virtual ConfigurationType GetDefaultConfigurationType()
        {
            return ConfigurationType.Factory;
        }

        /// <summary>
        /// Here every context lists the active profile's parameters; overrides can return a
        /// different source for each context.
        /// </summary>
        protected virtual IParametersManager GetParametersManager(WorkspaceContext context)
        {
            return ActiveProfile;
        }

        /// <summary>
        /// The matching Unregister calls are in UnregisterMessages.
        /// </summary>
        protected virtual void InitializeMessages()
        {
            Messenger.Instance.Register<TargetMessage>(this, OnTargetMessage);
            Messenger.Instance.Register<WorkspaceMessage>(this, OnWorkspaceMessage);
        }

        /// <summary>
        /// Set-time is offered only when the workspace parameters carry all three attributes
        /// SetTime, SetTimeYear and SetTimeDst, on any parameters. The flag is cleared first, so a
        /// null workspace leaves it false.
        /// </summary>
        protected virtual void InitializeSetTime()
        {
            IsSetTimeAvailable = false;

            if (Workspace != null)
            {
                var attributes = Workspace.Parameters.SelectMany(p => p.Attributes);
                IsSetTimeAvailable = attributes.Contains(ParameterAttributes.SetTime) && attributes.Contains(ParameterAttributes.SetTimeYear) && attributes.Contains(ParameterAttributes.SetTimeDst);
            }
        }

        private void OnWorkspaceMessage(WorkspaceMessage message)
        {
            // Exiting the application is the only workspace action handled; settings are saved so
            // chart choices survive.
            if (message.Action == WorkspaceAction.OnExitingApplication)
            {
                SaveUserSettings();
            }
        }

        /// <summary>
        /// Returns the first failing result of Workspace.Load unchanged. After a successful load it
        /// selects the first language (null if there is none), builds the shared tag list from
        /// parameter data, and restores the view layout and user settings.
        /// </summary>
        protected virtual Errs LoadWorkspace(WorkspaceData workspaceData)
        {
            var ret = Workspace.Load(workspaceData);

            if (ret.NotOk())
                return ret;

            ActiveLanguage = Workspace.Languages.FirstOrDefault();
            LoadTags();
            PlatformService.LoadViewsLayout(this);

            LoadUserSettings();

            return Errs.Ok;
        }

        /// <summary>
        /// For each parameter of the current manager, copies the configuration value and its error,
        /// or clears the value when the configuration has no entry; a null configuration clears
        /// all. UI visibility comes from the first UI-type profile other than NoProfile. Parameters
        /// missing from that profile get false. Listed ones get true, unless bound to a Visibility
        /// parameter: then that parameter's BOOL in the configuration decides, or null when the
        /// configuration lacks it.
        /// </summary>
        protected virtual void OnActiveConfigurationChanged(Configuration configuration)
        {
            ProcessParametersOperation(() =>
            {
                Profile profile = Workspace.Profiles.FirstOrDefault(item => item != NoProfile && item.Type == ProfileType.UI);

                // When this runs as the outermost ProcessParametersOperation, CurrentContext reads
                // None during the action, so GetParametersManager is asked for the None context
                // here.
                foreach (Parameter parameter in GetParametersManager(CurrentContext).Parameters)
                {
                    ConfigurationParameter configurationParameter = configuration?.GetParameter(parameter.Name);
                    if (configurationParameter is not null)
                    {
                        parameter.ConfigurationValueUnion = configurationParameter.ValueUnion;
                        parameter.SetPropertyError("ConfigurationValue", configurationParameter.Error);
                    }
                    else
                        parameter.ConfigurationValue = String.Empty;

                    bool? visibility = false;
                    ProfileParameter profileParameter = profile?.GetParameter(parameter.Name);
                    if (profile is not null && profileParameter is not null)
                    {
                        if (profileParameter.VisibilityParameter is not null && profileParameter.VisibilityParameter.HasAttribute(ParameterAttributes.Visibility))
                            visibility = configuration?.GetParameter(profileParameter.Visibility)?.ValueUnion?.BOOL;
                        else
                            visibility = true;
                    }
                    parameter.UIVisibility = visibility;
                }

                // A second pass over the whole workspace makes every profile entry without a
                // visibility binding visible, including parameters outside the current manager's
                // list.
                if (profile is not null)
                {
                    foreach (var profileParameter in profile.Parameters)
                    {
                        var parameter = Workspace.GetParameter(profileParameter.Name);
                        if (profileParameter.Visibility is null)
                            parameter.UIVisibility = true;
                    }
                }

            }, WorkspaceContext.None, MultiTagType.OR);
        }

        /// <summary>
        /// Hook for derived classes. It runs inside ProcessParametersOperation from the
        /// ActiveProfile setter, before HasActiveProfile is raised.
        /// </summary>
        protected virtual void OnActiveProfileChanged(Profile profile)
        {

        }

        /// <summary>
        /// Every parameter's description becomes the language's text for the parameter's name; a
        /// null language clears all descriptions.
        /// </summary>
        protected virtual void OnActiveLanguageChanged(Language language)
        {
            foreach (Parameter parameter in Workspace.Parameters)
                parameter.Description = language?.GetValue(parameter.Name);
        }


        /// <summary>
        /// ConfigurationValue edits go into the active configuration. Value edits are pushed to the
        /// device watch; if the parameter then reports errors, the value read back from the watch
        /// is formatted and shown instead. ValueA and ValueB edits only mark the workspace as
        /// modified. Tag edits rewrite TagsString and mark it modified.
        /// </summary>
        protected virtual void OnParameterChanged(Parameter parameter, string propertyName)
        {
            switch (propertyName)
            {
                case "ConfigurationValue":
                    {
                        SetConfigurationValue(ActiveConfiguration, parameter);
                    }
                    break;
                case "ValueA":
                case "ValueB":
                case "Value":
                    {
                        if (propertyName == "Value")
                        {
                            parameter.UpdateWatchValue();
                            if (parameter.ObjectHasErrors)
                            {
                                parameter.ReadWatchValue(out ValueUnion? val);
                                parameter.Value = parameter.ConvertAndFormatValue(val);
                            }
                        }
                        else
                            Workspace.OnParameterModified(parameter);
                    }
                    break;
                case "TagsObject":
                    {
                        // The separator is a one-character comma string, so tags A and B are
                        // stored as A,B.
                        parameter.Data.TagsString = string.Join($"{','}", parameter.Tags.Select(item => item.Name()));
                        Workspace.OnParameterModified(parameter);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs inside ProcessParametersOperation when a target connects; returning false sets
        /// CancelOperation on the message. System errors are saved only while the device
        /// application is running. DeviceInfo records boot, firmware and unique ID, which cloned
        /// configurations later use for their version stamp.
        /// </summary>
        protected virtual bool OnTargetConnected(RuntimeTarget target, LoadingOperation operation)
        {
            InitializeSetTime();

            if (target.Master.IsAppRunning())
            {
                SaveSystemErrors(target);
            }

            DeviceInfo = new DeviceInfoData()
            {
                BootloaderVersion = target.DevBootVer,
                FirmwareVersion = target.DevFwVer,
                SerialNumber = target.DevUniqueID
            };

            OnPropertyChanged("IsOnLine");

            return true;
        }

        /// <summary>
        /// Drops every watch, so no live values remain for editing or cloning. Resets chart,
        /// set-time, clone and device-info state so the next connection rebuilds it.
        /// </summary>
        protected virtual void OnTargetDisconnected(RuntimeTarget target, LoadingOperation operation)
        {
            foreach (Parameter parameter in Workspace.Parameters)
            {
                parameter.Watch = null;
            }
            chartParametersInialized = false;
            IsSetTimeAvailable = false;

            CanClone = false;

            DeviceInfo = null;

            OnPropertyChanged("IsOnLine");
        }

        /// <summary>
        /// Only messages about a RuntimeTarget are handled. One loading operation object is created
        /// per message and passed to the connect or disconnect hook.
        /// </summary>
        protected virtual void OnTargetMessage(TargetMessage message)
        {
            if (message.Target is not RuntimeTarget target)
                return;

            LoadingOperation operation = new LoadingOperation(ComponentsStrings.LoadingPleaseWait, ComponentsStrings.LoadingPleaseWait);

            switch (message.Operation)
            {
                case TargetOperation.Connection:
                    {
                        // StandAloneEditing is true here, so the status bar gets an Ok status with
                        // the target name.
                        if (StandAloneEditing)
                            SendStatusMessage(new StatusMessage(target.Name, TargetStatus.Ok));

                        // The poller is started before the parameter rebuild and keeps running
                        // until the AfterDisconnection branch stops it.
                        StartDeviceStatusTask(target);

                        TargetCommissioningCrcInfo = target.Master.CommissioningCrcInfo;

                        ProcessParametersOperation(() =>
                        {
                            bool ok = OnTargetConnected(target, operation);
                            message.CancelOperation = !ok;
                        });

                        // Snapshot availability is checked after the hook; a failed runtime-option
                        // read counts as zero snapshots.
                        IsSnapshotPresent = GetNrOfSnapshotPresent(target) > 0;
                    }
                    break;
                case TargetOperation.AfterDisconnection:
                    {
                        // Teardown order: stop the status poller, clear the watch monitoring
                        // flags, clear target-side monitoring, stop the monitoring view and its
                        // data, then let the hook drop the watches. The hook runs last because it
                        // nulls the watches that the earlier steps still touch.
                        ProcessParametersOperation(() =>
                        {
                            StopDeviceStatusTask();

                            StopMonitoring();

                            ClearMonitoring(target);

                            Monitoring?.Stop();
                            Monitoring.ClearWatchesData();

                            OnTargetDisconnected(target, operation);
                        });

                        if (StandAloneEditing)
                            SendStatusMessage(new StatusMessage(string.Empty, TargetStatus.Offline));
                    }
                    break;
            }
        }

        /// <summary>
        /// Both save operations are empty here; Ctrl+S and the save commands reach whatever a
        /// derived class puts in them.
        /// </summary>
        public virtual void SaveWorkspace() { }
        public virtual void SaveAsWorkspace() { }
        /// <summary>
        /// Broadcast through the shared Messenger so any registered status view receives it.
        /// </summary>
        protected virtual void SendStatusMessage(StatusMessage message)
        {
            Messenger.Instance.Send(message);
        }

        /// <summary>
        /// Starts one background poll per connection. Every 500 ms it reads the device status. The
        /// loop ends when the target goes offline, loses its master, or the token is cancelled. A
        /// failed status read, or a session ID that differs from the master's own, starts
        /// Disconnect on a separate task and ends the loop.
        /// </summary>
        protected virtual void StartDeviceStatusTask(RuntimeTarget target)
        {
            // A non-null task, even a finished one, blocks a new poller until StopDeviceStatusTask
            // clears the field.
            if (deviceStatusTask is null)
            {
                deviceStatusToken = new CancellationTokenSource();
                CancellationToken cancellationToken = deviceStatusToken.Token;

                deviceStatusTask = TaskUtils.DoAction(() =>
                {
                    while (true)
                    {
                        if (!target.OnLine || target.Master is null || cancellationToken.IsCancellationRequested)
                            break;

                        if (!string.IsNullOrEmpty(target.Master.GetDevStatus(out var status)))
                        {
                            TaskUtils.DoAction(() =>
                            {
                                target.Disconnect();
                            }, "StartDeviceStatusTask");

                            break;
                        }

                        if (target.Master.SessionID != status.SessionID)
                        {
                            TaskUtils.DoAction(() =>
                            {
                                target.Disconnect();
                            }, "StartDeviceStatusTask");

                            break;
                        }

                        TaskUtils.Delay(500);
                    }
                }, cancellationToken, "StartDeviceStatusTask");
            }
        }

        /// <summary>
        /// Cancels only a poller that is still running, then forgets the task without waiting. The
        /// loop may finish its current delay and check the token once more after this returns.
        /// </summary>
        protected virtual void StopDeviceStatusTask()
        {
            if (deviceStatusTask is not null)
            {
                if (!deviceStatusTask.IsCompleted)
                {
                    deviceStatusToken.Cancel();
                }

                deviceStatusTask = null;
            }
        }

        protected virtual void UnregisterMessages()
        {
            Messenger.Instance.Unregister<TargetMessage>(this);
            Messenger.Instance.Unregister<WorkspaceMessage>(this);
        }

        public void ShowCredits()
        {
            IoC.Instance.Resolve<CreditsViewModel>().Appear();
        }

        /// <summary>
        /// Asks for confirmation, then sends the current time through SetCurrentTime.
        /// </summary>
        public void SetCurrentTimeToDevice()
        {
            DialogResult res = DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.SetTimeRequest, CommissioningStrings.SetTime, DialogMessageType.Question, DialogButton.YesNo));
            if (res != (DialogResult.Yes))
                return;

            SetCurrentTime();
        }

        /// <summary>
        /// True when any parameter carries the Time attribute, which GetDate reads.
        /// </summary>
        public virtual bool CanGetTime(IParametersManager workspace)
        {
            return workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.Time)) is not null;
        }

        /// <summary>
        /// Needs one parameter for each of the three set-time attributes, the same set that SetTime
        /// looks up.
        /// </summary>
        public virtual bool CanSetTime(IParametersManager workspace)
        {
            var setTimeParam = workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.SetTime));
            var setTimeYearParam = workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.SetTimeYear));
            var setTimeDstParam = workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.SetTimeDst));
            return setTimeParam is not null && setTimeYearParam is not null && setTimeDstParam is not null;
        }

        /// <summary>
        /// Sends the current UTC time together with the local time zone to the workspace
        /// parameters.
        /// </summary>
        public virtual bool SetCurrentTime()
        {
            return SetTime(DateTime.UtcNow, TimeZoneInfo.Local, Workspace);
        }

        /// <summary>
        /// Parses the displayed value of the first Time parameter with the date-and-time formatter,
        /// where an empty error string means success. Returns null when parsing reports an error.
        /// </summary>
        public DateTime? GetDate(IParametersManager workspace)
        {
            Parameter parameter = workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.Time));

            if (string.IsNullOrWhiteSpace(DataTypeFormatterDateAndTime.Instance.TryParse(parameter?.Value, out DateTime date)))
            {
                return date;
            }
            return null;
        }

        /// <summary>
        /// Writes three values through SetParameterValue. The SetTime parameter gets the POSIX zone
        /// string, and the SetTimeYear parameter gets the date as yyyy-MM-dd-HH:mm:ss. The
        /// SetTimeDst parameter gets the negation of its current BOOL: a true becomes false.
        /// Returns false when any of the three is missing, or when the watch read fails; the first
        /// two writes are already queued by then.
        /// </summary>
        public bool SetTime(DateTime dateToSet, TimeZoneInfo timeZone, IParametersManager workspace)
        {
            var setYearZoneParam = workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.SetTime));
            var setYearParam = workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.SetTimeYear));
            var setTimeParam = workspace.Parameters.FirstOrDefault(item => item.HasAttribute(ParameterAttributes.SetTimeDst));

            if (setYearZoneParam is null || setYearParam is null || setTimeParam is null)
                return false;

            SetParameterValue(setYearZoneParam, IoC.Instance.Resolve<IPosixZoneService>().GetPosixString(timeZone));
            SetParameterValue(setYearParam, dateToSet.ToString("yyyy-MM-dd-HH:mm:ss"));

            ValueUnion? value;
            // The current BOOL comes from the cached value when there is one, otherwise from a
            // fresh watch read.
            if (!setTimeParam.ValueUnion.HasValue)
            {
                if (!setTimeParam.Watch.Read(out value))
                    return false;
            }
            else
                value = setTimeParam.ValueUnion.Value;

            SetParameterValue(setTimeParam, new ValueUnion(!value.Value.BOOL).ToText(DataKind.BOOL));

            return true;
        }

        /// <summary>
        /// A null workspace or parameter list gives false instead of throwing.
        /// </summary>
        public bool CanChangeUoM(IParametersManager workspace)
        {
            return workspace?.Parameters?.Any(parameter => parameter.UoM != null) == true;
        }

        /// <summary>
        /// A null parameter or value is ignored. Each write is appended to the shared task chain
        /// under the lock, so writes run one after another on the thread pool in call order, and
        /// this call returns before the write happens. ContinueWith runs after any completion of
        /// the previous step, so an earlier failed write does not block later ones.
        /// </summary>
        public void SetParameterValue(Parameter parameter, string newValue)
        {
            if (parameter is null || newValue is null)
                return;

            lock (setParameterValueLock)
            {
                setParameterValueTask = setParameterValueTask.ContinueWith(_ =>
                {
                    // The value is set, reverted if the parameter then reports a Value error, and
                    // forwarded to OnParameterChanged only if it really differs, which pushes it
                    // to the device watch.
                    string lastValue = parameter.Value;
                    parameter.Value = newValue;
                    if (!string.IsNullOrWhiteSpace(parameter.GetPropertyError("Value")))
                        parameter.Value = lastValue;

                    if (parameter.Value != lastValue)
                        OnParameterChanged(parameter, "Value");
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Any type other than Cloned is replaced by GetDefaultConfigurationType, so the Personal
        /// default becomes Factory unless overridden. The new configuration is added and made
        /// active, which pushes its values into the parameters.
        /// </summary>
        protected Configuration AddConfiguration(string name, IEnumerable<ParameterData> parametersData, ApplicationInfo info = null, ConfigurationType type = ConfigurationType.Personal)
        {
            if (type != ConfigurationType.Cloned)
                type = GetDefaultConfigurationType();

            var cfg = new Configuration(new ConfigurationData(name)
            {
                Type = type,
                Parameters = parametersData.ToArray(),
                Info = info
            }, Workspace);
            Workspace.AddConfiguration(cfg);

            ActiveConfiguration = cfg;
            return cfg;
        }

        /// <summary>
        /// Records which watches are monitored now, turns them off and stops the monitoring view,
        /// runs the action, then turns exactly those watches back on and restarts monitoring.
        /// Watches that were off before stay off.
        /// </summary>
        protected void DoActionSuspendingMonitoring(Action action)
        {
            var monitoredParameters = Workspace.Parameters.Where(item => item.Watch is not null && item.Watch.IsMonitored).ToArray();

            SetMonitoring(monitoredParameters, false);

            Monitoring?.Stop();

            action?.Invoke();

            SetMonitoring(monitoredParameters, true);

            Monitoring?.Start();
        }

        /// <summary>
        /// Returns null for an empty name. Otherwise returns the existing tag with that name, or
        /// creates one and inserts it before the first tag that sorts after it by string.Compare.
        /// With tags B and D present, C goes to index 1 and E is appended.
        /// </summary>
        protected ParameterTag GetOrAddTag(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return null;

            var parameterTag = AvailableTags.FirstOrDefault(item => item.Name() == tag);
            if (parameterTag is null)
            {
                parameterTag = new ParameterTag(() => tag);

                int idx = AvailableTags.IndexOf(item => string.Compare(tag, item.Name()) < 0);
                if (idx != -1)
                    AvailableTags.Insert(idx, parameterTag);
                else
                    AvailableTags.Add(parameterTag);
            }

            return parameterTag;
        }

        /// <summary>
        /// A cancelled or empty name returns false. The data is migrated against the workspace
        /// parameter types and added under the chosen name with its migrated type. The diagnostics
        /// dialog then always follows, ending with the imported message.
        /// </summary>
        protected virtual bool ImportConfiguration(ConfigurationData configuration)
        {
            var name = RequestConfigurationName(configuration.Name);
            if (string.IsNullOrEmpty(name))
            {
                var d = new DiagnosticsContainer();
                d.AddMessage(CommissioningStrings.ConfigNotSpecified, null, null);
                return false;
            }

            var newCfgData = MigrateConfiguration(configuration, out var diagnostics);
            AddConfiguration(name, newCfgData.Parameters, configuration.Info, newCfgData.Type);

            diagnostics.AddMessage(CommissioningStrings.ConfigImported, null, null);
            ShowDiagnostics(diagnostics, "Import Configuration", newCfgData.Name);

            return true;
        }

        /// <summary>
        /// Only the workspace layout named Parameters is used; without it no watches are created.
        /// </summary>
        protected void LoadParametersLayout(RuntimeTarget target, bool startMonitoring = true)
        {
            CommissioningLayoutInfo layout = Workspace.GetLayout("Parameters");
            if (layout is not null)
                LoadCommissioningLayout(target, layout, startMonitoring);
        }

        /// <summary>
        /// Each layout entry that names an existing workspace parameter gets a new ParameterWatch
        /// on the target, replacing any earlier watch. Unknown names are skipped.
        /// </summary>
        protected void LoadCommissioningLayout(RuntimeTarget target, CommissioningLayoutInfo layoutInfo, bool startMonitoring = true)
        {
            foreach (var parameterItem in layoutInfo.Parameters)
            {
                var parameter = Workspace.GetParameter(parameterItem.Name);
                if (parameter is not null)
                {
                    parameter.Watch = new ParameterWatch(target, parameter.Data, parameterItem) { IsMonitored = startMonitoring };
                }
            }
        }

        /// <summary>
        /// Each tag name resolves to one shared ParameterTag, so every parameter using a name holds
        /// the same object. The filter relies on this.
        /// </summary>
        protected virtual void LoadTags()
        {
            foreach (var parameter in Workspace.Parameters)
            {
                foreach (var tagName in parameter.Data.Tags)
                {
                    var t = GetOrAddTag(tagName);
                    parameter.Tags.Add(t);
                }
            }
        }

        /// <summary>
        /// Entries whose names are not workspace parameters are dropped. Each kept value is
        /// converted to its parameter's data kind and reformatted, with REAL formatted as LREAL. A
        /// failed conversion adds an error and drops the entry. Name, info and type are carried
        /// over unchanged.
        /// </summary>
        protected ConfigurationData MigrateConfiguration(ConfigurationData configuration, out DiagnosticsContainer diagnostics)
        {
            diagnostics = new DiagnosticsContainer();

            var parameters = new List<ParameterData>();
            foreach (var item in configuration.Parameters)
            {
                var par = Workspace.GetParameter(item.Name);
                if (par is not null)
                {
                    var value = new ValueUnion();
                    var convertedValue = new ValueUnion();
                    if (TryConvertValue(item.Value, par.DataKind, out value, out convertedValue))
                    {
                        var datakind = par.DataKind;
                        if (par.DataKind.MatchWith(DataKind.REAL))
                            datakind = DataKind.LREAL;

                        string strValue = Parameter.FormatValue(value, datakind);
                        parameters.Add(new ParameterData() { Name = item.Name, Value = strValue });
                        // A warning is added only when the conversion changed the value and the
                        // reformatted text also differs from the original text, ignoring case.
                        if (!convertedValue.Equals(value) && !strValue.Equals(item.Value, StringComparison.OrdinalIgnoreCase))
                            diagnostics.AddWarning(CommissioningStrings.ConfigMigrateValueConverted, item.Name, item.Value, strValue);
                    }
                    else
                        diagnostics.AddError(CommissioningStrings.ConfigMigrateUnableToConvert, item.Name, item.Value);
                }
            }

            return new ConfigurationData()
            {
                Name = configuration.Name,
                Parameters = parameters.ToArray(),
                Info = configuration.Info,
                Type = configuration.Type
            };
        }

        /// <summary>
        /// Runs the rebuild on the loading service and returns its task; the context argument is
        /// passed on to ProcessParametersOperation.
        /// </summary>
        protected Task ProcessParametersOperationAsync(LoadingOperation operation, Action action = null, WorkspaceContext context = WorkspaceContext.None)
        {
            return LoadingService.ExecuteOperationAsync(operation, () =>
            {
                ProcessParametersOperation(action, context, MultiTagType.OR);
            });
        }

        /// <summary>
        /// Runs under SyncRoot. Only a call that finds RaiseListChangedEvents on does the rebuild;
        /// nested calls see events already off and just run their action. The outer call picks the
        /// target context (None keeps the current one), sets CurrentContext to None during the
        /// action, and detaches from the old manager. Afterwards it resolves the manager for that
        /// context, filters, refills and rebinds VisibleParameters, restores the context, and sets
        /// up chart watches when online with an open workspace.
        /// </summary>
        public void ProcessParametersOperation(Action action = null, WorkspaceContext context = WorkspaceContext.None, MultiTagType multiTagType = MultiTagType.OR)
        {
            lock (SyncRoot)
            {
                bool visibleParametersRaiseListChanged = VisibleParameters.RaiseListChangedEvents;
                if (visibleParametersRaiseListChanged)
                {
                    if (context == WorkspaceContext.None)
                        context = CurrentContext;

                    CurrentContext = WorkspaceContext.None;

                    VisibleParameters.RaiseListChangedEvents = false;
                    if (parametersManager is not null)
                        parametersManager.ParametersChanged -= OnParametersChanged;
                }

                // ComparedItems gets the same suspend-then-rebind treatment, so actions can change
                // it without each row raising its own event.
                bool comparedItemsRaiseListChanged = ComparedItems.RaiseListChangedEvents;
                if (comparedItemsRaiseListChanged)
                {
                    ComparedItems.RaiseListChangedEvents = false;
                }

                action?.Invoke();

                if (visibleParametersRaiseListChanged)
                {
                    parametersManager = GetParametersManager(context);

                    if (parametersManager is not null)
                        parametersManager.ParametersChanged += OnParametersChanged;

                    IEnumerable<Parameter> parameters;
                    // The profile named ReservedPriberoProfile sees every parameter; any other
                    // profile hides parameters with the ARTree or Visibility attribute.
                    if (ActiveProfile.Name == "ReservedPriberoProfile")
                        parameters = parametersManager.Parameters;
                    else
                        parameters = parametersManager.Parameters.Where(item => !item.HasAttribute(ParameterAttributes.ARTree) && !item.HasAttribute(ParameterAttributes.Visibility));

                    IEnumerable<Parameter> visibleParameters = FilterVisibleParameters(parameters, multiTagType);

                    // In the Configurations context only Configurable parameters are listed, and
                    // the previous rows re-raise ConfigurationValue so bindings read it again. In
                    // other contexts the previous rows' ConfigurationValue errors are cleared.
                    if (context == WorkspaceContext.Configurations)
                    {
                        visibleParameters = visibleParameters.Where(item => item.HasAttribute(ParameterAttributes.Configurable));

                        VisibleParameters.ForEach(p => p.OnPropertyChanged("ConfigurationValue"));
                    }
                    else
                    {
                        VisibleParameters.ForEach(p => p.SetPropertyError("ConfigurationValue", null));
                    }

                    // The list contents are replaced while events are off. ResetBindings then
                    // notifies bound views once, on the UI thread.
                    VisibleParameters.Update(visibleParameters);
                    VisibleParameters.RaiseListChangedEvents = true;

                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        VisibleParameters.ResetBindings();
                    });

                    CurrentContext = context;

                    // Chart watches need the watches created on connection, so they are set up
                    // only while online with an open workspace.
                    if (Workspace is not null && Workspace.IsOpen && IsOnLine)
                        InitChartsParameters();
                }

                if (comparedItemsRaiseListChanged)
                {
                    ComparedItems.RaiseListChangedEvents = true;
                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        ComparedItems.ResetBindings();
                    });
                }
            }
        }

        /// <summary>
        /// Suggests the first free name formed by appending 1, 2 and so on to the given base, or to
        /// the localized Configuration word. With Configuration1 and Configuration2 taken,
        /// Configuration3 is proposed. The dialog's validator rejects empty names and names already
        /// in the workspace.
        /// </summary>
        protected string RequestConfigurationName(string suggestedName = null)
        {
            string name;
            int idx = 1;
            do
            {
                name = $"{suggestedName ?? CommissioningStrings.Configuration}{idx++}";
            } while (Workspace.GetConfiguration(name) is not null);

            return DialogService.RequestInput(new DialogInputSettings(CommissioningStrings.NewConfiguration, CommissioningStrings.NewConfiguration, name,
                                                                      (name) =>
                                                                      {
                                                                          if (string.IsNullOrEmpty(name))
                                                                              return ComponentsStrings.InvalidCharactersInName;

                                                                          if (Workspace.GetConfiguration(name) is not null)
                                                                              return string.Format(CommissioningStrings.LocalConfigurationAlreadyExist, name);

                                                                          return null;
                                                                      }));
        }

        /// <summary>
        /// Asks the target for the commissioning block with the fixed block IDs and the .stc
        /// extension, then loads it. Returns null when no path comes back.
        /// </summary>
        protected CommissioningInfo RetrieveCommissioningInfo(RuntimeTarget target, LoadingOperation operation)
        {
            string commissioningFilePath = target.GetOrUploadBlock(0x3BB, 0x1, ".stc", operation);
            if (String.IsNullOrEmpty(commissioningFilePath))
                return null;

            return CommissioningInfo.Load(commissioningFilePath);
        }

        /// <summary>
        /// Profiles arrive as a tar archive, and each file is loaded as secured ProfileData. No
        /// path gives an empty array.
        /// </summary>
        protected ProfileData[] RetrieveProfiles(RuntimeTarget target, LoadingOperation operation)
        {
            string profilesPath = target.GetOrUploadBlock(0x3BB, 0x02, ".tar", operation);
            if (String.IsNullOrEmpty(profilesPath))
                return Array.Empty<ProfileData>();

            TarArchive tarArchive = new TarArchive(profilesPath);

            List<ProfileData> profiles = new();
            foreach (var item in tarArchive.Files)
                profiles.Add(SecuredData<ProfileData>.Load(item.Content));

            return profiles.ToArray();
        }

        /// <summary>
        /// Languages arrive as a tar archive in the same way, one LanguageData per file. No path
        /// gives an empty array.
        /// </summary>
        protected LanguageData[] RetrieveLanguages(RuntimeTarget target, LoadingOperation operation)
        {
            string languagesPath = target.GetOrUploadBlock(0x3BB, 0x04, ".tar", operation);
            if (String.IsNullOrEmpty(languagesPath))
                return Array.Empty<LanguageData>();

            TarArchive tarArchive = new TarArchive(languagesPath);

            var languages = new List<LanguageData>();
            foreach (var item in tarArchive.Files)
                languages.Add(LanguageData.Load(item.Content));

            return languages.ToArray();
        }

        /// <summary>
        /// Non-configurable parameters are ignored. An empty configuration value removes the
        /// parameter's entry. Otherwise the entry is created if missing and its value set. The
        /// workspace is then marked modified.
        /// </summary>
        protected void SetConfigurationValue(Configuration configuration, Parameter parameter)
        {
            if (!parameter.HasAttribute(ParameterAttributes.Configurable))
                return;

            var parameterInConfiguration = configuration.GetParameter(parameter.Name);

            if (string.IsNullOrEmpty(parameter.ConfigurationValue))
            {
                if (parameterInConfiguration is not null)
                {
                    configuration.RemoveParameter(parameter.Name);
                }
            }
            else
            {
                if (parameterInConfiguration is null)
                {
                    parameterInConfiguration = new ConfigurationParameter(parameter);
                    configuration.AddParameter(parameterInConfiguration);
                }

                parameterInConfiguration.Value = parameter.ConfigurationValue;

                // Dependents are re-parsed. For example, when entry B has its Max pointing at A,
                // changing A re-parses B's current configuration value through its parameter in
                // the current manager. A dependent that now has errors becomes SelectedParameter.
                foreach (var cfgPar in configuration.Parameters.Where(p =>
                                                                        (p.Min is not null && p.Min.Name == parameterInConfiguration.Name)
                                                                     || (p.Max is not null && p.Max.Name == parameterInConfiguration.Name)))
                {
                    var par = parametersManager.Parameters.FirstOrDefault(p2 => p2.Name == cfgPar.Name);
                    if (par is not null)
                    {
                        par.ParseAndConvertValue("ConfigurationValue", par.ConfigurationValue, true);
                        if (par.ObjectHasErrors)
                            SelectedParameter = par;
                    }
                }
            }

            Workspace.OnParameterModified(parameter);
        }

        /// <summary>
        /// Flags every workspace watch as monitored; parameters without a watch are skipped.
        /// </summary>
        protected void StartMonitoring()
        {
            SetMonitoring(Workspace.Parameters, true);
        }

        /// <summary>
        /// Clears the monitored flag on every workspace watch.
        /// </summary>
        protected void StopMonitoring()
        {
            SetMonitoring(Workspace.Parameters, false);
        }

        protected void ClearMonitoring(RuntimeTarget target)
        {
            target.ClearMonitoring();
        }

        /// <summary>
        /// Only RuntimeWatch watches are rebound to the given target; other watches are left as
        /// they are.
        /// </summary>
        protected void UpdateMonitoring(RuntimeTarget target)
        {
            Workspace.Parameters.ForEach(p =>
            {
                (p.Watch as RuntimeWatch)?.Update(target);
            });
        }

        protected void SetMonitoring(IEnumerable<Parameter> parameters, bool enable)
        {
            foreach (Parameter item in parameters)
            {
                if (item.Watch is not null)
                {
                    item.Watch.IsMonitored = enable;
                }
            }
        }

        /// <summary>
        /// Hook called at the end of LoadWorkspace; derived classes can read their settings file
        /// through the path overload.
        /// </summary>
        protected virtual void LoadUserSettings()
        {

        }

        /// <summary>
        /// Hook called from CloseWorkspace and on application exit.
        /// </summary>
        protected virtual void SaveUserSettings()
        {

        }

        /// <summary>
        /// A missing file, or any read or XML error, leaves the current settings unchanged;
        /// exceptions are swallowed.
        /// </summary>
        protected void LoadUserSettings(string userSettingsFilePath)
        {
            if (!File.Exists(userSettingsFilePath))
                return;

            try
            {
                WorkspaceUserOptionsData userOptionsData = XmlUtils.FromXml<WorkspaceUserOptionsData>(File.ReadAllBytes(userSettingsFilePath));
                ApplyUserSettings(userOptionsData);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only the chart parameter names are taken from user settings; null settings change
        /// nothing.
        /// </summary>
        protected void ApplyUserSettings(WorkspaceUserOptionsData userSettings)
        {
            if (userSettings is not null)
            {
                chartParameters = userSettings.Charts.Parameters;
            }
        }

        /// <summary>
        /// Writes the chart parameter names into the given object, or into a new one when none is
        /// passed, and returns it.
        /// </summary>
        protected WorkspaceUserOptionsData StoreUserSettings(WorkspaceUserOptionsData userSettings = null)
        {
            if (userSettings is null)
                userSettings = new WorkspaceUserOptionsData();

            userSettings.Charts.Parameters = chartParameters;
            return userSettings;
        }

        /// <summary>
        /// A change of unit of measure triggers an empty ProcessParametersOperation, which rebuilds
        /// and rebinds VisibleParameters so views reformat with the new units.
        /// </summary>
        protected void Settings()
        {
            SettingsViewModel vm = new SettingsViewModel(Workspace);
            vm.OnUomChanged += (s, e) =>
            {
                ProcessParametersOperation(() =>
                {

                });
            };
            vm.AppearDialog();
        }

        private bool isComparingMode;

        /// <summary>
        /// Flipped by ToggleCfgComparingMode, which flips it back when the user cancels or there is
        /// nothing to compare with.
        /// </summary>
        public bool IsComparingMode
        {
            get => isComparingMode;
            set => SetProperty(ref isComparingMode, value);
        }

        private string compareCfgAName;

        /// <summary>
        /// Names of the two sides of the current comparison, set from the background comparison
        /// task.
        /// </summary>
        public string CompareCfgAName
        {
            get => compareCfgAName;
            private set => SetProperty(ref compareCfgAName, value);
        }

        private string compareCfgBName;

        public string CompareCfgBName
        {
            get => compareCfgBName;
            private set => SetProperty(ref compareCfgBName, value);
        }

        private ITargetsManager targetsManager;

        /// <summary>
        /// Resolved from IoC on first use and cached.
        /// </summary>
        public ITargetsManager TargetsManager
        {
            get => targetsManager ??= IoC.Instance.Resolve<ITargetsManager>();
        }

        private ICommand cmdAddConfiguration;

        /// <summary>
        /// Each command is created on first access and cached in its field.
        /// </summary>
        public ICommand CmdAddConfiguration
        {
            get => cmdAddConfiguration ??= new DelegateCommand(AddConfiguration);
        }

        private ICommand cmdAddLanguage;

        public ICommand CmdAddLanguage
        {
            get => cmdAddLanguage ??= new DelegateCommand(AddLanguage);
        }

        private ICommand cmdAddNewTag;

        public ICommand CmdAddNewTag
        {
            get => cmdAddNewTag ??= new DelegateCommand<string>((tag) =>
                                    {
                                        GetOrAddTag(tag);
                                    });
        }

        private ICommand cmdApplyClonedConfiguration;

        public ICommand CmdApplyClonedConfiguration
        {
            get => cmdApplyClonedConfiguration ??= new DelegateCommand<Configuration>(ApplyClonedConfigurationAsync);
        }

        private ICommand cmdApplyDefaultValuesToConfiguration;

        public ICommand CmdApplyDefaultValuesToConfiguration
        {
            get => cmdApplyDefaultValuesToConfiguration ??= new DelegateCommand<Configuration>(ApplyDefaultValuesToConfiguration);
        }

        private ICommand cmdApplyConfiguration;

        public ICommand CmdApplyConfiguration
        {
            get => cmdApplyConfiguration ??= new DelegateCommand<Configuration>(ApplyConfigurationAsync);
        }

        private ICommand cmdApplyConfigurationFromFile;

        public ICommand CmdApplyConfigurationFromFile
        {
            get => cmdApplyConfigurationFromFile ??= new DelegateCommand(() =>
                                                        {
                                                            ApplyConfigurationFromFile(false);
                                                        });
        }

        private ICommand cmdApplyCloneFromFile;

        public ICommand CmdApplyCloneFromFile
        {
            get => cmdApplyCloneFromFile ??= new DelegateCommand(() =>
                                                        {
                                                            ApplyConfigurationFromFile(true);
                                                        });
        }

        private ICommand cmdChangeWorkspaceContext;

        public ICommand CmdChangeWorkspaceContext
        {
            get => cmdChangeWorkspaceContext ??= new DelegateCommand<WorkspaceContext>(ChangeWorkspaceContext);
        }

        private ICommand cmdClearConfiguration;

        public ICommand CmdClearConfiguration
        {
            get => cmdClearConfiguration ??= new DelegateCommand<Configuration>(ClearConfiguration);
        }

        private ICommand cmdCopyConfiguration;

        public ICommand CmdCopyConfiguration
        {
            get => cmdCopyConfiguration ??= new DelegateCommand<Configuration>(CopyConfiguration);
        }

        private ICommand cmdCopyValuesToConfiguration;

        public ICommand CmdCopyValuesToConfiguration
        {
            get => cmdCopyValuesToConfiguration ??= new DelegateCommand(CopyValuesToConfiguration);
        }

        private ICommand cmdCreateClonedConfiguration;

        public ICommand CmdCreateClonedConfiguration
        {
            get => cmdCreateClonedConfiguration ??= new DelegateCommand(CreateClonedConfiguration);
        }

        private ICommand cmdDeviceRecover;

        public ICommand CmdDeviceRecover
        {
            get => cmdDeviceRecover ??= new DelegateCommand(DeviceRecover);
        }

        private ICommand cmdExportConfiguration;

        public ICommand CmdExportConfiguration
        {
            get => cmdExportConfiguration ??= new DelegateCommand<Configuration>(ExportConfiguration);
        }

        private ICommand cmdExportValuesLog;

        public ICommand CmdExportValuesLog
        {
            get => cmdExportValuesLog ??= new DelegateCommand(ExportValuesLogAsync);
        }

        private ICommand cmdImportConfiguration;

        public ICommand CmdImportConfiguration
        {
            get => cmdImportConfiguration ??= new DelegateCommand(ImportConfiguration);
        }

        private ICommand cmdParameterChanged;

        public ICommand CmdParameterChanged
        {
            // The command carries only a column name. The edit applies to SelectedParameter, and
            // CanEditParameter enables the command per column.
            get => cmdParameterChanged ?? (cmdParameterChanged = new DelegateCommand<string>(OnParameterChanged, CanEditParameter));
        }

        private ICommand cmdRemoveConfiguration;

        public ICommand CmdRemoveConfiguration
        {
            get => cmdRemoveConfiguration ?? (cmdRemoveConfiguration = new DelegateCommand<Configuration>(RemoveConfiguration));
        }

        private ICommand cmdRemoveLanguage;

        public ICommand CmdRemoveLanguage
        {
            get => cmdRemoveLanguage ?? (cmdRemoveLanguage = new DelegateCommand<Language>(RemoveLanguage));
        }

        private ICommand cmdRemoveParameter;

        public ICommand CmdRemoveParameter
        {
            get => cmdRemoveParameter ?? (cmdRemoveParameter = new DelegateCommand<Parameter>(RemoveParameter));
        }

        private ICommand cmdSaveWorkspace;

        public ICommand CmdSaveWorkspace
        {
            get => cmdSaveWorkspace ??= new DelegateCommand(SaveWorkspace);
        }

        private ICommand cmdSaveAsWorkspace;

        public ICommand CmdSaveAsWorkspace
        {
            get => cmdSaveAsWorkspace ??= new DelegateCommand(SaveAsWorkspace);
        }

        private ICommand cmdSelectAllTags;

        public ICommand CmdSelectAllTags
        {
            get => cmdSelectAllTags ??= new DelegateCommand<bool>(SelectAllTags);
        }

        private ICommand cmdSetConfigurationValues;

        public ICommand CmdSetConfigurationValues
        {
            get => cmdSetConfigurationValues ??= new DelegateCommand(SetConfigurationValues);
        }

        private ICommand cmdShowCredits;

        public ICommand CmdShowCredits
        {
            get => cmdShowCredits ??= new DelegateCommand(ShowCredits);
        }

        private ICommand cmdToggleTag;

        public ICommand CmdToggleTag
        {
            get => cmdToggleTag ??= new DelegateCommand<ParameterTag>(ToggleTag);
        }

        private ICommand cmdTranslateLanguage;

        public ICommand CmdTranslateLanguage
        {
            get => cmdTranslateLanguage ??= new DelegateCommand<Language>(TranslateLanguage);
        }

        private ICommand cmdUpdateClonedConfiguration;

        public ICommand CmdUpdateClonedConfiguration
        {
            get => cmdUpdateClonedConfiguration ??= new DelegateCommand<Configuration>(UpdateClonedConfiguration);
        }

        private ICommand cmdSetCurrentTime;

        public ICommand CmdSetCurrentTime
        {
            get => cmdSetCurrentTime ??= new DelegateCommand(SetCurrentTimeToDevice);
        }

        private ICommand cmdSettings;

        public ICommand CmdSettings
        {
            get => cmdSettings ??= new DelegateCommand(Settings);
        }

        private ICommand cmdToggleCfgComparingMode;

        public ICommand CmdToggleCfgComparingMode
        {
            get => cmdToggleCfgComparingMode ??= new DelegateCommand(ToggleCfgComparingMode);
        }

        private ICommand cmdSnapshot;

        public ICommand CmdSnapshot
        {
            // Accepts any Target; Snapshot ignores targets that are not RuntimeTarget.
            get => cmdSnapshot ??= new DelegateCommand<Target>(Snapshot);
        }

        /// <summary>
        /// Sorted by name through GetOrAddTag, and shared with each parameter's tag list.
        /// </summary>
        public DispatchedObservableCollection<ParameterTag> AvailableTags { get; } = new DispatchedObservableCollection<ParameterTag>();
        public MonitoringViewModel Monitoring { get; } = new MonitoringViewModel();
        public ObservableCollection<Parameter> SelectedParameters { get; } = new ObservableCollection<Parameter>();
        /// <summary>
        /// Rebuilt only inside ProcessParametersOperation, which turns its list-change events off
        /// while replacing the contents.
        /// </summary>
        public BindingList<Parameter> VisibleParameters { get; } = new BindingList<Parameter>();
        /// <summary>
        /// Filled with the comparison result and cleared when comparing mode is turned off.
        /// </summary>
        public BindingList<ComparedParameter> ComparedItems { get; } = new();

        /// <summary>
        /// Starts in Monitoring. During the action of an outermost ProcessParametersOperation it
        /// reads None, and the chosen context is restored afterwards.
        /// </summary>
        private WorkspaceContext currentContext = WorkspaceContext.Monitoring;

        public WorkspaceContext CurrentContext
        {
            get
            {
                return currentContext;
            }
            set
            {
                SetProperty(ref currentContext, value);
            }
        }

        public Workspace Workspace { get; } = new Workspace();

        /// <summary>
        /// Set on connection and cleared on disconnection; cloned configurations take their boot
        /// and firmware versions from it.
        /// </summary>
        public DeviceInfoData DeviceInfo { get; set; }

        private bool canClone;
        public bool CanClone
        {
            get
            {
                return canClone;
            }
            set
            {
                SetProperty(ref canClone, value);
            }
        }

        private bool canCopyConfiguration;
        public bool CanCopyConfiguration
        {
            get
            {
                return canCopyConfiguration;
            }
            set
            {
                SetProperty(ref canCopyConfiguration, value);
            }
        }

        public bool HasActiveConfiguration
        {
            // Both null and the NoConfiguration sentinel count as no active configuration.
            get { return ActiveConfiguration is not null && ActiveConfiguration != NoConfiguration; }
        }

        public bool HasActiveClonedConfiguration
        {
            get { return HasActiveConfiguration && ActiveConfiguration.Type == ConfigurationType.Cloned; }
        }

        public bool HasActiveNotClonedConfiguration
        {
            get { return HasActiveConfiguration && ActiveConfiguration.Type != ConfigurationType.Cloned; }
        }

        public bool HasActiveLanguage
        {
            // A language with an empty name counts as none, so the default language that
            // TranslateLanguage looks up by empty name is never reported as active here.
            get { return ActiveLanguage is not null && !string.IsNullOrEmpty(ActiveLanguage.Name); }
        }

        public bool HasActiveProfile
        {
            get { return ActiveProfile is not null && ActiveProfile != NoProfile; }
        }

        /// <summary>
        /// Role flags that are false here; derived classes can widen ARTree and Visibility handling
        /// and offer translation.
        /// </summary>
        public virtual bool IsPriberoUser
        {
            get { return false; }
        }

        public virtual bool IsDeveloperUser
        {
            get { return false; }
        }

        private bool isSetTimeAvailable;
        public virtual bool IsSetTimeAvailable
        {
            get => isSetTimeAvailable;
            set
            {
                SetProperty(ref isSetTimeAvailable, value);
            }
        }

        public bool IsOnLine
        {
            // Read from the active target each time; a missing target means offline. The connect
            // and disconnect hooks raise its change notification.
            get => TargetsManager.ActiveTarget?.OnLine ?? false;
        }

        private bool isSnapshotPresent;
        public bool IsSnapshotPresent
        {
            get => isSnapshotPresent;
            private set
            {
                SetProperty(ref isSnapshotPresent, value);
            }
        }

        private Parameter selectedParameter;

        public Parameter SelectedParameter
        {
            get => selectedParameter;
            set
            {
                SetProperty(ref selectedParameter, value);
            }
        }

        public virtual bool StandAloneEditing
        {
            // True here, so connection and disconnection are reported to the status bar by this
            // class.
            get => true;
        }

        /// <summary>
        /// Taken from the target's master each time a target connects.
        /// </summary>
        public CommissioningCrcInfo TargetCommissioningCrcInfo { get; private set; }

        /// <summary>
        /// Language values are also set from the background translation task, so the description
        /// update is marshalled to the UI thread. Names without a workspace parameter are ignored.
        /// </summary>
        private void OnLanguageValueChanged(object sender, LanguageValue e)
        {
            DispatcherService.ExecuteOnUiThread(() =>
            {
                Parameter parameter = Workspace.GetParameter(e.Name);
                if (parameter is not null)
                    parameter.Description = e.Text;
            });
        }

        /// <summary>
        /// Any change to the manager's parameter list triggers a full rebuild in the current
        /// context.
        /// </summary>
        private void OnParametersChanged(object sender, EventArgs e)
        {
            ProcessParametersOperation(null, WorkspaceContext.None, MultiTagType.OR);
        }

        /// <summary>
        /// Creates an empty configuration; AddConfiguration replaces the Personal type with the
        /// default type.
        /// </summary>
        private void AddConfiguration()
        {
            var name = RequestConfigurationName();
            if (name is not null)
                AddConfiguration(name, Enumerable.Empty<ParameterData>(), null, ConfigurationType.Personal);
        }

        /// <summary>
        /// The validator rejects names of languages already present. The new language becomes
        /// active, which refreshes descriptions, and only IsPriberoUser users are offered automatic
        /// translation.
        /// </summary>
        private void AddLanguage()
        {
            string name = DialogService.RequestInput(new DialogInputSettings(CommissioningStrings.AddLanguage,
                                                                            CommissioningStrings.AddLanguage,
                                                                            string.Empty,
                                                                            (value) =>
                                                                            {
                                                                                if (Workspace.GetLanguage(value) is not null)
                                                                                    return string.Format(CommissioningStrings.LanguageAlreadyExists, value);

                                                                                return null;
                                                                            }));
            if (string.IsNullOrEmpty(name))
                return;

            var language = Language.Parse(new LanguageData() { Name = name });

            Workspace.AddLanguage(language);
            ActiveLanguage = language;

            if (IsPriberoUser)
            {
                var result = DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.AutoTranslateLanguageQ,
                                                                                 CommissioningStrings.AutoTranslateLanguage, DialogMessageType.Question, DialogButton.YesNo));
                if (result == DialogResult.Yes)
                {
                    TranslateLanguage(language);
                }
            }
        }

        /// <summary>
        /// Applies with default options on the loading service and returns immediately; the
        /// diagnostics dialog appears when the apply finishes.
        /// </summary>
        protected void ApplyConfigurationAsync(Configuration configuration)
        {
            var operation = new LoadingOperation(ComponentsStrings.LoadingPleaseWait, CommissioningStrings.ApplyConfiguration, 1000, -1);
            LoadingService.ExecuteOperationAsync(operation, () =>
            {
                ApplyConfiguration(configuration);
            });
        }

        /// <summary>
        /// The flag selects the file extension and the required type: .stclone files must hold a
        /// Cloned configuration and .stconfiguration files a Factory one. Unreadable files and type
        /// mismatches are logged and shown, and stop here.
        /// </summary>
        private void ApplyConfigurationFromFile(bool clonedConfiguration)
        {
            string operationDescription = CommissioningStrings.ApplyConfiguration;
            string filesExtension = ".stconfiguration";
            string extensionDescription = CommissioningStrings.Configuration;
            if (clonedConfiguration)
            {
                operationDescription = CommissioningStrings.ApplyCloneConfig;
                filesExtension = ".stclone";
                extensionDescription = CommissioningStrings.Clone;
            }

            string selectedFile = DialogService.BrowseFile(new DialogFileSettings(operationDescription,
                                                                                  null,
                                                                                  filesExtension,
                                                                                  extensionDescription))?.FirstOrDefault();
            if (string.IsNullOrEmpty(selectedFile))
                return;

            ConfigurationData configuration = null;
            string mismatchingErrorMessage = null;

            try
            {
                configuration = SecuredData<ConfigurationData>.Load(selectedFile);
            }
            catch
            {
                mismatchingErrorMessage = ComponentsStrings.InvalidFileFormat;
            }

            if (configuration is not null)
            {
                if (clonedConfiguration)
                {
                    if (configuration.Type != ConfigurationType.Cloned)
                        mismatchingErrorMessage = CommissioningStrings.ConfigurationMustBeClone;
                }
                else
                {
                    if (configuration.Type != ConfigurationType.Factory)
                        mismatchingErrorMessage = CommissioningStrings.ConfigurationMustBeFactory;
                }
            }

            if (!string.IsNullOrEmpty(mismatchingErrorMessage))
            {
                DebugLogsUtils.WriteLine($"{CommissioningStrings.Error}:{mismatchingErrorMessage}");
                DialogService.ShowMessage(new DialogMessageSettings(mismatchingErrorMessage, ComponentsStrings.Error, DialogMessageType.Error));
                return;
            }

            // Migration diagnostics are shown only when they contain errors, and the apply
            // continues regardless. The migrated data becomes a temporary Configuration that is
            // not added to the workspace.
            var newCfg = MigrateConfiguration(configuration, out var diagnose);
            if (diagnose.HasErrors)
                ShowDiagnostics(diagnose, "Migrate Configuration", configuration.Name);
            var cfg = new Configuration(newCfg, Workspace);

            if (clonedConfiguration)
                ApplyClonedConfigurationAsync(cfg);
            else
                ApplyConfigurationAsync(cfg);
        }

        /// <summary>
        /// Only Configurable parameters with a non-empty default are written. Each one goes through
        /// SetConfigurationValue, so the configuration entries and dependent limits follow.
        /// </summary>
        protected virtual void ApplyDefaultValuesToConfiguration(Configuration configuration)
        {
            ProcessParametersOperation(() =>
            {
                foreach (var parameter in Workspace.Parameters.Where(item => !string.IsNullOrEmpty(item.DefaultValue) && item.HasAttribute(ParameterAttributes.Configurable)))
                {
                    parameter.ConfigurationValue = parameter.DefaultValue;
                    SetConfigurationValue(configuration, parameter);
                }
            });
        }

        /// <summary>
        /// No selected parameter means the grid command is disabled.
        /// </summary>
        private bool CanEditParameter(string propertyName)
        {
            if (SelectedParameter is null)
                return false;

            return CanEditParameter(SelectedParameter, propertyName);
        }

        /// <summary>
        /// Switches context through the asynchronous rebuild with a please-wait operation.
        /// </summary>
        private void ChangeWorkspaceContext(WorkspaceContext context)
        {
            LoadingOperation operation = new LoadingOperation(ComponentsStrings.LoadingPleaseWait, ComponentsStrings.LoadingPleaseWait);

            ProcessParametersOperationAsync(operation, null, context);
        }

        /// <summary>
        /// Clears the displayed configuration value of every parameter. SetConfigurationValue
        /// removes the entries of configurable ones and skips the others.
        /// </summary>
        private void ClearConfiguration(Configuration configuration)
        {
            ProcessParametersOperation(() =>
            {
                foreach (Parameter parameter in Workspace.Parameters)
                {
                    parameter.ConfigurationValue = string.Empty;
                    SetConfigurationValue(configuration, parameter);
                }
            });
        }

        /// <summary>
        /// Reads the current value of every cloneable parameter that has a watch. Any empty value
        /// stops with a retry message; an empty set then reports that no cloneable parameters
        /// exist. The configuration is stamped with the device's boot and firmware versions from
        /// DeviceInfo, added and activated.
        /// </summary>
        private void CreateClonedConfiguration()
        {
            var parametersData = SaveCloneableParameters();

            if (parametersData.Any(p => string.IsNullOrEmpty(p.Value)))
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.UnableToReadParametersRetry, ComponentsStrings.Error, DialogMessageType.Error));
                return;
            }

            if (parametersData.Length == 0)
            {
                DebugLogsUtils.WriteLine($"{CommissioningStrings.Error}:{CommissioningStrings.NoCloneableParametersFound}");
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.NoCloneableParametersFound, ComponentsStrings.Error, DialogMessageType.Error));
                return;
            }

            var name = RequestConfigurationName();
            if (name is null)
                return;

            Configuration cfg = new Configuration(new ConfigurationData(name) { Type = ConfigurationType.Cloned, Parameters = parametersData }, Workspace);
            UpdateClonedConfigurationBootAndFirmware(cfg);
            Workspace.AddConfiguration(cfg);
            ActiveConfiguration = cfg;
        }

        private void DeviceRecover()
        {
            IoC.Instance.Resolve<DeviceRecoverViewModel>().Appear();
        }

        /// <summary>
        /// Cloned configurations are offered as .stclone, others as .stconfiguration.
        /// Workspace.ExportConfiguration builds the data that the overridable writer saves.
        /// </summary>
        private void ExportConfiguration(Configuration configuration)
        {
            string file = DialogService.SaveFile(new DialogFileSettings(CommissioningStrings.ExportConfiguration, configuration.Name,
                                                                        configuration.Type == ConfigurationType.Cloned ? ".stclone" : ".stconfiguration",
                                                                        CommissioningStrings.ConfigurationExtensionDescription));
            if (string.IsNullOrEmpty(file))
                return;

            ConfigurationData configurationData = Workspace.ExportConfiguration(configuration);
            ExportConfiguration(configurationData, file);
        }

        protected virtual void ExportConfiguration(ConfigurationData configurationData, string filePath)
        {
            configurationData.Save(filePath, true);
        }

        /// <summary>
        /// Exports the selected parameters if any are selected, otherwise all visible ones. The
        /// suggested file name is the workspace name plus a timestamp, and the export runs on the
        /// loading service.
        /// </summary>
        private void ExportValuesLogAsync()
        {
            string filePath = DialogService.SaveFile(new DialogFileSettings(CommissioningStrings.ExportValuesLog, $"{Workspace.Name}-{System.DateTime.Now.ToString("yyyyMMdd-HHmmss")}.csv", ".csv"));
            if (string.IsNullOrEmpty(filePath))
                return;

            var operation = new LoadingOperation(ComponentsStrings.Export, ComponentsStrings.Export);

            LoadingService.ExecuteOperationAsync(operation, () =>
            {
                IEnumerable<Parameter> parameters;

                if (SelectedParameters.Count > 0)
                    parameters = SelectedParameters;
                else
                    parameters = VisibleParameters;

                ExportValuesLog(filePath, parameters);
            });
        }

        /// <summary>
        /// Builds a one-second time grid from the earliest first sample among the parameters up to
        /// now. It then writes a semicolon-separated CSV with a Time column and one column per
        /// parameter; parameters without samples get empty cells. With the earliest sample at
        /// 10:00:00.0 and an export at 10:00:03.5, rows are written for :00, :01, :02 and :03. With
        /// no samples at all, only the header is written.
        /// </summary>
        private void ExportValuesLog(string filePath, IEnumerable<Parameter> parameters)
        {
            var startTime = DateTime.MaxValue;
            foreach (var parameter in parameters)
            {
                if (parameter.Watch is not null && parameter.Watch.Values.Count > 0)
                {
                    var first = parameter.Watch.Values.First();
                    if (first.Time < startTime)
                        startTime = first.Time;
                }
            }

            var dict = new Dictionary<string, List<string>>();
            var timings = new List<DateTime>();
            for (DateTime dt = startTime, end = DateTime.Now; dt < end; dt = dt.AddSeconds(1))
                timings.Add(dt);

            foreach (var parameter in parameters)
            {
                if (parameter.Watch is not null && parameter.Watch.Values.Count > 0)
                    dict.Add(parameter.Name, ExportParameterValues(parameter, timings));
            }

            // The file is overwritten and written as UTF-8.
            using (var textWriter = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                var conf = CsvUtils.GetDefaultConfiguration();
                conf.Delimiter = ";";

                using (var csvWriter = new CsvHelper.CsvWriter(textWriter, conf))
                {
                    csvWriter.WriteField("Time");
                    foreach (Parameter parameter in parameters)
                    {
                        csvWriter.WriteField(parameter.Name);
                    }
                    csvWriter.NextRecord();

                    for (int time = 0; time < timings.Count; time++)
                    {
                        csvWriter.WriteField(timings[time]);

                        foreach (Parameter parameter in parameters)
                        {
                            if (dict.TryGetValue(parameter.Name, out List<string> values))
                            {
                                csvWriter.WriteField(values[time]);
                            }
                            else
                            {
                                csvWriter.WriteField(string.Empty);
                            }
                        }
                        csvWriter.NextRecord();
                    }
                }
            }
        }

        /// <summary>
        /// Walks the samples once, assuming they are stored in time order. For each grid time it
        /// advances to the last sample at or before that time and writes its value, carrying the
        /// last value forward. Times before the first sample get the first sample's value because
        /// index starts at 1. Samples 5 at 0 s and 7 at 2.5 s give 5, 5, 5, 7 for grid times 0 to
        /// 3.
        /// </summary>
        private List<string> ExportParameterValues(Parameter parameter, List<DateTime> timings)
        {
            var values = new List<string>();
            WatchValue[] watchValues = parameter.Watch.Values.ToArray();

            int index = 1;
            foreach (var time in timings)
            {
                while (index < watchValues.Length && watchValues[index].Time <= time)
                {
                    index++;
                }
                values.Add(watchValues[index - 1].Value.Value.ToText(parameter.DataKind));
            }

            return values;
        }

        /// <summary>
        /// Reads the snapshot count from a runtime option; an error or a null value counts as zero.
        /// </summary>
        private int GetNrOfSnapshotPresent(RuntimeTarget target)
        {
            string err = target.Master.GetRTOption(RTOptions.SnapShotNumber, out object value);
            if (string.IsNullOrEmpty(err) && value != null)
            {
                return (int)((SnapshotInfo)value).SnapshotNumber;
            }

            return 0;
        }

        /// <summary>
        /// Accepts both .stconfiguration and .stclone. Any load exception leaves the data null,
        /// which is logged and shown.
        /// </summary>
        private void ImportConfiguration()
        {
            var filesFormat = new Tuple<string, string>[2];

            filesFormat[0] = Tuple.Create(".stconfiguration", CommissioningStrings.Configuration);
            filesFormat[1] = Tuple.Create(".stclone", CommissioningStrings.Clone);

            string file = DialogService.BrowseFile(new DialogFileSettings(CommissioningStrings.ImportConfiguration, null, null, filesFormat))?.FirstOrDefault();
            if (string.IsNullOrEmpty(file))
                return;

            ConfigurationData configuration = null;

            try
            {
                configuration = SecuredData<ConfigurationData>.Load(file);
            }
            catch { }

            if (configuration is null)
            {
                DebugLogsUtils.WriteLine($"{ComponentsStrings.Error}:{CommissioningStrings.ErrorImportingConfiguration}");
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.ErrorImportingConfiguration, ComponentsStrings.Error, DialogMessageType.Error));
                return;
            }

            ImportConfiguration(configuration);
        }

        private void OnParameterChanged(string propertyName)
        {
            OnParameterChanged(SelectedParameter, propertyName);
        }

        /// <summary>
        /// After confirmation, an active configuration is replaced first by the first other
        /// configuration or the sentinel, so parameters take the replacement's values before the
        /// removal.
        /// </summary>
        protected virtual void RemoveConfiguration(Configuration configuration)
        {
            DialogResult res = DialogService.ShowMessage(new DialogMessageSettings($"{CommissioningStrings.Remove} '{configuration.Name}'?", CommissioningStrings.RemoveConfigurationQ, DialogMessageType.Question, DialogButton.YesNo));
            if (res == DialogResult.Yes)
            {
                if (ActiveConfiguration == configuration)
                    ActiveConfiguration = Workspace.Configurations.FirstOrDefault(item => item != configuration) ?? NoConfiguration;

                Workspace.RemoveConfiguration(configuration);
            }
        }

        /// <summary>
        /// If the language is active, ActiveLanguage is reset to the workspace's first language
        /// before removal.
        /// </summary>
        private void RemoveLanguage(Language language)
        {
            if (ActiveLanguage == language)
                ActiveLanguage = Workspace.Languages.FirstOrDefault();

            Workspace.RemoveLanguage(language);
        }

        private void RemoveParameter(Parameter parameter)
        {

        }

        /// <summary>
        /// Takes only cloneable parameters with a watch. Values are the current displayed text,
        /// which CreateClonedConfiguration checks for empties.
        /// </summary>
        protected ParameterData[] SaveCloneableParameters()
        {
            List<ParameterData> parametersData = new List<ParameterData>();
            foreach (Parameter parameter in Workspace.Parameters.Where(item => item.Cloneable && item.Watch is not null).ToArray())
            {
                parametersData.Add(new ParameterData(parameter.Name) { Value = parameter.Value });
            }

            return parametersData.ToArray();
        }

        /// <summary>
        /// Enables or disables every tag inside one rebuild, so the filter runs once.
        /// </summary>
        private void SelectAllTags(bool value = true)
        {
            ProcessParametersOperation(() =>
            {
                foreach (ParameterTag tag in AvailableTags)
                {
                    tag.Enabled = value;
                }
            });
        }

        /// <summary>
        /// Copies each non-empty configuration value into the parameter's Value directly; this path
        /// does not go through SetParameterValue or OnParameterChanged.
        /// </summary>
        private void SetConfigurationValues()
        {
            ProcessParametersOperation(() =>
            {
                foreach (Parameter parameter in Workspace.Parameters)
                {
                    if (!string.IsNullOrEmpty(parameter.ConfigurationValue))
                        parameter.Value = parameter.ConfigurationValue;
                }
            });
        }

        /// <summary>
        /// Uploads snapshot 0 with a cancellable progress shown in KB. Upload errors are logged and
        /// shown.
        /// </summary>
        private void Snapshot(Target target)
        {
            RuntimeTarget runtimeTarget = target as RuntimeTarget;
            if (runtimeTarget is null)
                return;

            var operation = new LoadingOperation(TargetingStrings.UploadingSnapshot, TargetingStrings.Snapshot)
            {
                Cancelable = true,
                ProgressFormat = "{0}/{1} KB"
            };

            LoadingService.ExecuteOperationAsync(operation, () =>
            {
                int snapId = 0;
                string snapUploadErr = runtimeTarget.SnapshotUpload(snapId, operation, out var uploadedSnapshot);
                if (!string.IsNullOrEmpty(snapUploadErr))
                {
                    DebugLogsUtils.WriteLine($"{TargetingStrings.Snapshot}:{string.Format(TargetingStrings.UploadingSnapshotError_0, snapUploadErr)}");
                    var res = new DialogMessageSettings(string.Format(TargetingStrings.UploadingSnapshotError_0, snapUploadErr), TargetingStrings.Snapshot, DialogMessageType.Error);
                    DialogService.ShowMessage(res);
                }
                else
                {
                    string commissionFileName = string.Empty;
                    string commissionFileVersion = string.Empty;

                    // On success the commissioning block supplies the application name and version
                    // for the file name; without it they stay empty. The bytes go under the
                    // snapshots folder and the full path is shown.
                    string commissionFilePath = runtimeTarget.GetOrUploadBlock(0x3BB, 0x1, ".stc", operation);
                    if (!string.IsNullOrEmpty(commissionFilePath))
                    {
                        CommissioningInfo commInfo = CommissioningInfo.Load(commissionFilePath);
                        commissionFileName = commInfo.Info.Name;
                        commissionFileVersion = commInfo.Info.Version;
                    }

                    var date = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                    var fileName = $"Snapshot {commissionFileName} v.{commissionFileVersion} {date}.bin".Trim();
                    var fileFullPath = PathUtils.Combine(CommissioningConstants.SnapshotsDir, fileName);
                    File.WriteAllBytes(fileFullPath, uploadedSnapshot);
                    var res = new DialogMessageSettings(string.Format(TargetingStrings.UploadingSnapshotSuccess_0, fileFullPath), TargetingStrings.Snapshot, DialogMessageType.Information);
                    DialogService.ShowMessage(res);
                }
            });
        }

        /// <summary>
        /// Flips one tag inside a rebuild so the filter reapplies.
        /// </summary>
        private void ToggleTag(ParameterTag tag)
        {
            ProcessParametersOperation(() =>
            {
                tag.Enabled = !tag.Enabled;
            });
        }

        protected virtual void ToggleCfgComparingMode()
        {
            ToggleCfgComparingMode(Workspace);
        }

        /// <summary>
        /// Switching off clears ComparedItems. Switching on offers every other configuration, plus
        /// a live-values entry when online; with nothing to offer or a cancelled dialog the flag is
        /// flipped back. The comparison runs on the loading service, and rows come from
        /// ResultMasterA only when Compare returns true.
        /// </summary>
        protected void ToggleCfgComparingMode(IParametersManager workspace)
        {
            IsComparingMode = !IsComparingMode;

            if (!IsComparingMode) //--> Compared items must be cleared
            {
                ProcessParametersOperation(() =>
                {
                    ComparedItems.Clear();
                });
            }
            else // --> Create compared items
            {
                // Except removes the active configuration from the choices, so a configuration is
                // never compared with itself.
                var liveValues = new List<string>(Workspace.Configurations.Except(new[] { ActiveConfiguration }).Select(c => c.Name));
                string liveValuesOption = "<- " + CommissioningStrings.LiveValues + " ->";

                if (IsOnLine)
                    liveValues.Add(liveValuesOption);

                if (liveValues.Count == 0)
                {
                    IsComparingMode = !IsComparingMode;
                    return;
                }

                InputComboViewModel input = new InputComboViewModel()
                {
                    Title = CommissioningStrings.ComparingMode,
                    Message = string.Format(CommissioningStrings.ComparingModeSelectCfg, ActiveConfiguration.Name),
                    Values = liveValues,
                    SelectedValue = liveValues.FirstOrDefault()
                };

                if (input.AppearDialog() != DialogResult.Ok)
                {
                    IsComparingMode = !IsComparingMode;
                    return;
                }

                var operation = new LoadingOperation(ComponentsStrings.LoadingPleaseWait, CommissioningStrings.Comparison);

                LoadingService.ExecuteOperationAsync(operation, () =>
                {
                    var comparer = new ConfigurationComparer();
                    Configuration A = ActiveConfiguration;
                    Configuration B;
                    // For live values, B is a temporary configuration holding the current
                    // displayed value of every parameter that A contains, so only A's parameters
                    // are compared.
                    if (input.SelectedValue == liveValuesOption)
                    {
                        B = new Configuration(new ConfigurationData() { Name = liveValuesOption, Type = GetDefaultConfigurationType() }, Workspace);
                        foreach (ConfigurationParameter parameter in A.Parameters)
                        {
                            Parameter parameter1 = Workspace.GetParameter(parameter.Name);
                            ConfigurationParameter copy = new ConfigurationParameter(parameter1);
                            copy.Value = parameter1.Value;
                            B.AddParameter(copy);
                        }
                    }
                    else
                    {
                        B = Workspace.Configurations.FirstOrDefault(c => c.Name == input.SelectedValue);
                    }

                    CompareCfgAName = A.Name;
                    CompareCfgBName = B.Name;

                    // ARTree and Visibility parameters are left out of the comparison, except for
                    // IsPriberoUser users, matching the list filter.
                    var excludeAttributes = new ParameterAttributes[] { ParameterAttributes.ARTree, ParameterAttributes.Visibility };
                    if (IsPriberoUser)
                        excludeAttributes = Array.Empty<ParameterAttributes>();

                    // A side is read-only when it is Cloned or when IsConfigurationReadOnly says
                    // so; that is false here.
                    bool readOnlyA = A.Type == ConfigurationType.Cloned || IsConfigurationReadOnly(A);
                    bool readOnlyB = B.Type == ConfigurationType.Cloned || IsConfigurationReadOnly(B);
                    if (comparer.Compare(A, B, readOnlyA, readOnlyB, workspace, excludeAttributes))
                    {
                        ProcessParametersOperation(() =>
                        {
                            ComparedItems.Update(comparer.ResultMasterA);
                        });
                    }
                });
            }
        }

        protected virtual bool IsConfigurationReadOnly(Configuration cfg)
        {
            return false;
        }

        /// <summary>
        /// Fills the language's missing entries from the default language, the one with an empty
        /// name, translating from EN into the language's name. Entries that already have text are
        /// kept, and cancelling stops between entries.
        /// </summary>
        private void TranslateLanguage(Language language)
        {
            string translatingMessage = CommissioningStrings.Translating + "...";
            var operation = new LoadingOperation(translatingMessage, CommissioningStrings.Translating, 0, -1)
            {
                Cancelable = true,
                Indeterminate = false,
                ProgressFormat = "{0}/{1}",
            };

            LoadingService.ExecuteOperationAsync(operation, () =>
            {
                Language defaultLanguage = Workspace.GetLanguage(string.Empty);
                if (defaultLanguage is null)
                    return;


                GoogleTranslator translator = new GoogleTranslator();
                List<LanguageValue> values = defaultLanguage.Values.ToList();
                Stopwatch sw = Stopwatch.StartNew();
                for (int i = 0; i < values.Count && !operation.IsCanceled; i++)
                {
                    operation.UpdateProgress(i, values.Count);
                    // From the 22nd entry on, the remaining time is estimated as average
                    // milliseconds per entry times the entries left, then rounded up to the next
                    // whole second. At i = 30 after 15000 ms with 100 values: 500 × 70 = 35000,
                    // shown as 36000 ms.
                    if (i > 20)
                    {
                        long diff = (long)((sw.ElapsedMilliseconds / (double)i) * (values.Count - i));
                        diff += 1000 - (diff % 1000);
                        operation.Message = translatingMessage + " " + CommissioningStrings.EstimatedTime + " " + new Duration(TimeSpan.FromMilliseconds(diff)).ToString();
                    }

                    string tranlatedText = language.GetValue(values[i].Name);
                    if (string.IsNullOrEmpty(tranlatedText))
                    {
                        tranlatedText = translator.Translate(values[i].Text, "EN", language.Name);
                        language.SetValue(values[i].Name, tranlatedText);
                    }
                }
                sw.Stop();
            });
        }

        /// <summary>
        /// Copies the firmware and bootloader versions from DeviceInfo into the configuration info,
        /// so a device must be connected for DeviceInfo to be set.
        /// </summary>
        protected void UpdateClonedConfigurationBootAndFirmware(Configuration configuration)
        {
            configuration.Info.FirmwareVersion = DeviceInfo.FirmwareVersion;
            configuration.Info.BootloaderVersion = DeviceInfo.BootloaderVersion;
        }

        /// <summary>
        /// Re-reads the cloneable values into a new configuration with the same name and type and
        /// stamps the device versions. It then replaces the old configuration in the workspace and
        /// activates the new one.
        /// </summary>
        private void UpdateClonedConfiguration(Configuration configuration)
        {
            if (configuration is null || configuration.Type != ConfigurationType.Cloned)
                return;

            ParameterData[] parametersData = SaveCloneableParameters();

            Configuration cfg = new Configuration(new ConfigurationData(configuration.Name) { Type = configuration.Type, Parameters = parametersData }, Workspace);
            UpdateClonedConfigurationBootAndFirmware(cfg);

            Workspace.RemoveConfiguration(configuration);
            Workspace.AddConfiguration(cfg);
            ActiveConfiguration = cfg;
        }

        /// <summary>
        /// Acts only while the active runtime target is online. At BeginApplyingConfig it opens the
        /// ApplyCfg IDE event and polls the ApplyCfg semaphore once a second while it reads Wait. A
        /// final status, or an abort, ends the IDE event.
        /// </summary>
        private void OnApplyConfigurationProcess(object sender, ConfigurationManager.ProcessInfo e)
        {
            RuntimeTarget target = TargetsManager.ActiveTarget as RuntimeTarget;
            if (target?.OnLine != true)
                return;

            if (e.Status == ConfigurationManager.ProcessStatus.BeginApplyingConfig)
            {
                DateTime beginTime = System.DateTime.Now;

                IDialog ansDialog = null;
                SemaphoreStates state = SemaphoreStates.Denied;
                // A non-empty error means the event was not opened. Nothing further is checked,
                // and Abort stays unset, so the apply goes ahead.
                if (!string.IsNullOrEmpty(target.Master.StartIDEEvent(EventIds.ApplyCfg)))
                    return;

                do
                {
                    if (ansDialog is null)
                    {
                        // The first poll happens at once. The bypass-or-abort dialog appears only
                        // after more than two seconds of waiting, and only once.
                        if (DateTime.Now.Subtract(beginTime).TotalSeconds > 2)
                        {
                            var ans = new DialogMessageSettings(string.Format(CommissioningStrings.ApplyCfgPermissionWait_0_1, CommissioningStrings.ApplyCfgAbort, CommissioningStrings.ApplyCfgBypass),
                                    CommissioningStrings.ApplyCfgPermissionWaitTitle, DialogMessageType.Warning, DialogButton.YesNo, null, CommissioningStrings.ApplyCfgBypass, CommissioningStrings.ApplyCfgAbort)
                            {
                                HasCloseButton = false
                            };
                            ansDialog = DialogService.NonModalShowMessage(ans);
                            ansDialog?.AppearForeground();
                        }
                    }

                    // A semaphore read error aborts the apply. A missing ApplyCfg entry ends the
                    // wait with the last state read.
                    string err = target.Master.GetIDESemaphore(out SemaphoreStates[] semafores);
                    if (!string.IsNullOrEmpty(err))
                    {
                        e.Abort = true;
                        break;
                    }

                    if (!semafores.TryGetValue((int)SemaphoreIds.ApplyCfg, out state))
                        break;

                    // While waiting, Yes in the dialog ends the wait as a bypass and No aborts; no
                    // answer yet means another poll after one second.
                    if (state == SemaphoreStates.Wait)
                    {
                        if (ansDialog is not null)
                        {
                            if (ansDialog.Result == DialogResult.Yes)
                                break;
                            else if (ansDialog.Result == DialogResult.No)
                            {
                                e.Abort = true;
                                break;
                            }
                        }

                        TaskUtils.Delay(1000);
                    }
                } while (state == SemaphoreStates.Wait);

                ansDialog?.Disappear();

                // A Denied result asks the user once more: No aborts and Yes continues.
                if (state > SemaphoreStates.Wait && state == SemaphoreStates.Denied)
                {
                    var ans = new DialogMessageSettings(string.Format(CommissioningStrings.ApplyCfgPermissionDenied, CommissioningStrings.ApplyCfgAbort, CommissioningStrings.ApplyCfgBypass),
                    CommissioningStrings.ApplyCfgPermissionDeniedTitle, DialogMessageType.Warning, DialogButton.YesNo, null, CommissioningStrings.ApplyCfgBypass, CommissioningStrings.ApplyCfgAbort)
                    {
                        HasCloseButton = false
                    };
                    if (DialogService.ShowMessage(ans) == DialogResult.No)
                        e.Abort = true;
                }
            }
            else if (e.Status == ConfigurationManager.ProcessStatus.ConfigurationAppliedSuccessfully
                  || e.Status == ConfigurationManager.ProcessStatus.ConfigurationAppliedWithWarning
                  || e.Status == ConfigurationManager.ProcessStatus.ConfigurationNotAppliedSuccessfully)
            {
                target.Master.EndIDEEvent(EventIds.ApplyCfg);
            }

            if (e.Abort)
                target.Master.EndIDEEvent(EventIds.ApplyCfg);
        }

        /// <summary>
        /// Runs once per connection. It rebuilds the chart watches from the saved names, using only
        /// parameters in VisibleParameters that have a watch. The list-changed handler is removed
        /// before it is added, so it is attached only once. Without saved names the chart is left
        /// as it is but still marked as initialised.
        /// </summary>
        private void InitChartsParameters()
        {
            if (chartParametersInialized)
                return;

            if (chartParameters is not null)
            {
                var visibleParams = chartParameters.ToArray();

                Monitoring.ClearWatches();
                foreach (var item in visibleParams)
                {
                    var par = VisibleParameters.FirstOrDefault(p => p.Name == item.Name);
                    if (par?.Watch is not null)
                        Monitoring.AddWatch(par.Name, par.Watch, par.UoM);
                }

                Monitoring.OnParameterListChanged -= Monitoring_OnParameterListChanged;
                Monitoring.OnParameterListChanged += Monitoring_OnParameterListChanged;
            }

            chartParametersInialized = true;
        }

        /// <summary>
        /// Collects project identity, device versions and the system error log into an XML file at
        /// the device system error path. Project GUID and CRC come from the master. Name and
        /// version come from the workspace info or, without it, from the metadata of an application
        /// block uploaded from the device. Failed reads leave fields empty or zero.
        /// </summary>
        private void SaveSystemErrors(RuntimeTarget target)
        {
            Guid guid = Guid.Empty;
            string name = string.Empty;
            string version = string.Empty;
            uint binaryCrc = 0;

            if (string.IsNullOrEmpty(target.Master.GetProjectInfo(out ProjectInfo projectInfo)))
            {
                guid = projectInfo.ProjectId;
                binaryCrc = projectInfo.BinaryCrc;
            }

            if (Workspace.Info is not null)
            {
                name = Workspace.Info.Name;
                version = Workspace.Info.Version;
            }
            else
            {
                byte[] fileContent = default;
                // The upload uses fixed block arguments; its callbacks never cancel and always
                // report Ok.
                string err = target.Master.FullUpload(UploadTypes.AppBlock, out fileContent, () => false,
                    (progress, total) =>
                    {
                        return Err.Ok;
                    },
                    (progress, total) =>
                    {
                        return Err.Ok;
                    },
                    0x03F9, 0x0E, 0, 0);
                if (string.IsNullOrEmpty(err))
                {
                    BinaryAppMeta metadata = new BinaryAppMeta(fileContent);
                    name = metadata.Name;
                    version = metadata.GetFormattedVersion();
                }
            }

            target.Master.GetSysErrLog(out SysErrLog sysErrLogInfo);
            string err2 = target.Master.GetRTOption(RTOptions.LastErrorInfo, out object rtOptionLastSysErr);

            var sysErr = new SystemErrorsData()
            {
                ProjectInfo = new SystemErrorsProjectData()
                {
                    Guid = guid,
                    Name = name,
                    Version = version,
                    Crc = binaryCrc
                },
                BootVersion = target.DevBootVer,
                FirmwareVersion = target.DevFwVer,
                UID = target.DevUniqueID,

                LogTimeStamp = DateTime.UtcNow.ToString()
            };

            // Each logged entry becomes a history row, with the key as the time and the pair as
            // error text and code.
            if (sysErrLogInfo.SystemErrors?.Count > 0)
            {
                sysErr.History = sysErrLogInfo.SystemErrors.Select(e =>
                {
                    return new SystemErrorData()
                    {
                        Time = e.Key,
                        Error = e.Value.Key,
                        ErrorCode = e.Value.Value
                    };
                }).ToArray();
            }

            // The last error is added only when the runtime option was read without error; its
            // code is also converted to text.
            if (string.IsNullOrEmpty(err2) && rtOptionLastSysErr != null)
            {
                var lastSystemError = (LastErrorInfo)rtOptionLastSysErr;
                sysErr.LastError = new LastSystemErrorData()
                {
                    Time = lastSystemError.Time,
                    Error = CommErrorCodes.ConvertTargetErr(lastSystemError.Errorcode),
                    ErrorCode = lastSystemError.Errorcode,
                    PouInfo = new SystemErrorsPouData()
                    {
                        PouId = lastSystemError.PouId,
                        PouOffset = lastSystemError.PouOffset
                    }
                };
            }

            XmlUtils.ToXml(sysErr, CommissioningConstants.DeviceSystemErrorFilePath, true);
        }

        /// <summary>
        /// Stores the chart's current watch names, taken from ToString of each watch, so the next
        /// settings save keeps them.
        /// </summary>
        private void Monitoring_OnParameterListChanged(object sender, EventArgs e)
        {
            chartParameters = Monitoring.Watches.Cast<IWatch>().Select(w => new WorkspaceUserOptionsData.ChartsUserOptionsData.ChartParameter() { Name = w.ToString() }).ToArray();
        }

        /// <summary>
        /// Base64 of the SHA-256 hash of the UTF-8 bytes; CheckCloningPermission compares this with
        /// the profile's stored password.
        /// </summary>
        protected static string HashCloningPassword(string password)
        {
            return System.Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        /// <summary>
        /// Copies the live values of all workspace parameters into the active configuration.
        /// </summary>
        protected virtual void CopyValuesToConfiguration()
        {
            CopyValuesToConfiguration(Workspace.Parameters);
        }

        protected void CopyValuesToConfiguration(IEnumerable<Parameter> parameters)
        {
            CopyValuesToConfiguration(ActiveConfiguration, parameters);
        }

        /// <summary>
        /// Skips ReadOnly, non-configurable and empty parameters. Each copied value is then
        /// recorded in the given configuration through SetConfigurationValue, inside one rebuild.
        /// </summary>
        protected void CopyValuesToConfiguration(Configuration configuration, IEnumerable<Parameter> parameters)
        {
            ProcessParametersOperation(() =>
            {
                foreach (Parameter parameter in parameters)
                {
                    if (parameter.ReadOnly || !parameter.HasAttribute(ParameterAttributes.Configurable) || string.IsNullOrEmpty(parameter.Value))
                        continue;

                    parameter.ConfigurationValue = parameter.Value;
                    SetConfigurationValue(configuration, parameter);
                }
            });
        }

        /// <summary>
        /// An optional 16# prefix is removed, and when the kind matches ALMOSTALL its hex digits
        /// become decimal text: 16#FF becomes 255. convertedValue keeps the raw parsed value so
        /// callers can tell whether conversion changed it. Conversion exceptions return false.
        /// </summary>
        private static bool TryConvertValue(string valueToConvert, DataKind dataKind, out ValueUnion value, out ValueUnion convertedValue)
        {
            bool boolVal;
            long longVal;
            ulong ulongVal;
            double doubleVal;
            DataKind valueDataKind;

            if (valueToConvert.StartsWith("16#") && dataKind.MatchWith(DataKind.ALMOSTALL))
            {
                valueToConvert = valueToConvert.Substring("16#".Length);

                if (ulong.TryParse(valueToConvert, System.Globalization.NumberStyles.HexNumber, null, out ulong parsedValue))
                    valueToConvert = parsedValue.ToString();
            }

            // REAL is widened to LREAL before conversion, as MigrateConfiguration does for
            // formatting.
            if (dataKind.MatchWith(DataKind.REAL))
                dataKind = DataKind.LREAL;

            value = new ValueUnion();
            convertedValue = new ValueUnion();
            valueDataKind = DataKind.None;
            // The text is tried as bool, long, ulong and double in that order, and the first match
            // wins. -5 takes the long branch, 18446744073709551615 fits only ulong, and 1.5 goes
            // to double. Text that none of these parse goes straight to DataTypeConverter, and its
            // result decides the return.
            if (bool.TryParse(valueToConvert, out boolVal))
            {
                convertedValue = new ValueUnion(boolVal);
                valueDataKind = DataKind.BOOL;
            }
            else if (long.TryParse(valueToConvert, out longVal))
            {
                convertedValue = new ValueUnion(longVal);
                valueDataKind = DataKind.LINT;
            }
            else if (ulong.TryParse(valueToConvert, out ulongVal))
            {
                convertedValue = new ValueUnion(ulongVal);
                valueDataKind = DataKind.ULINT;
            }
            else if (double.TryParse(valueToConvert, out doubleVal))
            {
                convertedValue = new ValueUnion(doubleVal);
                valueDataKind = DataKind.LREAL;
            }
            else
            {
                string error = DataTypeConverter.TryParseValue(valueToConvert, dataKind, out value);
                if (string.IsNullOrEmpty(error))
                    return true;

                return false;
            }

            try
            {
                // The parsed value is converted to the parameter's kind group through ToValue,
                // using the kind it was parsed as.
                if (dataKind.MatchWith(DataKind.BOOL))
                    value = new ValueUnion(convertedValue.ToValue<bool>(valueDataKind));
                else if (dataKind.MatchWith(DataKind.ALLINTTypes))
                    value = new ValueUnion(convertedValue.ToValue<long>(valueDataKind));
                else if (dataKind.MatchWith(DataKind.ALLUINTTypesBitString))
                    value = new ValueUnion(convertedValue.ToValue<ulong>(valueDataKind));
                else if (dataKind.MatchWith(DataKind.ALLREALTypes))
                {
                    value = new ValueUnion(convertedValue.ToValue<double>(valueDataKind));
                    dataKind = DataKind.LREAL;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
