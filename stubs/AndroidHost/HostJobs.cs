// Stand-in for the periodic jobs the Android head enqueues with WorkManager (005's UploadDeviceSystemErrorsWorker and
// UploadCrashLogsWorker every hour, ContentManagerNotifyUpdateWorker every 15 minutes): timers that run the same
// work while the host runs, each only when the internet is reachable.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost.Services;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Components.Services;

namespace AndroidHost
{
    /// <summary>
    /// The app's periodic background jobs.
    /// </summary>
    public class HostJobs : IDisposable
    {
        private readonly List<Timer> timers = new List<Timer>();

        /// <summary>Starts the three jobs; each runs at once and then once per period.</summary>
        public HostJobs()
        {
            Schedule(nameof(ApplicationUtils.UploadDeviceSystemErrors), TimeSpan.FromHours(1), () => ApplicationUtils.UploadDeviceSystemErrors(null));
            Schedule(nameof(ApplicationUtils.UploadCrashLogs), TimeSpan.FromHours(1), () => ApplicationUtils.UploadCrashLogs(null));
            Schedule("ContentManagerNotifyUpdate", TimeSpan.FromMinutes(15), NotifyContentUpdates);
        }

        public void Dispose()
        {
            lock (timers)
            {
                timers.ForEach(timer => timer.Dispose());
                timers.Clear();
            }
        }

        private void Schedule(string name, TimeSpan period, Func<Task> work)
        {
            int running = 0;
            var timer = new Timer(async _ =>
            {
                if (Interlocked.Exchange(ref running, 1) == 1)
                    return;
                try
                {
                    if (await DefaultPlatformService.TryConnectAsync(5000))
                    {
                        await work();
                        HostLog.Write($"job {name} done");
                    }
                }
                catch (Exception exception)
                {
                    HostLog.Write($"job {name} failed: {exception.Message}");
                }
                finally
                {
                    Interlocked.Exchange(ref running, 0);
                }
            }, null, TimeSpan.Zero, period);
            lock (timers)
                timers.Add(timer);
        }

        /// <summary>Checks the cloud for content updates and notifies the user of them.</summary>
        private static async Task NotifyContentUpdates()
        {
            var registryService = new MobileSettingsService();
            registryService.TryGetValue("ApplicationName", out string applicationName);
            WorkspacePathsProvider.AppName = applicationName;

            bool hasCloudUpdates = await ApplicationUtils.CheckForCloudUpdates(new HostLanguageService());
            if (hasCloudUpdates)
            {
                var notificationData = new Dictionary<string, string>()
                {
                    { "NotificationLandingPageKey", "PacketsManagerViewModel" },
                };
                ObvaVex.IoC.Instance.Resolve<INotificationService>()?.Notify(ApplicaStrings.UpdateAvailable,
                    string.Empty, ObvaVex.Commissioning.Mobile.Constants.ContentUpdateAvailableNotificationID, 2001, "Content update available", string.Empty, notificationData);
            }
        }
    }
}
