using System;
using System.IO;
using System.Linq;
using System.Text;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using Xamarin.Forms;
using Xunit;
using static ObvaVex.Tests.App.BrandDevice;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The app's jobs that reach the cloud, through the started app over the cloud stand-in (stubs/Cloud).
    /// </summary>
    [Collection("IoC")]
    public class CloudJobsTests : IDisposable
    {
        /// <summary>
        /// Started later by each test, either directly or through StartPointedAtTheCloud; Restart
        /// reuses the same host.
        /// </summary>
        private readonly AppHost app = new AppHost();
        private readonly CloudStandIn cloud = new CloudStandIn();

        public void Dispose()
        {
            app.Dispose();
            cloud.Dispose();
        }

        [Fact]
        public void TheInternetCheckReachesOnlyTheSitesItIsGiven()
        {
            Assert.True(DefaultPlatformService.TryConnectAsync(5000).Result);
            // Loopback port 1 is expected to have no listener, so the check must fail;
            // cloud.Dispose restores the variable.
            Environment.SetEnvironmentVariable(DefaultPlatformService.InternetHostsVariable, "127.0.0.1:1");
            Assert.False(DefaultPlatformService.TryConnectAsync(5000).Result);
        }

        [Fact]
        public void PacketsManagerShowsTheCloudUpdateWithItsBadgeThenUpdatesAndDeletesThePackage()
        {
            StartPointedAtTheCloud();
            // Local revision "1" against the cloud's "2" is what makes the update available.
            WorkspacePathsProvider package = LocalPackage("1");
            // The files entry tags docs/zz.txt with lang_zz; the assertion below expects only the
            // untagged manual to be installed.
            cloud.AddPackage("chiller", Packet(package, 41, "2", "lzma", @"""files"": { ""docs/zz.txt"": { ""tags"": ""lang_zz"" } }"),
                ("docs/manual.txt", "the manual"), ("docs/zz.txt", "a language the app does not ask for"));

            MasterPageViewModel menu = Menu();
            MasterPageItem item = menu.MasterPageItems.Single(i => i.Title == ApplicaStrings.PacketsManager);
            AppHost.Ui(() => menu.SelectedPageItem(item));
            var packets = app.WaitForShown<PacketsManagerViewModel>();
            // The package list fills asynchronously, so SingleOrDefault tolerates an empty list
            // while polling.
            AppHost.WaitFor(() => packets.PackageList.SingleOrDefault()?.IsUpdateAvailable == true);
            Assert.True(item.HasBadge);

            ManifestPackageAdapter listed = packets.PackageList.Single();
            // Menu actions are keyed by their localized labels; the Update action is invoked with
            // the adapter itself.
            listed.GetMenuActions(listed)[ApplicaStrings.Update](listed);
            // Load can yield null while the manifest is missing or being rewritten, and the ?.
            // keeps the poll going.
            AppHost.WaitFor(() => ProductManifest.Load(package.ManifestFilePath)?.PackageRevision == "2");
            Assert.Equal("the manual", File.ReadAllText(Path.Combine(package.VersionFolder, "docs", "manual.txt")));
            Assert.False(File.Exists(Path.Combine(package.VersionFolder, "docs", "zz.txt")));
            // After the update the list holds a new adapter instance with no pending update, so
            // the old reference must not be reused.
            AppHost.WaitFor(() => packets.PackageList.SingleOrDefault() is ManifestPackageAdapter updated && updated != listed && !updated.IsUpdateAvailable);

            listed = packets.PackageList.Single();
            listed.GetMenuActions(listed)[ApplicaStrings.Delete](listed);
            // Delete first asks for confirmation in a message popup; pressing its positive button
            // confirms.
            var question = (ShowMessageViewModel)WaitForPopup().BindingContext;
            app.Press(WaitForPopup(), question.PositiveButtonText);
            AppHost.WaitFor(() => packets.PackageList.Count == 0 && !Directory.Exists(package.VersionFolder));
        }

        [Fact]
        public void AMinimumAppVersionAboveThisOneForcesTheUpdateAtStart()
        {
            StartPointedAtTheCloud();
            CloudStandIn.WriteFile(cloud.Extra($"feed/{ApplicationConstants.AppName}-{Xamarin.Essentials.DeviceInfo.Platform}.txt"), "999.0.0.0");

            // The minimum-version check runs at start, so the app must restart after the feed is
            // written.
            app.Restart();
            AppHost.WaitFor(() => app.ShownViewModel is ForceAppUpdateViewModel);
        }

        [Fact]
        public void TheNewsFeedIsFetchedAtStartListedAndOpened()
        {
            StartPointedAtTheCloud();
            // The feed carries item titles and descriptions as Base64 of UTF-8 text; the list is
            // expected to show them decoded.
            string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            // A pubDate of now, in seconds, makes the item recent enough to be notified.
            CloudStandIn.WriteFile(cloud.Extra($"news/{ApplicationConstants.AppName}/en.xml"),
                $"<feed><version>1</version><title>News</title><item><guid>{NewsId}</guid><category>Apps</category>" +
                $"<title>{Base64("New app version")}</title><description>{Base64("What is new")}</description>" +
                $"<pubDate>{ObvaVex.Targeting.DateAndTime.ToSeconds(DateTime.UtcNow)}</pubDate></item></feed>");
            // ShowNews is static and shared with other tests, so the finally block puts the head's
            // value back even on failure.
            try
            {
                // BraneTor's head hides the news; another brand's head shows them.
                app.Restart(settings => settings.HeadConstants = () => ApplicationConstants.ShowNews = true);
                AtHome();
                // Waits until the fetched feed has been cached in the registry and parses.
                AppHost.WaitFor(() => NewsViewModel.ParseCachedNewsFeed(Container.Resolve<IRegistryService>()) != null);
                // A recent item of a category the user is told of is notified.
                string notified = Path.Combine(app.Host.NotificationsDirectory, $"{ObvaVex.Commissioning.Mobile.Constants.NewsFeedNotificationID}.txt");
                AppHost.WaitFor(() => File.Exists(notified) && File.ReadAllText(notified).Contains($"Extra: NotificationIDKey={NewsId}"));

                MasterPageViewModel menu = Menu();
                AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(i => i.Title == ApplicaStrings.News)));
                var news = app.WaitForShown<NewsViewModel>();
                NewsViewModel.NewsAdapter shown = Assert.Single(news.FilteredNews);
                // The tuple compares both decoded strings in one assertion.
                Assert.Equal(("New app version", "What is new"), (shown.Title, shown.Description));

                shown.OnClick();
                AppHost.WaitFor(() => app.ShownViewModel is NewsDetailViewModel detail && detail.Item.Guid == NewsId);
            }
            finally
            {
                ApplicationConstants.ShowNews = false;
            }
        }

        [Fact]
        public void AHeadWithoutContentAutoUpdateStoresItOffAtItsFirstStart()
        {
            // The first start creates the registry, so the first run can be accepted before the
            // key is removed.
            app.Start();
            AcceptFirstRun();
            // With no stored value, the next start must choose and store one itself.
            Container.Resolve<IRegistryService>().Remove("AutoPacketUpdate");
            try
            {
                app.Restart(settings => settings.HeadConstants = () => ApplicationConstants.EnableAutoUpdatePackage = false);
                AtHome();
                // The default passed is Enabled, so a missing key does not satisfy the wait; only
                // a stored Undefined does.
                AppHost.WaitFor(() => Container.Resolve<IRegistryService>().TryGetValue("AutoPacketUpdate", out AutoUpdatePackageStatus stored, AutoUpdatePackageStatus.Enabled)
                    && stored == AutoUpdatePackageStatus.Undefined);
            }
            finally
            {
                ApplicationConstants.EnableAutoUpdatePackage = true;
            }
        }

        [Fact]
        public void CrashLogsDeviceErrorsAndDiagnosticsLeaveTheirQueueForTheCloud()
        {
            app.Start();
            cloud.PointApp();
            // Queued files are written before the restart, so the start-up upload finds them.
            CloudStandIn.WriteFile(Path.Combine(app.Host.DocumentsDirectory, "CrashLogsQueue", "2026", "crash1.txt"), "a crash");
            CloudStandIn.WriteFile(Path.Combine(app.Host.DocumentsDirectory, "DeviceSystemErrors", "error1.xml"), "<error/>");
            AcceptFirstRun();

            app.Restart();
            AtHome();
            // The subfolder under the crash queue (2026) is kept in the uploaded path.
            AppHost.WaitFor(() => File.Exists(cloud.Extra("crash-logs/2026/crash1.txt")) && File.Exists(cloud.Extra("device-system-errors/error1.xml")));
            Assert.Equal("a crash", File.ReadAllText(cloud.Extra("crash-logs/2026/crash1.txt")));
            // After the upload the queued files are deleted from the phone.
            AppHost.WaitFor(() => !File.Exists(Path.Combine(app.Host.DocumentsDirectory, "CrashLogsQueue", "2026", "crash1.txt"))
                && !File.Exists(Path.Combine(app.Host.DocumentsDirectory, "DeviceSystemErrors", "error1.xml")));

            MasterPageViewModel menu = Menu();
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(i => i.Title == ApplicaStrings.Info)));
            // Selecting the Info item shows its view model synchronously, so no wait is needed.
            var info = Assert.IsType<InfoViewModel>(app.ShownViewModel);
            AppHost.Ui(() => info.ExportDiagnostic.Execute(null));
            AppHost.WaitFor(() => Directory.Exists(cloud.Extra("diagnostic-logs")) && Directory.GetFiles(cloud.Extra("diagnostic-logs")).Length == 1);
            AppHost.WaitFor(() => Directory.GetFiles(CommissioningConstants.DiagnosticLogsDir).Length == 0);
        }

        [Fact]
        public void TheBackgroundJobNotifiesAContentUpdate()
        {
            app.Start();
            cloud.PointApp();
            WorkspacePathsProvider package = LocalPackage("1");
            cloud.AddPackage("chiller", Packet(package, 42, "3", "tar", null), ("docs/manual.txt", "the manual"));
            // With auto update Undefined, the background job notifies instead of downloading.
            Container.Resolve<IRegistryService>().TrySetValue("AutoPacketUpdate", AutoUpdatePackageStatus.Undefined);

            app.Restart(settings => settings.BackgroundJobs = true);
            // 2001 is the notification ID the host uses for the content update.
            string notification = Path.Combine(app.Host.NotificationsDirectory, "2001.txt");
            // The host writes the notification's file as it shows it: it is read once written.
            AppHost.WaitFor(() => File.Exists(notification) && File.ReadAllText(notification).Contains(ApplicaStrings.UpdateAvailable));
        }

        [Fact]
        public void TheBackgroundJobDownloadsAContentUpdateWithAutoUpdateOnAndNoDeviceConnected()
        {
            app.Start();
            cloud.PointApp();
            WorkspacePathsProvider package = LocalPackage("1");
            cloud.AddPackage("chiller", Packet(package, 43, "4", "zip", null), ("docs/manual.txt", "the new manual"));
            // With auto update Enabled and no device connected, the job downloads the update
            // instead of notifying.
            Container.Resolve<IRegistryService>().TrySetValue("AutoPacketUpdate", AutoUpdatePackageStatus.Enabled);

            app.Restart(settings => settings.BackgroundJobs = true);
            AppHost.WaitFor(() => ProductManifest.Load(package.ManifestFilePath)?.PackageRevision == "4");
            Assert.Equal("the new manual", File.ReadAllText(Path.Combine(package.VersionFolder, "docs", "manual.txt")));
            // The log line marks the end of the notify job, so the missing notification below is
            // checked only after it could have been written.
            AppHost.WaitFor(() => AndroidHost.HostLog.Lines.Contains("job ContentManagerNotifyUpdate done"));
            Assert.False(File.Exists(Path.Combine(app.Host.NotificationsDirectory, "2001.txt")));
        }

        /// <summary>
        /// A fixed GUID lets the notification's extra and the opened detail be matched to the
        /// seeded item.
        /// </summary>
        private const string NewsId = "5f0c6f4e-2b1d-4c3a-9e8f-7a6b5c4d3e2f";

        /// <summary>
        /// The settings file and registry values exist only after a first start; the restart makes
        /// the app start with them.
        /// </summary>
        private void StartPointedAtTheCloud()
        {
            app.Start();
            cloud.PointApp();
            AcceptFirstRun();
            app.Restart();
            AtHome();
        }

        /// <summary>Waits for the home screen, the connection page, and the end of its delayed appearing.</summary>
        private void AtHome()
        {
            AppHost.WaitFor(() => app.ShownPage is ObvaVex.Commissioning.Mobile.UI.Views.ConnectionView);
            // A fixed wait of 1000 ms, since the delayed appearing exposes no state to poll.
            System.Threading.Thread.Sleep(1000);
        }

        private static void AcceptFirstRun()
        {
            // A EULA version of 1 and a completed first setup skip the first-run screens on the
            // next start.
            var registry = Container.Resolve<IRegistryService>();
            registry.TrySetValue("EulaVersion", 1);
            registry.TrySetValue("FirstSetupStatus", FirstSetupWizardStatus.Completed);
        }

        /// <summary>A package in the phone's content cache at <paramref name="revision"/>.</summary>
        private static WorkspacePathsProvider LocalPackage(string revision)
        {
            // Random OEM and product GUIDs keep each test's package separate inside the shared
            // cloud cache folder.
            var package = new WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };
            package.SetProductPath(Guid.NewGuid(), Guid.NewGuid(), "1.2.0", null);
            new ProductManifest { OemID = package.OemId, ProjectID = package.ProductId, ProjectVersion = "1.2.0", PackageMeaningufulName = "Chiller", PackageRevision = revision }
                .Save(package.ManifestFilePath);
            // The version folder is created empty; updates write into it, and delete must remove
            // it.
            Directory.CreateDirectory(package.VersionFolder);
            return package;
        }

        /// <summary>The packet.json of the cloud's revision of <paramref name="package"/>.</summary>
        private static string Packet(WorkspacePathsProvider package, int id, string revision, string format, string more) =>
            $@"{{ ""packet_revision_id"": {id}, ""revision_code"": ""{revision}"", ""description"": ""Chiller"", ""oem"": ""{package.OemId}"", " +
            $@"""proj"": ""{package.ProductId}"", ""version"": ""1.2.0"", ""machine"": """", ""is_linked_content"": ""false"", ""format"": ""{format}""" +
            (more != null ? ", " + more : "") + " }";

        private Rg.Plugins.Popup.Pages.PopupPage WaitForPopup()
        {
            // Only a popup bound to a message view model counts, so other popups shown meanwhile
            // are ignored.
            AppHost.WaitFor(() => app.Popups.LastOrDefault()?.BindingContext is ShowMessageViewModel);
            return app.Popups.Last();
        }
    }
}
