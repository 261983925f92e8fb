/*
 * Background WorkManager job that checks for cloud content updates and, when some exist, posts a
 * notification that leads to the packets manager page. StartWork wraps AttachCompleter in a
 * future; the work runs on a thread-pool task that waits for core services, sets the app name and
 * directories, runs the check, then completes the future with success or failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AndroidX.Concurrent.Futures;
using AndroidX.Work;

using Google.Common.Util.Concurrent;

using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Droid.Workers
{
    public class ContentManagerNotifyUpdateWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = nameof(ContentManagerNotifyUpdateWorker);

        public ContentManagerNotifyUpdateWorker(Android.Content.Context context, WorkerParameters workerParams) : base(context, workerParams) { }

        public Java.Lang.Object AttachCompleter(CallbackToFutureAdapter.Completer completer)
        {
            // The task is not awaited: WorkManager waits on the future, which ends only when one
            // of the completer.Set calls below runs, and each path reaches one.
            Task.Run(async () =>
            {
                // If core services can't be reached the job fails at once, with no output data.
                bool mobileCoreServicesStarted = await DefaultPlatformService.TryConnectAsync(5000);

                if (!mobileCoreServicesStarted)
                {
                    completer.Set(ListenableWorker.Result.InvokeFailure());
                    return;
                }

                try
                {
                    var registryService = new Mobile.Services.MobileSettingsService();

                    registryService.TryGetValue("ApplicationName", out string applicationName);

                    // The static app name and directories are set before the update check runs.
                    Commissioning.DataModels.WorkspacePathsProvider.AppName = applicationName;
                    CommissioningConstants.ApplicationDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    CommissioningConstants.ApplicationDataDir = PathUtils.Combine(ApplicationContext.GetExternalFilesDir(null).AbsolutePath);

                    var languageService = new Services.DroidLanguageService();
                    bool baseMainActivityActive = AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(ApplicationContext).GetBoolean("BaseMainActivity_isActive", false);

                    bool hasCloudUpdates = await Utils.ApplicationUtils.CheckForCloudUpdates(languageService);

                    if (hasCloudUpdates)
                    {
                        // The notification data names the view model to land on when the
                        // notification is opened.
                        Dictionary<string, string> notificationData = new Dictionary<string, string>()
                        {
                            { "NotificationLandingPageKey", nameof(Commissioning.Mobile.ViewModels.PacketsManagerViewModel) },
                        };
                      
                        Services.DroidNotificationService.NativeNotify(this.ApplicationContext, Resources.ApplicaStrings.UpdateAvailable,
                            string.Empty, 2001, 2001, $"Content update available", string.Empty, notificationData);
                    }

                    completer.Set(ListenableWorker.Result.InvokeSuccess());
                }
                catch (Exception ex)
                {
                    // Any exception fails the job, carrying its message and stack trace as output
                    // data readable through WorkManager's work info.
                    completer.Set(ListenableWorker.Result.InvokeFailure(new Data(new Dictionary<string, object>()
                    {
                        {"Message", ex.Message },
                        {"StackTrace", ex.StackTrace },
                    })));
                }
            });

            // The returned string only labels the future for debugging.
            return new Java.Lang.String(TAG);
        }

        public override IListenableFuture StartWork()
        {
            return CallbackToFutureAdapter.GetFuture(this);
        }
    }
}
