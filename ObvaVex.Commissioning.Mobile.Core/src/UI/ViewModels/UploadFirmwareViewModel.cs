/*
 * Runs a firmware update of the connected device from a ".pack" file that the user chooses.
 * FullDownload uses a static flag to refuse re-entry and checks that the connection is alive. It
 * then lets the user pick a file from the firmware folder or browse for one. For non-legacy
 * targets it parses the file as a SmartPacket and builds before/after version lists for the user
 * to confirm. Confirmed updates, and all legacy ones, go through OnUpdate, which waits for the
 * update service's completion callback inside a cancellable loading operation and then
 * disconnects.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Communication;
using CommMasterTypes = ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class UploadFirmwareViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Static, so it is shared by every instance. Once FullDownload sets it, every later exit
        /// clears it again, either explicitly or in the outer catch.
        /// </summary>
        public static bool alreadyUpdating = false;
        /// <summary>
        /// When true, the user-cancel exits (connection not alive, file list dismissed, prompt
        /// cancelled, no file chosen) also close the workspace. Error exits never do.
        /// </summary>
        public bool DisconnectOnCancel { get; set; } = false;

        public async Task FullDownload()
        {
            var firebase = IoC.Instance.Resolve<IFirebaseAnalyticsService>();
            var firebasePerf = IoC.Instance.Resolve<IFirebasePerformanceService>();
            try
            {
                // A second call made while an update is running returns at once and leaves the
                // flag set, since the first call still owns it. The finally block still runs and
                // logs the event.
                if (alreadyUpdating) return;

                alreadyUpdating = true;

                // This returns before the performance trace is started.
                if (!MobileWorkspace.Current.IsConnectionAlive)
                {
                    if (DisconnectOnCancel)
                        Disconnect();

                    alreadyUpdating = false;
                    return;
                }

                firebasePerf?.StartTrace("Perf_UpdateFirmware");

                //Use predefined file or search file?
                string[] paths = null;
                // If the folder is missing, paths stays null. That takes the prompt-then-browse
                // branch below.
                if (Directory.Exists(MobileWorkspace.Current.Paths.FirmwareFolder))
                    paths = Directory.GetFiles(MobileWorkspace.Current.Paths.FirmwareFolder, "*.pack");

                byte[] file = null;
                if(paths != null && paths.Length > 0)
                {
                    // The list shows bare file names, with the Browse entry appended as the last
                    // choice.
                    var items = new List<string>(paths.Select(s => Path.GetFileName(s)));
                    items.Add(ApplicaStrings.Browse);

                    var messageResult = DialogService.SelectInput<string>(new DialogInputSettings<string>(ApplicaStrings.SelectFile, null,
                        items));

                    // A null result means the selection dialog was dismissed.
                    if (messageResult == null)
                    {
                        if (DisconnectOnCancel)
                            Disconnect();

                        alreadyUpdating = false;
                        return;
                    }

                    // The file is read here only for a single selection that is not Browse.
                    // Choosing Browse, or any other number of items, leaves file null so the
                    // browse dialog opens below. Matching by name is unambiguous because GetFiles
                    // lists only the top folder.
                    if(messageResult.Length == 1 && messageResult[0] != ApplicaStrings.Browse)
                        file = File.ReadAllBytes(paths.First(f => Path.GetFileName(f) == messageResult[0]));
                    

                }
                else
                {
                    // With no .pack files, the user is told to pick one. Cancel ends the flow; OK
                    // falls through to the browse dialog.
                    if(DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.PleaseSelectFirmware, null,
                            DialogMessageType.Information, DialogButton.OkCancel)) == DialogResult.Cancel)
                    {
                        if (DisconnectOnCancel)
                            Disconnect();

                        alreadyUpdating = false;
                        firebasePerf?.StopTrace();
                        return;
                    }
                }

                firebase?.PutString("pribero_FwUpdate_trigger", FirebaseEventTrigger);

                if (file == null)
                {
                    // A null Item1 from the browser leaves file null, which the check below treats
                    // as a cancel.
                    var filePath = await ((DialogService as IMobileDialogService)?.BrowseFile(TargetingStrings.Firmware, null, defaultExtension: "*.pack"));
                    file = filePath.Item1?.ReadAllBytes();

                    firebase?.PutString("pribero_FwUpdate_source", "local");
                }
                else
                {
                    // "packet" marks a file taken from the firmware folder; "local" marks a
                    // browsed file.
                    firebase?.PutString("pribero_FwUpdate_source", "packet");
                }

                if (file == null)
                {
                    if (DisconnectOnCancel)
                        Disconnect();

                    alreadyUpdating = false;
                    firebasePerf?.StopTrace();
                    return;
                }

                // Entries are added in pairs. messages holds what the device currently runs (the
                // Before column) and results holds what the packet carries (After), matched by
                // index.
                var messages = new List<string>();
                var results = new List<string>();

                try
                {
                    // Legacy targets skip parsing. Their lists stay empty, so they reach OnUpdate
                    // through the else branch further down.
                    if (!MobileWorkspace.Current.LegacyTarget)
                    {
                        var packet = new SmartPacket(file);

                        var versions = MobileWorkspace.Current.GetVersions(packet);

                        // A non-empty error from GetVersions shows a dialog and stops. The
                        // connection is kept open.
                        if (!string.IsNullOrWhiteSpace(versions.error))
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(versions.error,
                                ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                            alreadyUpdating = false;
                            return;
                        }

                        // Device info is looked up by the active target's family and model ids. A
                        // null result means the device is not supported.
                        var targetId = MobileWorkspace.Current.TargetsManager?.ActiveTarget as RuntimeTarget; 
                        var devModelID = targetId.Master.DeviceID.DevModelID;
                        var target = IoC.Instance.Resolve<TargetsInfoManager>().GetTargetInfo(targetId.Master.DeviceID.DevFamilyID, devModelID);

                        if(target == null)
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(TargetingStrings.DevNotCompatibleTitle, ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                            alreadyUpdating = false;
                            return;
                        }

                        // Each component present in the packet adds one pair. For example, a
                        // packet with a bootloader and firmware A gives two Before/After rows. A
                        // device value that is unknown shows as "----".
                        if (versions.bootVersion != null)
                        {
                            results.Add(ApplicaStrings.Bootloader + ": " + CommMasterTypes.DevVer.Format(versions.bootVersion.Value));

                            var deviceInfo = MobileWorkspace.Current.DeviceInfo;
                            messages.Add(ApplicaStrings.Bootloader + ": " + (deviceInfo?.BootloaderVersion ?? "----"));
                        }

                        if (versions.firmwareAVersion != null)
                        {
                            results.Add(ApplicaStrings.FirmwareA + ": " + CommMasterTypes.DevVer.Format(versions.firmwareAVersion.Value));

                            var deviceInfo = MobileWorkspace.Current.DeviceInfo;
                            messages.Add(ApplicaStrings.FirmwareA + ": " + (deviceInfo?.FirmwareVersion ?? "----"));
                        }

                        if (versions.firmwareBVersion != null)
                        {
                            // Firmware B's version is concatenated as-is, not formatted through
                            // DevVer.Format like the others.
                            results.Add(ApplicaStrings.FirmwareB + ": " + versions.firmwareBVersion);

                            var appInfo = MobileWorkspace.Current.ApplicationInfo;
                            messages.Add(ApplicaStrings.FirmwareB + ": " + (appInfo?.Version ?? "----"));
                        }

                        firebase?.PutString("pribero_FwUpdate_multicore", packet.IsMultiCore.ToString());

                    }
                }
                catch (Exception e)
                {
                    // Any exception raised while parsing the packet or resolving the target is
                    // reported as a corrupt or invalid file. The stack trace is shown only in
                    // verbose debug mode.
                    firebasePerf?.StopTrace();
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UpdateFileCorruptedOrNotValid,DialogMessageType.UserInteractionRequired, DialogButton.OK));
                    DebugLogsUtils.WriteLine(ApplicaStrings.UpdateFileCorruptedOrNotValid + ":" + e.Message + Environment.NewLine + e.StackTrace);

                    if (PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(e.Message + Environment.NewLine + e.StackTrace, ApplicaStrings.UpdateFileCorruptedOrNotValid, DialogMessageType.Error, DialogButton.OK));
                    }

                    alreadyUpdating = false;
                    return;
                }

                // Non-legacy packets always produce equal counts. A zero count means the packet
                // carried none of the three components, which is reported as incompatible.
                if (messages.Count == results.Count && messages.Count > 0)
                {
                    var confirmed = await IoC.Instance.Resolve<IPopupService>().ConfirmChanges(ApplicaStrings.UpdateInfo,
                        ApplicaStrings.Before, ApplicaStrings.After, messages, results);


                    // Anything other than true, including false or null, counts as an abort. The
                    // abort notice is started without being awaited.
                    if (confirmed != true)
                    {
                        DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.UpdateAborted, DialogMessageType.UserInteractionRequired,DialogButton.OK), 2000);
                        alreadyUpdating = false;
                        firebasePerf?.StopTrace();
                        return;
                    }

                    // The error string returned by OnUpdate is not used here. The flag is cleared
                    // after it returns.
                    await OnUpdate(file);
                }
                else
                {
                    if (MobileWorkspace.Current.LegacyTarget)
                    {
                        await OnUpdate(file);
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(
                            TargetingStrings.DevNotCompatibleTitle,ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                    }
                }


                alreadyUpdating = false;
            }
            catch (Exception e)
            {
                // Failures anywhere, including inside OnUpdate, are logged, and the flag is
                // cleared so a later update can start.
                firebasePerf?.StopTrace();
                DebugLogsUtils.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
                alreadyUpdating = false;
            }
            finally
            {
                // This runs on every exit, including those taken before StartTrace, and logs the
                // action event each time.
                firebasePerf?.StopTrace();              
                firebase?.LogEvent("Action_FirmwareUpdate");
            }
        }

        /// <summary>
        /// Returns the error text reported by the update service. Null or whitespace means success.
        /// </summary>
        public async Task<string> OnUpdate(byte[] file)
        {
            string error = null;
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Updating, 0, -1);

            // The operation is also passed to the update service.
            operation.Cancelable = true;
            operation.Indeterminate = true;

            await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                using (var waitHandle = new System.Threading.ManualResetEvent(false))
                {
                    // The service reports completion through a callback, which stores the error
                    // and signals the handle. Awaiting the handle keeps the loading operation open
                    // until that callback fires.
                    IoC.Instance.Resolve<IUpdateService>().Update(MobileWorkspace.Current, (s) =>
                    {
                        error = s;
                        waitHandle.Set();
                    }, file, operation);

                    await waitHandle.WaitOneAsync();
                }
            });

            // The connection is always closed after an update attempt, whatever the result and
            // whatever DisconnectOnCancel says.
            Disconnect();

            // A failure shows no message here. The caller receives the error text instead.
            if (string.IsNullOrWhiteSpace(error))
            {
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UpdateSuccessfull, DialogMessageType.UserInteractionRequired));
            }
            
            return error;
        }

        private void Disconnect()
        {
            // Starts closing the workspace with true as its argument and does not wait for it to
            // finish, so callers continue at once.
            MobileWorkspace.Current.Close(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Recorded as the update trigger once a file has been chosen. It defaults to "manual"
        /// unless a caller sets it.
        /// </summary>
        public string FirebaseEventTrigger { get; set; } = "manual";

    }
}
