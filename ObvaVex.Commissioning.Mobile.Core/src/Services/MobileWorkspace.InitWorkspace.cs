using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ObvaVex.Components.Services;
using ObvaVex.Communication.Tcp;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Mobile.Core;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Helpers;
using ObvaVex.Targeting;
using Xamarin.Essentials;
using ObvaVex.Core.DependencyInjection;
using ObvaVex.CloudServices.Extensions.Contracts;

#pragma warning disable SA1202 // Elements must be ordered by access
#pragma warning disable RCS1046 // Asynchronous method name should end with 'Async'.

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Implementation of <see cref="WorkspaceDesignerViewModel" /> to be used on mobile world.
    /// </summary>
    /// <seealso cref="WorkspaceDesignerViewModel" />
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Returns all workspace ID's inside the specified device type.
        /// </summary>
        /// <param name="manufacturerName">Name of the manufacturer.</param>
        /// <param name="deviceTypeID">The device type identifier.</param>
        /// <param name="appName">The name of the application.</param>
        /// <returns>
        /// The list of workspace ID's.
        /// </returns>
        public static IList<int> GetAvailableWorkspaces(string manufacturerName, string deviceTypeID, string appName)
        {
            var folderSearchPattern = DeviceMetadataProviderBase.GetProfileName(deviceTypeID, appName, string.Empty);

            var manufacturerFolder = System.IO.Path.Combine(ApplicationInfo.ResourcesPath, DeviceMetadataProviderBase.MetadataType.ToLower(), manufacturerName);

            return System.IO.Directory
                .EnumerateDirectories(manufacturerFolder, $"{folderSearchPattern}*")
                .Select(fullDirectoryName => System.IO.Path.GetFileName(fullDirectoryName))
                .Where(directoryName => directoryName.Length == folderSearchPattern.Length || (directoryName.Length == (folderSearchPattern.Length + 2) && directoryName.Skip(folderSearchPattern.Length).All(c => c >= '0' && c <= '9')))
                .Select(directoryName => ((directoryName.Length == folderSearchPattern.Length)
                    ? 1 :
                    int.Parse(directoryName.Substring(folderSearchPattern.Length, 2), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture)))
                .ToList();
        }

        /// <summary>
        /// Returns the identifier and description of all workspaces inside the specified device type.
        /// </summary>
        /// <param name="manufacturerName">Name of the manufacturer.</param>
        /// <param name="deviceTypeID">The device type identifier.</param>
        /// <param name="appName">The name of the application.</param>
        /// <returns>
        /// A <see cref="ValueTuple" /> where <c>Item1</c> is the workspace ID and <c>Item2</c> its description.
        /// </returns>
        public static IList<(int id, string description)> GetAvailableWorkspacesWithDescriptions(string manufacturerName, string deviceTypeID, string appName)
        {
            var folderSearchPattern = DeviceMetadataProviderBase.GetProfileName(deviceTypeID, appName, string.Empty);

            var resourcesFolder = System.IO.Path.Combine(ApplicationInfo.ResourcesPath, DeviceMetadataProviderBase.MetadataType.ToLower(), manufacturerName);

            var descriptionsCache = new Dictionary<string, string>();

            return System.IO.Directory
                .EnumerateDirectories(resourcesFolder, $"{folderSearchPattern}*")
                .Select(fullDirectoryName => System.IO.Path.GetFileName(fullDirectoryName))
                .Where(directoryName => directoryName.Length == folderSearchPattern.Length || (directoryName.Length == (folderSearchPattern.Length + 2) && directoryName.Skip(folderSearchPattern.Length).All(c => c >= '0' && c <= '9')))
                .Select(directoryName =>
                {
                    var workspaceID = directoryName.Length == folderSearchPattern.Length ? 1 : int.Parse(directoryName.Substring(folderSearchPattern.Length, 2), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);

                    string workspaceFolder = $"{workspaceID:00}";
                    string workspaceFolderPath = System.IO.Path.Combine(resourcesFolder, $"{folderSearchPattern}{workspaceFolder}");

                    if (descriptionsCache.TryGetValue(workspaceFolderPath, out string? description))
                    {
                        return (id: workspaceID, description: description!);
                    }

                    string workspaceMetadataPath = System.IO.Path.Combine(workspaceFolderPath, WorkspacePathsProvider.DefaultMetadataFilename);

                    if (string.IsNullOrEmpty(workspaceMetadataPath))
                    {
                        return (id: workspaceID, description: string.Empty);
                    }

                    // Get workspace description (load the metadata file)
                    description = string.Empty;

                    try
                    {
                        string jsonFileContent = ApplicationInfo.PlatformService.GetFileContents(workspaceMetadataPath, false);

                        if (!string.IsNullOrEmpty(jsonFileContent))
                        {
                            var jObj = JObject.Parse(jsonFileContent);

                            if (jObj.ContainsKey("Description"))
                            {
                                description = jObj["Description"]?.ToString();
                            }
                        }
                    }
                    catch
                    {
                        // If invalid file, will simply ignore
                    }

                    descriptionsCache[workspaceFolderPath] = description!;

                    return (id: workspaceID, description: description!);
                })
                .Where(tuple => tuple.description != null)
                .ToList();
        }

        /// <summary>
        /// Initializes the workspace.
        /// </summary>
        /// <param name="deviceTypeID">The device type identifier.</param>
        /// <param name="appName">The name of the application.</param>
        /// <param name="appVersion">The application version.</param>
        /// <param name="workspaceID">The workspace identifier.</param>
        /// <param name="useDefaultProfile">If set to <c>true</c>, uses the default profile for the newly loaded workspace.</param>
        /// <returns>
        /// Async operation.
        /// </returns>
        /// <remarks>
        /// This method can load a workspace by passing a non-existent <paramref name="deviceTypeID" /> and <paramref name="appName" />, which indicates that we want to use any other application not configured in the application config file.
        /// </remarks>
        public async Task InitWorkspaceAsync(string deviceTypeID, string appName, int appVersion, int workspaceID, bool useDefaultProfile = true)
        {
            // Setup cancellation token
            var cts = new CancellationTokenSource();

            // Add a flag to hold if using custom modbus
            bool useCustomModbus = false;

            // If the connection is lost, cancels loading operation
            void onStatusUpdated(object sender, ConnectionStatus e)
            {
                if (e == ConnectionStatus.Disconnected)
                {
                    cts.Cancel();
                }
            }

            try
            {
                // Setup loading operation and indicator
                var operation = DialogService.BeginLoadingOperation(BeginLoadingOperationSettings.Standard(Strings.InitializingWorkspace, cts.Cancel));

                // Stop monitoring
                try
                {
                    LegacyManager.Client.SendStopMonitoring();
                }
                catch
                {
                    // Proceeds
                }

                // Save workspace path
                string backupWorkspacePath = NewWorkspacePathsProvider.Path;

                try
                {
                    // Clear existing workspace
                    ClearWorkspace();

                    // Reset wizard settings
                    IsShowingWizard = false;

                    // Create workspace path provider for new application name
                    var newApplicationName = appName ?? Demo.AppInfoName;
                    var newWorkspacePathsProvider = NewWorkspacePathsProvider.Create(newApplicationName, deviceTypeID, workspaceID, DefaultsProfileName);

                    NewWorkspacePathsProvider = newWorkspacePathsProvider;

                    // Check workspace files
                    if (string.IsNullOrEmpty(NewWorkspacePathsProvider.UserDefaultsFilePath))
                    {
                        throw new Exception(Strings.MissingProfilesCause);
                    }

                    // Check workspace language (mobile only)
                    LanguageHelper.FixWorkspaceLanguage();

                    // Unsubscribe to all client events
                    LegacyManager.Client.StatusUpdated -= onStatusUpdated;
                    LegacyManager.Client.ConnectionStatusChanged -= OnConnectionStatusChanged;

                    // Get GUI parameters content or switch to monitor mode
                    ObvaVex.Targeting.CommissioningLayoutInfo layoutInfo = null!;

                    LegacyManager.Client.StatusUpdated += onStatusUpdated;

                    // Get all sendings
                    operation.LoadingMessage = "Getting MODBUS sendings...";

                    useCustomModbus = LegacyManager.Parameters.Any(item => item.Value.ModbusHandler is MobileModbusHandler m && m.Negotiated);

                    // Get parameters layout
                    await GetMetadataInfoAsync(operation, LegacyManager.Client);

                    // Get all conditional rules
                    await GetConditionalsAsync(operation, LegacyManager.Client);

                    operation.LoadingMessage = Strings.GettingLayoutMessage;

                    layoutInfo = await LegacyManager.Client.GetLayoutInfoAsync();
                    VersionInfo.VersionInformation = layoutInfo.VersionInfo;

                    // Load all layouts without exceptions
                    try
                    {
                        layoutInfo?.Parameters?.ForEach(p =>
                        {
                            p.Endianness = p.Dimension == 2 ?
                                (useCustomModbus ? Endianness.SwapBytesByWord
                                : layoutInfo.Endianness)
                                : Endianness.BigEndian;
                        });
                    }
                    catch
                    {
                        DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.GetParametersMetadataErrorCause, TroubleshootingStrings.GetParametersMetadataErrorDevSuggestion));
                    }

                    // Setup GUI from layout
                    LoadLayoutsFromClient(layoutInfo, operation);

                    // Gui is not being monitored by the SYTERIA
                    if (!LegacyManager.Client.Configuration.IsMonitoring)
                    {
                        operation.LoadingMessage = Strings.GettingWorkspaceStateMessage;

                        // The operation can be cancelled at this point
                        await LegacyManager.Client.SwitchToModeAsync(SyteriaOperationMode.Monitoring, cts.Token);
                    }

                    // Log application, version and device IDs
                    AnalyticsService.LogEventAsync(ServiceLocator.Get<IFirebasePerformanceService>(), "Operation", "Connected", 0d).Forget();

                    // Wait for first monitoring to complete (don't cancel this last operation!)
                    if (LegacyManager.Client is SyteriaModbusTcpClientProvider tcpClientProvider && tcpClientProvider.ModbusManager is not null)
                    {
                        tcpClientProvider.ModbusManager.FirstMonitoringCompleted += (sender, arg) => FirstMonitoringCompleted = true;
                        tcpClientProvider.ModbusManager.HasWritePendingChanged += (sender, arg) => WritePending = arg;

                        await tcpClientProvider.ModbusManager.WaitFirstModbusMonitoringAsync();
                    }

                    // Flag workspace as open (and so onConnectionStatusChanged will not work anymore)
                    IsWorkspaceOpen = true;

                    // Ensure the ID is set
                    BackendDevice ??= NewBackendDevice;
                }
                catch (TaskCanceledException)
                {
                    DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.DownloadFailedCause, TroubleshootingStrings.DownloadFailedSuggestion));

                    // Restore workspace from backup (prevent the workspace to be mixed with parameters from previous one)
                    ClearWorkspace();

                    NewWorkspacePathsProvider = new WorkspacePathsProvider(backupWorkspacePath);

                    throw;
                }
                catch (OperationCanceledException canEx)
                {
                    // Stops loading (no error message in this case)
                    // Just in case the workspace is not loaded, restore it from backup (prevent the workspace to be mixed with parameters from previous one)
                    if (string.IsNullOrEmpty(BackendDevice?.DeviceTypeID))
                    {
                        try
                        {
                            LegacyManager.Client.SendStopMonitoring();
                        }
                        catch
                        {
                            // Proceeds
                        }

                        ClearWorkspace();
                        NewWorkspacePathsProvider = new WorkspacePathsProvider(backupWorkspacePath);

                        return;
                    }
                }
                catch (InvalidOperationException invEx)
                {
                    // Modbus configuration not received
                    if (invEx.InnerException is ModbusAdapterException)
                    {
                        DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.UnableToLoadWorkspaceCause, TroubleshootingStrings.UnableToLoadWorkspaceDevSuggestion));
                    }
                    else if (invEx.Message == Strings.ConnectionWasLost)
                    {
                        DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.ConnectionLostCause, TroubleshootingStrings.ConnectionLostSuggestion));
                    }

                    // Restore workspace from backup (prevent the workspace to be mixed with parameters from previous one)
                    ClearWorkspace();

                    NewWorkspacePathsProvider = new WorkspacePathsProvider(backupWorkspacePath);

                    return;
                }
                catch (ArgumentException argException)
                {
                    if (argException.Message == Strings.InvalidOemId)
                    {
                        DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.MissingOrInvalidOemIDErrorCause, TroubleshootingStrings.MissingOrInvalidOemIDErrorDevSuggestion));
                    }
                    else if (argException.Message == Strings.ErrorCommunicatingWithDevice)
                    {
                        DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.ConnectionLostCause, TroubleshootingStrings.ConnectionLostSuggestion));
                    }

                    // Restore workspace from backup (prevent the workspace to be mixed with parameters from previous one)
                    ClearWorkspace();

                    NewWorkspacePathsProvider = new WorkspacePathsProvider(backupWorkspacePath);

                    if (argException.Message != Strings.InvalidOemId && argException.Message != Strings.ErrorCommunicatingWithDevice)
                    {
                        throw;
                    }

                    return;
                }
                catch (Exception)
                {
                    // Restore workspace from backup (prevent the workspace to be mixed with parameters from previous one)
                    ClearWorkspace();

                    NewWorkspacePathsProvider = new WorkspacePathsProvider(backupWorkspacePath);

                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                // Stops loading (no error message in this case)
                return;
            }
            catch (InvalidOperationException invEx)
            {
                // Modbus configuration not received
                if (invEx.InnerException is ModbusAdapterException)
                {
                    DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.UnableToLoadWorkspaceCause, TroubleshootingStrings.UnableToLoadWorkspaceDevSuggestion));
                }

                return;
            }
            catch (Exception ex)
            {
                // Show error message
                DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.UnableToLoadWorkspaceCause, TroubleshootingStrings.UnableToLoadWorkspaceDevSuggestion));

                LogHelper.Logger.LogException(ex);

                if (CloudLoggingHelper.HasFirebase)
                {
                    AnalyticsService.LogEventAsync(ServiceLocator.Get<IFirebasePerformanceService>(), "Operation", "Connection failed", new { metadataFilenameUsed = NewWorkspacePathsProvider.Path }, 0d).Forget();
                }

                return;
            }
            finally
            {
                LegacyManager.Client.StatusUpdated -= onStatusUpdated;

                // Setup the status received from backend only when monitoring is active, otherwise the client status will spoil workspace operations
                if (IsWorkspaceOpen)
                {
                    LegacyManager.Client.ConnectionStatusChanged += OnConnectionStatusChanged;
                    LegacyManager.Client.StatusUpdated += OnStatusUpdated;
                }
            }

            try
            {
                if ((useCustomModbus == true) && (LegacyManager.Client is not null))
                {
                    // Call the SlaveID command
                    var slaveIDResponse = (ModbusReportSlaveResponse)(await LegacyManager.Client.SendCommandAsync(new ModbusReportSlaveRequest(), (r) => (r is ModbusReportSlaveResponse)));
                    await LegacyManager.ModbusManager.ProcessSlaveIDAsync(slaveIDResponse);
                }
            }
            catch
            { }
        }
    }
}
