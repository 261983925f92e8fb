/*
 * Runs a firmware update inside a bound Android service that is promoted to a foreground service
 * with an ongoing notification while the work lasts. Callers bind, receive an UpdateServiceBinder
 * wrapping this instance, and call ExecuteUpdateAsync, which returns at once and does the update
 * on a thread-pool task. Legacy targets get the zip extracted to a temporary folder and flashed
 * through a bootloader over Modbus; other targets go through the workspace's FullDownloadSmart.
 * The outcome is reported as a string through onFinish, and the Updating flag rejects overlapping
 * calls until the work ends.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.OS.Storage;
using ObvaVex.Commissioning.Mobile.Contracts;
using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Modbus.Models;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Communication;
using ObvaVex.Compression;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Core;
using ObvaVex.Modbus;
using ObvaVex.Targeting.Contracts;
using ObvaVex.UI.Contracts.Dapper;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Application = Android.App.Application;

using Notification = Android.App.Notification;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    [Service(ForegroundServiceType = ForegroundService.TypeConnectedDevice)]
    public class FWUpdateService : Service
    {
        /// <summary>
        /// Set when an update starts and cleared only in the task's finally block; while it is set,
        /// further calls to ExecuteUpdateAsync return without doing anything or calling onFinish.
        /// </summary>
        private bool Updating { get; set; }

        const int NOTIFICATION_ID = 1069;

        public override IBinder OnBind(Android.Content.Intent intent)
        {
            return new UpdateServiceBinder(this);
        }

        public void ExecuteUpdateAsync(MobileWorkspace mobileWorkspace, Action<string> onFinish, byte[] file, LoadingOperation operation)
        {
            if (!Updating)
            {
                Updating = true;
                // Create notification
                Notification notification;
                // Notification channels exist from API 26, so the channel is created first and the
                // builder is tied to it by the same id; older versions use the channel-less
                // builder.
                if (((int)Android.OS.Build.VERSION.SdkInt) >= 26)
                {
                    var notificationManager = GetSystemService(Android.Content.Context.NotificationService) as Android.App.NotificationManager;
                    notificationManager.CreateNotificationChannel(NotificationHelper.CreateNotificationChannel("FWUpdateService"));

                    // API 31 and later add a foreground-service behavior setting; otherwise the
                    // notification is the same in all three branches.
                    if (((int)Android.OS.Build.VERSION.SdkInt) >= 31)
                    {
                        notification = new Notification.Builder(this, "FWUpdateService")
                            .SetContentTitle(ApplicationConstants.AppName)
                            .SetLargeIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(ApplicationContext, Resource.Attribute.appIcon))
                            .SetContentText(ApplicaStrings.UpdateFirmware)
                            .SetOngoing(true)
                            .SetForegroundServiceBehavior(1)
                            .Build();
                    }
                    else
                    {
                        notification = new Notification.Builder(this, "FWUpdateService")
                            .SetContentTitle(ApplicationConstants.AppName)
                            .SetLargeIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(ApplicationContext, Resource.Attribute.appIcon))
                            .SetContentText(ApplicaStrings.UpdateFirmware)
                            .SetOngoing(true)
                            .Build();
                    }
                }
                else
                {
                    notification = new Notification.Builder(this)
                        .SetContentTitle(ApplicationConstants.AppName)
                        .SetLargeIcon(global::Android.Graphics.Drawables.Icon.CreateWithResource(ApplicationContext, Resource.Attribute.appIcon))
                        .SetContentText(ApplicaStrings.UpdateFirmware)
                        .SetOngoing(true)
                        .Build();
                }

                Task.Run(async () =>
                {
                    try
                    {
                        // Start the service as a foreground service
                        if (((int)Android.OS.Build.VERSION.SdkInt) >= 34)
                        {
                            StartForeground(NOTIFICATION_ID, notification, ForegroundService.TypeConnectedDevice);
                        }
                        else
                        {
                            StartForeground(NOTIFICATION_ID, notification);
                        }
                        string result = null;
                        if (mobileWorkspace.LegacyTarget)
                        {
                            // The folder is deleted if present and recreated so no files from an
                            // earlier run mix with the new firmware, and the finally below removes
                            // it again.
                            string unzippedPath = PathUtils.Combine(mobileWorkspace.PlatformService.ApplicationReservedDirectory, "firmwareTMP");
                            try
                            {
                                mobileWorkspace.LegacyManager.ModbusManager?.StopMonitoring();

                                if (Directory.Exists(unzippedPath)) Directory.Delete(unzippedPath, true);
                                Directory.CreateDirectory(unzippedPath);

                                using (var extract = new MemoryStream())
                                {
                                    extract.Write(file);
                                    // A failed extraction throws, which the catch below turns into
                                    // an UpdateFailed message.
                                    if (!ZipUtils.ExtractZipFile(extract, unzippedPath, CancellationToken.None, null, null).Success)
                                    {
                                        throw new Exception(ApplicaStrings.InvalidZipFile);
                                    }
                                }

                                var bootLoaderManager = new BootLoaderManager(mobileWorkspace.LegacyManager.ModbusMaster);
                                // Forwards byte progress to the loading operation, if one was
                                // given.
                                bootLoaderManager.Progress += (s, e) => operation?.UpdateProgress(e.UploadedBytes, e.TotalBytes);
                                BootLoaderProcedureOutcome outcome = bootLoaderManager.Start(unzippedPath);
                                // Timeout and Error become an UpdateFailed message with the
                                // outcome's text, Warning passes the text unprefixed, and any
                                // other response leaves result null, which is what onFinish
                                // receives on success.
                                switch (outcome.Response)
                                {
                                    case OperationResponse.Timeout:
                                    case OperationResponse.Error:
                                        result = $"{ApplicaStrings.UpdateFailed}: {outcome.Message}";
                                        break;
                                    case OperationResponse.Warning:
                                        result = outcome.Message;
                                        break;
                                }
                            }
                            catch (Exception e) { result = $"{ApplicaStrings.UpdateFailed}: {e.Message}"; }
                            finally
                            {
                                // Clear
                                if (Directory.Exists(unzippedPath)) Directory.Delete(unzippedPath, true);
                            }
                        }
                        else
                        {
                            // Non-legacy targets hand the whole file to the workspace, whose
                            // returned string becomes the result.
                            result = mobileWorkspace.FullDownloadSmart(file, operation);
                        }

                        // Errors outside the legacy block, such as from StartForeground or
                        // FullDownloadSmart, reach the outer catch and are reported as the bare
                        // exception message.
                        onFinish?.Invoke(result);
                    }
                    catch (Exception e) { onFinish?.Invoke(e.Message); }
                    finally
                    {
                        // Stop the service when the update is done
                        StopForeground(StopForegroundFlags.Remove);
                        // Cleared last, so a new update can start only after the foreground
                        // notification has been removed.
                        Updating = false;
                    }
                });
            }
        }
    }
}
