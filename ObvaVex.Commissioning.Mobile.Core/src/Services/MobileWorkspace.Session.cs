/*
 * Handles the session side of the mobile workspace: logging in to the Welsalia service,
 * identifying a connected device, writing diagnostic logs of what the device reports, and tearing
 * the session down. Login posts credentials and keeps the returned token. Unless it is a default
 * login, it also saves tenant, user, password and token in the registry, then sets developer flags
 * from the user's profiles. Identification goes through GetReportSlaveID, which stores the Modbus
 * report, logs it through LogSlaveResponse and classifies the device with
 * GetCurrentDeviceTypeFromSlaveIdResponse. Close sets the closing flag before OnDisconnect, which
 * clears the session fields, raises Disconnected and may return to the landing page. Operations
 * that talk to the device directly stop monitoring first and restart it in a finally block.
 */
using GalaSoft.MvvmLight.Views;
using ObvaVex;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Modbus;
using ObvaVex.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Text;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using ObvaVex.Commissioning.Mobile.DataModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Reads the expiry (ValidTo, in UTC) from a JWT by decoding it without any signature
        /// check. A malformed token yields default(DateTime). That is the same DateTime.MinValue
        /// that ValidTo gives for a token with no exp claim, so callers cannot tell the two cases
        /// apart.
        /// </summary>
        public static DateTime GetJwtExpirationDate(string token)
        {
            try
            {
                JwtSecurityToken jwtToken = new JwtSecurityToken(token);
                return jwtToken.ValidTo;
            }
            catch (Exception e)
            {
                return default(DateTime);
            }
        }

        #region [PUBLIC METHODS]

        /// <summary>
        /// Returns the token from a successful login, or null. The steps run in order: connectivity
        /// check, token request, optional saving of the credentials, then a user lookup that may
        /// set the LoggedAsDeveloper and PriberoUserEnabled registry flags. An exception outside
        /// the two profile checks makes the method return null, even if the token was already
        /// saved. This includes an exception from the user lookup request itself.
        /// </summary>
        public static async Task<string> WelsaliaLogin(ObvaVex.Components.Services.IRegistryService registryService, ObvaVex.Components.Services.IPlatformService platformService, ObvaVex.Components.Services.IDialogService dialogService, string tenant, string user, string password, bool isDefault = false)
        {
            try
            {
                // Without a connection the user is told to check the internet, and no request is
                // sent.
                if (!await platformService?.IsConnectedAsync(5000))
                {
                    dialogService?.ShowMessage(new ObvaVex.Components.Services.DialogMessageSettings(ObvaVex.Commissioning.Resources.CommissioningStrings.PleaseCheckYourInternetConnection, ObvaVex.Components.Services.DialogMessageType.Information, ObvaVex.Components.Services.DialogButton.OK));
                    return null;
                }
                using (HttpResponseMessage response = await WelsaliaAPI.PostWelsaliaToken(tenant: tenant, name: user, password: password))
                {
                    // Any status other than 200 OK skips to the final return null without reading
                    // the body.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        TokenResponse tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(content);

                        // A body that deserializes to null, or has no token, leaves token null.
                        // That null is returned from this block and nothing is saved.
                        string token = tokenResponse?.Token;
                        if (token != null)
                        {
                            // A default login still returns the token but leaves the saved content
                            // credentials untouched.
                            if (!isDefault)
                            {
                                registryService?.TrySetValue<string>("ContentTenant", tenant);
                                registryService?.TrySetValue<string>("ContentUser", user);
                                registryService?.TrySetValue<string>("ContentPassword", password);
                                registryService?.TrySetValue<string>("ContentToken", token);
                            }
                            // The user lookup reuses the new token. Its status only decides
                            // whether the flag checks below run; it never changes the returned
                            // token.
                            using (HttpResponseMessage getUserResponse = await WelsaliaAPI.GetUser(tenant: tenant, name: user, token: token))
                            {
                                if (getUserResponse.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    try
                                    {
                                        string result = await getUserResponse.Content.ReadAsStringAsync();
                                        UserResponse userResponse = JsonConvert.DeserializeObject<UserResponse>(result);
                                        // Looks up the profile keyed "contentmanager" (any case)
                                        // and sets LoggedAsDeveloper when one of its values
                                        // contains "developer". With no such key, FirstOrDefault
                                        // yields a pair with a null Value, Any throws, and the
                                        // empty catch leaves the flag unset. The flag is only set
                                        // to true here, never cleared.
                                        if (userResponse
                                            .Profiles
                                            .FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value
                                            .Any(p => p.ToLower().Contains("developer")))
                                        {
                                            registryService?.TrySetValue<bool>("LoggedAsDeveloper", true);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    // Parses the body again in its own try, so a failure in the
                                    // developer check does not skip this check.
                                    try
                                    {
                                        string result = await getUserResponse.Content.ReadAsStringAsync();
                                        UserResponse userResponse = JsonConvert.DeserializeObject<UserResponse>(result);
                                        // PriberoUserEnabled needs a tenant ending with the fixed
                                        // domain suffix (any case) and a contentmanager value
                                        // containing both "fw" and "developer", e.g.
                                        // "FW-Developer". A value such as "Developer" sets only
                                        // the earlier flag, not this one.
                                        if (tenant.ToLower().EndsWith("vendor.platform.example"))
                                            if (userResponse.Profiles.FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value.Any(p => p.ToLower().Contains("fw") && p.ToLower().Contains("developer"))) registryService?.TrySetValue<bool>("PriberoUserEnabled", true);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                        // The token is returned even when the user lookup failed or did not answer
                        // 200 OK.
                        return token;
                    }
                }
            }
            catch
            {

            }
            // Reached after a non-OK token response or any exception not caught by the inner
            // blocks.
            return null;
        }

        /// <summary>
        /// For CPCO_WEB_API_V2 devices the reset is sent over HTTP in a fire-and-forget task, so
        /// the method returns before the request finishes. Other device types use the base reset.
        /// The analytics event is logged in both cases, whatever the outcome.
        /// </summary>
        public override void ResetAlarms()
        {
            if (ConnectedDeviceType == DeviceType.CPCO_WEB_API_V2)
            {

                Task.Run(async () =>
                {
                    try
                    {
                        // If HttpManager is not a CpcoWebManager_v2, a null ip is passed to the
                        // request.
                        using (HttpResponseMessage response = await CpcoWebApi_v2.GetResetHistoryAlarms((HttpManager as CpcoWebManager_v2)?.ip))
                        {
                            // A non-OK status ends the task early, and any exception inside the
                            // task is swallowed, so the caller never learns about a failed reset.
                            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                            {
                                return;
                            }
                            string content = await response.Content.ReadAsStringAsync();
                        }
                    }
                    catch (Exception e)
                    {
                    }
                });

            }
            else
            {
                base.ResetAlarms();
            }
            // Log alarm reset
            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_AlarmReset");


        }

        /// <summary>
        /// Raises HasNewsChanged with this instance as sender and empty arguments; it does nothing
        /// when there are no subscribers.
        /// </summary>
        public void NotifyHasNewsChanged()
        {
            HasNewsChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Renames the Bluetooth LE device and returns whether the device accepted the name.
        /// Monitoring is paused for the rename and restarted in finally, even after an exception.
        /// The cloud record is then updated with the new name; failing to update it does not change
        /// the result.
        /// </summary>
        public bool SetBleName(string name)
        {
            bool renamed = false;
            try
            {
                StopMonitoring();
                // A Channel that is not a CommChannelBluetoothLE throws here, and the catch leaves
                // the result false. A null Channel gives false through the null-conditional.
                renamed = ((CommChannelBluetoothLE)Channel)?.SetDeviceName(name) ?? false;
                if (renamed)
                {
                    // The name is stored locally before the cloud update, so a failed PATCH does
                    // not undo the local rename.
                    BleDeviceName = name;
                    // SerialNumber is parsed as hexadecimal, so "1A2B" becomes 6699. The async
                    // PATCH is waited on synchronously through Result.
                    using (HttpResponseMessage responseApi = WelsaliaAPI.PatchDevice(Convert.ToUInt64(DeviceInfo.SerialNumber, 16), BleDeviceName).Result)
                    {
                        if (responseApi.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            // When the PATCH is not 200 OK, an INI record goes into the log queue
                            // directory. Its file name is the UTC time to the millisecond followed
                            // by "_0x" and the serial. It holds a HEADER section with the serial
                            // and the new name.
                            string fileName = PathUtils.Combine(CommissioningConstants.LogQueueDirectory, $"{DateTime.UtcNow:yyyy-MM-dd-HH.mm.ss.fff}_0x{DeviceInfo.SerialNumber}.ini");
                            INIFile iniFileLog = new INIFile(fileName) { Encoding = Encoding.UTF8 };
                            iniFileLog.Add("HEADER");
                            iniFileLog.Add("HEADER", "DeviceUUID", DeviceInfo.SerialNumber);
                            iniFileLog.Add("HEADER", "DeviceName", name);
                            iniFileLog.Save(fileName);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Restarts monitoring on every path, including rename failure and exceptions.
                StartMonitoring();
            }
            return renamed;
        }
        /// <summary>
        /// Asks for a Bluetooth password until the user cancels or enters a valid one. A null
        /// action returns false without prompting. Cancelling also returns false. A valid password
        /// is passed to the action, and the action's result is returned.
        /// </summary>
        public bool? SetBlePassword(Func<string, bool> action)
        {
            if (action == null) { return false; }

            string password = null;
            do
            {
                // The prompt opens with no default text on each attempt.
                password = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.InsertBluetoothPasswordRequest, ApplicaStrings.Bluetooth, (string)null));
                if (password == null)
                {
                    return false;
                }
                else if (Encoding.UTF8.GetBytes(password).Length == 8)
                {
                    // Only a password of exactly 8 UTF-8 bytes reaches the action. "abcdefgh"
                    // passes; "abc" shows the length message and prompts again. "abcdeé" is 6
                    // characters but 7 bytes, so it is rejected too.
                    return action.Invoke(password);
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(string.Format(ApplicaStrings.PasswordMustBeOfNCharacters, 8), ApplicaStrings.Bluetooth, DialogMessageType.Information, DialogButton.OK));
                }

            } while (password != null);
            return null;
        }

        /// <summary>
        /// Sets closing before disconnecting, so OnDisconnect also drops the device target. With
        /// navigate, auto-connect is switched off and the disconnect runs inside a loading
        /// operation. Without navigate, the disconnect runs synchronously with no loading screen,
        /// and IsAutoConnecting is left as it was.
        /// </summary>
        public async override Task Close(bool navigate = true)
        {
            closing = true;
            if (navigate)
            {
                IsAutoConnecting = false;
                LoadingOperation operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Disconnecting, 0);
                await LoadingService.ExecuteOperationAsync(operation, () => OnDisconnect(navigate));
            }
            else
            {
                OnDisconnect(navigate);
            }
        }

        /// <summary>
        /// Close the connection and exit from the Workspace.
        /// The Close method is reserved only for the landing page.
        /// </summary>
        private void OnDisconnect(bool navigate = true)
        {
            //interrompo la connessione e restore del monitoring
            // Closing ends the link of the binary protocol too; a target's own disconnection (not closing) leads here after it.
            if (closing)
                DisconnectDeviceTarget();
            // The workspace is closed before any session field is cleared.
            CloseWorkspace();
            UIBackgroundColor = null;
            UnsupportedDataTypes = null;
            // A null DeviceInfo also makes ShouldShowDataForCurrentDevice return false until a new
            // device is identified.
            DeviceInfo = null;
            DataLoaded = false;
            LogsChecked = false;
            // The legacy link is closed here, not through LegacyManager.Disconnect, whose event closes the workspace again.
            LegacyManager.ModbusManager?.StopMonitoring();
            LegacyManager.Channel?.Disconnect();
            // Channel is dropped only after the legacy link has been disconnected.
            Channel = null;
            LegacyTarget = false;
            LegacyAlarmsName = null;
            CommunicationStatus?.UpdateStatus(string.Empty);
            IsKeepAliveActive = false;
            PgdxDeviceName = null;
            RemotePlantName = null;
            RemoteDeviceName = null;
            BleDeviceName = null;
            MenuTitle = null;
            MenuSubTitle = null;
            Wizard = null;
            ErrorWizard = null;

            // The identification results are reset; ConnectedDeviceType set to NONE also keeps
            // ResetAlarms off its HTTP path.
            CurrentSerialNumber = 0;
            CurrentSlaveIdResponse = null;
            ConnectionType = ConnectionType.NONE;
            ConnectedDeviceType = DeviceType.NONE;

            // The menu title delegates on Current are replaced with ones that return empty
            // strings.
            Current.MenuTitle = () => string.Empty;
            Current.MenuSubTitle = () => string.Empty;

            ISAIConversionService.Unload();
            IoC.Instance.Resolve<Commissioning.Services.MultistateService>().Unload();
            // Releases the wake lock held under the key "connection", if a wake-lock service is
            // registered.
            IoC.Instance.Resolve<IWakeLockService>()?.Release("connection");

            // Disconnected is raised with null arguments only after all state is reset, so
            // handlers see an empty session.
            Disconnected?.Invoke(this, null);

            if (navigate)
            {
                // The landing page appears only when navigating and a factory is set.
                LandingViewModelFactory?.Invoke()?.Appear();
            }
            // Debug logs are saved last, after the event handlers have run.
            DebugLogsUtils.Save();
        }

        /// <summary>
        /// True only when data support is enabled, a device is identified, the connection is not
        /// cloud, the data INI file exists, and at least one of its sections is visible.
        /// </summary>
        public bool ShouldShowDataForCurrentDevice()
        {
            if (ApplicationConstants.DataSupport &&
                DeviceInfo != null &&
                ConnectionType != ConnectionType.CLOUD &&
                File.Exists(PathUtils.Combine(Paths.DataPresentationFolder, Constants.DATA_INI_FILE_NAME)))
            {
                // The INI file is read as UTF-8.
                INIFile dataFile = new INIFile(PathUtils.Combine(Paths.DataPresentationFolder, Constants.DATA_INI_FILE_NAME))
                {
                    Encoding = System.Text.Encoding.UTF8
                };
                return dataFile.Sections.Count() > 0 && dataFile.Sections.Any(s =>
                {
                    bool ishidden;
                    // A section is visible unless its "ishidden" key (any case) parses as true.
                    // With ishidden=true the section is hidden. With ishidden=False, ishidden=yes,
                    // or no key at all, TryParse fails or gives false, so the section counts as
                    // visible.
                    return !bool.TryParse(dataFile[s].FirstOrDefault(k => k.Item1.ToLower() == "ishidden")?.Item2, out ishidden) || !ishidden;
                });
            }
            return false;
        }

        /// <summary>
        /// Writes a fixed summary of the NFC header to the trace log. When verbose debugging is on,
        /// it also shows a dialog listing every section and its properties, and each section is
        /// added to the debug log. A null header logs only a marker line.
        /// </summary>
        public void LogNfcHeader(NFCHeader nfcHeader)
        {
            if (nfcHeader == null)
            {
                LoggerTrace.Write(new string[] {
                    "-------------------- connection info - NFC Header --------------------",
                    "nfcHeader is null", "---------- ---------- ---------- ---------- ---------- ----------" });
                return;
            }
            // The OV_ lines fall back to the plain MachineCode and OEMId when OvOEMId is not
            // valid. The serial is printed as 16 hex digits, so 0x1A2B appears as
            // 0000000000001A2B.
            LoggerTrace.Write(new string[]
            {
                "-------------------- connection info - NFC Header --------------------",
                $"MachineCode = {nfcHeader.OEMInfoHeader.MachineCode}",
                $"OV_MachineCode = {(nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvMachineCode : nfcHeader.OEMInfoHeader.MachineCode)}",
                $"OemField1 = {nfcHeader.OEMInfoHeader.OEMField1}",
                $"OemField2 = {nfcHeader.OEMInfoHeader.OEMField2}",
                $"OemField3 = {nfcHeader.OEMInfoHeader.OEMField3}",
                $"OemId = {nfcHeader.OEMInfoHeader.OEMId}",
                $"OV_OemID = {(nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvOEMId : nfcHeader.OEMInfoHeader.OEMId)}",
                $"ProductionDate = {(global::ObvaVex.Communication.CommUtils.FromDeviceTime(nfcHeader.OEMInfoHeader.OEMProductionDate))}",
                "FirmwareVersion = " + global::ObvaVex.Communication.CommMasterTypes.DevVer.Format(nfcHeader.DeviceInfoNfcHeader.FirmwareVersion),
                "BootloaderVersion = " + global::ObvaVex.Communication.CommMasterTypes.DevVer.Format(nfcHeader.DeviceInfoNfcHeader.BootloaderVersion),
                "SerialNumber = " + $"{nfcHeader.DeviceInfoNfcHeader.SerialNumber:X16}",
                "ProjectVersion = " + nfcHeader.StoneNfcHeader.ProjectVersion,
                "---------- ---------- ---------- ---------- ---------- ----------"
            });

            // The five header sections in a fixed order; null ones are dropped before the dialog
            // text is built.
            object[] sections = new object[] { nfcHeader.GeneralNfcHeader, nfcHeader.StoneNfcHeader, nfcHeader.OEMInfoHeader, nfcHeader.DeviceInfoNfcHeader, nfcHeader.ApplicationNfcHeader };
            if (PlatformService.IsVerboseDebugEnabled)
            {
                //Show a dialog with all the sections and their content
                DialogService.ShowMessage(new DialogMessageSettings(
                string.Join(Environment.NewLine, sections.Where(h => h != null).Select(option =>
                {
                    // Lists every public property except Lenght, Type, Version, Payload and
                    // SectionType. Those map to null, which string.Join turns into an empty entry.
                    string description = string.Join(Environment.NewLine, option.GetType().GetProperties().Select(p =>
                    {
                        object pValue = p.GetValue(option);
                        if (pValue is byte[])
                        {
                            // Byte arrays are shown as space-separated hex pairs: bytes 10 and 255
                            // become "0A FF".
                            pValue = string.Join(" ", (pValue as byte[]).Select(x => $"{x:X2}"));
                        }
                        return p.Name != "Lenght" && p.Name != "Type" && p.Name != "Version" && p.Name != "Payload" && p.Name != "SectionType" ? $"{p.Name}: {pValue}{Environment.NewLine}" : null;
                    }));
                    string strInput = $"{option.GetType().Name}{Environment.NewLine}---------------{Environment.NewLine}{Environment.NewLine}{description}{Environment.NewLine}---------------{Environment.NewLine}{Environment.NewLine}";
                    // Each section is written to the debug log while the dialog text is being
                    // built.
                    DebugLogsUtils.WriteLine($"Diagnosis: device info:{strInput}");
                    return strInput;
                })), "Diagnosis: device info", DialogMessageType.Information, DialogButton.OK));
            }
        }


        /// <summary>
        /// Logs a Modbus report-slave response. The raw bytes go to the trace, and a readable dump
        /// goes to the debug log, with a dialog when verbose debugging is on. A null response is
        /// logged as such in both places.
        /// </summary>
        public void LogSlaveResponse(ModbusReportSlaveData slaveIdResponse)
        {
            if (slaveIdResponse == null)
            {
                LoggerTrace.Write(new string[] {
                    "-------------------- connection info - Slave Response --------------------",
                    "slaveIdResponse is null", "---------- ---------- ---------- ---------- ---------- ----------" });
                // The debug log gets a "Cmd 17 = null" line under the diagnosis heading.
                DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":Cmd 17 = null");
                if (PlatformService.IsVerboseDebugEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings("Cmd 17 = null", CommissioningStrings.DiagnosisInfo, DialogMessageType.Information, DialogButton.OK));
                }
                return;
            }
            // NetworkBytes are written as space-separated hex pairs.
            LoggerTrace.Write(new string[] {
                "-------------------- connection info - Slave Response --------------------",
                string.Join(" ", slaveIdResponse?.NetworkBytes.Select(x => $"{x:X2}")),
                "---------- ---------- ---------- ---------- ---------- ----------" });
            // Starts with the five basic fields, one "Name:value" per line under a BASIC INFO
            // heading.
            string strInput = Environment.NewLine +
            Environment.NewLine + "BASIC INFO" +
            $"{Environment.NewLine}{"MachineType"}:{slaveIdResponse.MachineType}" +
            $"{Environment.NewLine}{"FWRelease"}:{slaveIdResponse.FWRelease}" +
            $"{Environment.NewLine}{"HWCode"}:{slaveIdResponse.HWCode}" +
            $"{Environment.NewLine}{"ApplicationCode"}:{slaveIdResponse.ApplicationCode}" +
            $"{Environment.NewLine}{"ApplicationRelease"}:{slaveIdResponse.ApplicationRelease}{Environment.NewLine}{Environment.NewLine}";

            // Each optional section follows under its type name in upper case, with one line per
            // property. The same properties are excluded and byte arrays converted as in
            // LogNfcHeader.
            strInput += string.Join(Environment.NewLine, slaveIdResponse.OptionalSections.Select(option =>
            {
                string result = string.Join(string.Empty, option.GetType().GetProperties().Select(p =>
                {
                    object pValue = p.GetValue(option);
                    if (pValue is byte[])
                    {
                        pValue = string.Join(" ", (pValue as byte[]).Select(x => $"{x:X2}"));
                    }
                    return p.Name != "Lenght" && p.Name != "Type" && p.Name != "Version" && p.Name != "Payload" && p.Name != "SectionType" ? $"{Environment.NewLine}{p.Name}: {pValue}" : null;
                }));
                return option.GetType().Name.ToUpper() + result + Environment.NewLine;
            }));

            // The debug log is always written; the dialog appears only in verbose mode.
            DebugLogsUtils.WriteLine("Diagnosis: device info:" + strInput);
            if (PlatformService.IsVerboseDebugEnabled)
            {
                //Show a dialog with all the sections and their content
                DialogService.ShowMessage(new DialogMessageSettings(
                strInput, "Diagnosis: device info", DialogMessageType.Information, DialogButton.OK));
            }

        }

        /// <summary>
        /// The trace gets only a fixed placeholder block. The arguments are used only when verbose
        /// debugging is on, and then go to the debug log and a dialog.
        /// </summary>
        public void LogRemoteConnection(string oemID, string projectGUID, string version, string machineCode, string plant, string device)
        {
            LoggerTrace.Write(new string[] {
                "-------------------- connection info - REMOTE --------------------",
                " to be added",
                "---------- ---------- ---------- ---------- ---------- ----------" });
            if (PlatformService.IsVerboseDebugEnabled)
            {
                string strInput = Environment.NewLine + $"oemID: {oemID}" + Environment.NewLine +
                    $"projectGUID: {projectGUID}" + Environment.NewLine +
                    $"version: {version}" + Environment.NewLine +
                    $"machineCode: {machineCode}" + Environment.NewLine +
                    $"plant: {plant}" + Environment.NewLine +
                    $"device: {device}";
                DebugLogsUtils.WriteLine("Diagnosis: device info:" + strInput);
                DialogService.ShowMessage(new DialogMessageSettings(
                strInput, "Diagnosis: device info", DialogMessageType.Information, DialogButton.OK));
            }
        }

        /// <summary>
        /// Logs service connection lines: a marker for a null array; otherwise the lines go to the
        /// trace, and also to the debug log and a dialog in verbose mode.
        /// </summary>
        public void LogServiceConnection(params string[] serviceData)
        {
            if (serviceData == null)
            {
                LoggerTrace.Write(new string[] {
                    "-------------------- connection info - Service --------------------",
                    "serviceData is null", "---------- ---------- ---------- ---------- ---------- ----------" });
                return;
            }
            if (PlatformService.IsVerboseDebugEnabled)
            {
                DebugLogsUtils.WriteLine($"Diagnosis: device info:{string.Join(Environment.NewLine, serviceData)}");
                DialogService.ShowMessage(new DialogMessageSettings(
                    string.Join(Environment.NewLine, serviceData), "Diagnosis: device info", DialogMessageType.Information, DialogButton.OK));
            }
            LoggerTrace.Write(serviceData);
        }

        /// <summary>
        /// Assigns the channel and marks the connection alive before querying the node. It then
        /// stores, logs and returns the response, copying HWCode and MachineType and setting
        /// ConnectedDeviceType from it.
        /// </summary>
        public ModbusReportSlaveResponse GetReportSlaveID(ICommChannel channel, byte modbusNode)
        {
            Channel = channel;
            IsConnectionAlive = true;
            CurrentSlaveIdResponse = LegacyManager.GetReportSlaveID(modbusNode);
            LogSlaveResponse(this.CurrentSlaveIdResponse?.Data);
            HWCode = CurrentSlaveIdResponse?.Data?.HWCode;
            MachineType = CurrentSlaveIdResponse?.Data?.MachineType;
            // A null response leaves HWCode and MachineType null and the device type UNKNOWN.
            ConnectedDeviceType = GetCurrentDeviceTypeFromSlaveIdResponse(CurrentSlaveIdResponse);
            return CurrentSlaveIdResponse;
        }


        /// <summary>
        /// Reads the device clock from the given Modbus node, or returns null. For a legacy target,
        /// monitoring is paused around the read, and any exception gives null.
        /// </summary>
        public ModbusDateTimeResponse GetTime(byte modbusNode)
        {
            ModbusDateTimeResponse resulsDateTime = null;
            if (LegacyTarget)
            {
                try
                {
                    StopMonitoring();
                    resulsDateTime = LegacyManager.GetDeviceDateTime(modbusNode);
                }
                catch { }
                finally
                {
                    StartMonitoring();
                }
                return resulsDateTime;
            }

            // For other targets the read runs through the active target master's
            // ExectuteSafeProtoAction. With no target or master nothing runs, and null is
            // returned.
            CurrentTarget?.Master?.ExectuteSafeProtoAction(() =>
            {
                resulsDateTime = LegacyManager.GetDeviceDateTime(modbusNode);
            });
            return resulsDateTime;
        }


        /// <summary>
        /// Checks in priority order: an STone section wins over the CPCO machine type, which wins
        /// over a pCO section. A response with both a pCO section and MachineType equal to
        /// CPCO_MACHINE_TYPE gives CPCO. A null response or no match gives UNKNOWN.
        /// </summary>
        public DeviceType GetCurrentDeviceTypeFromSlaveIdResponse(ModbusReportSlaveResponse slaveIDResponse)
        {
            if (slaveIDResponse != null)
            {
                if (slaveIDResponse.Data.OptionalSections.Any(section => section.SectionType == OptionalSectionType.v3_STone))
                {
                    return DeviceType.STONE;
                }
                if (slaveIDResponse.Data.MachineType == CPCO_MACHINE_TYPE)
                {
                    return DeviceType.CPCO;
                }
                if (slaveIDResponse.Data.OptionalSections.Any(option => option.SectionType == OptionalSectionType.v3_pCO))
                {
                    return DeviceType.PCO;
                }
            }
            return DeviceType.UNKNOWN;
        }

        #endregion

        #region NFC

        /// <summary>
        /// These start as empty strings and can be set only inside the class.
        /// </summary>
        public string NFCDurationStep1 { get; private set; } = String.Empty;
        public string NFCDurationStep2 { get; private set; } = String.Empty;
        public string NFCDurationStep4 { get; private set; } = String.Empty;

        /// <summary>
        /// riempimento Tile della Home
        /// </summary>
        public async Task<bool> LoadWorkspaceNFC(NFCHeader nfcHeader)
        {
            // A header whose ApplicationNFCDisabled equals 1 stops here with a message and false,
            // before any logging. A null header or section passes this check.
            if (nfcHeader?.ApplicationNfcHeader?.ApplicationNFCDisabled == 1)
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.NFCDisabled));
                return false;
            }

            // nfcHeader info
            LogNfcHeader(nfcHeader);

            // The loading operation is labelled as step 1 of 2.
            LoadingOperation operation = new LoadingOperation(CommissioningStrings.CheckingCloudContent, string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 2), 0);
            return await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    // The header is stored on the instance before EnsureWorkspace runs, and
                    // EnsureWorkspace's result becomes the method's result.
                    this.nfcHeader = nfcHeader;
                    return await EnsureWorkspace(operation);
                }
                catch (Exception e)
                {
                    // An exception is only logged, and the method still reports true.
                    DebugLogsUtils.WriteLine($"LoadWorkspaceNFC - errore cloud tiles and categories {e}");
                }
                return true;
            });
        }



        #endregion
    }

}
