/*
 * These tests drive the app's screens without a device: each test starts a fresh AppHost and
 * reaches the app's services through the IoC container. A test opens a screen through its view
 * model and acts on it on the UI thread through AppHost.Ui. It answers the dialogs that follow by
 * pressing buttons on the popups listed in app.Popups. The app works asynchronously, so results in
 * view models, the registry and files on disk are polled with WaitFor rather than read at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using Container = ObvaVex.IoC.Instance;

namespace ObvaVex.Tests.App
{
    /// <summary>
    /// The app's screens that need no device, each through its view model as the app builds it; dialogs are answered
    /// through their popups, as the user would.
    /// </summary>
    [Collection("IoC")]
    public class AppScreensTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so every test gets its own host, and Dispose stops
        /// that host before the next test runs.
        /// </summary>
        private readonly AppHost app = new AppHost();

        public void Dispose() => app.Dispose();

        [Fact]
        public void MenuWithoutADeviceListsItsScreensAndOpensTheChosenOne()
        {
            app.Start();
            MasterPageViewModel menu = Menu();

            // Without a connected device the menu holds exactly these four entries, in this order.
            Assert.Equal(new[] { ApplicaStrings.Connect, ApplicaStrings.PacketsManager, ApplicaStrings.Settings, ApplicaStrings.Info },
                menu.MasterPageItems.Select(item => item.Title));
            // The selection runs on the UI thread; WaitForShown then blocks until the settings
            // screen's view model is the one shown.
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.Settings)));
            app.WaitForShown<SettingsViewModel>();
        }

        [Fact]
        public void LanguageChosenInSettingsIsKeptAndApplied()
        {
            // Starting in Italian makes the shown language differ from English, so the later
            // assertion proves that the choice took effect.
            app.Start(settings => settings.Language = "it-IT");
            var languages = Container.Resolve<LanguageService>();
            // The service keeps keys and display names in parallel arrays, so the index of "en-US"
            // among the keys gives its display name.
            string english = languages.ManagedLanguagesValues[Array.IndexOf(languages.ManagedLanguagesKeys, "en-US")];
            SettingsViewModel settings = OpenSettings();

            SettingsViewModel.SettingAdapter language = settings.ApplicaSettings.Single(s => s.Name == ApplicaStrings.Language);
            Assert.NotEqual(english, language.Value);
            language.OnClick(language);
            app.Choose(english);

            // The registry write happens after the choice returns, so the probe returns null,
            // which keeps WaitFor polling, until the key is readable.
            Assert.Equal("en-US", WaitFor(() => Container.Resolve<IRegistryService>().TryGetValue("ApplicationLanguage", out string key) ? key : null));
            Assert.Equal("en-US", CultureInfo.DefaultThreadCurrentUICulture.Name);
            Assert.Equal(english, language.Value);
        }

        [Fact]
        public void BackupThenRestoreBringsBackTheSettingsAndTheContentCache()
        {
            app.Start();
            var registry = Container.Resolve<IRegistryService>();
            // The value 3 is stored before the backup and changed to 1 after it, so reading 3 back
            // proves that the restore replaced the registry.
            registry.TrySetValue("ParametersListMaxDigits", 3);
            string cached = Path.Combine(CommissioningConstants.CloudCacheDir, "packet.txt");
            File.WriteAllText(cached, "content");
            BackupViewModel backup = OpenBackup();

            // Settings[0] starts a backup and Settings[1] a restore; each first asks for
            // confirmation, which is answered with the positive button.
            AppHost.Ui(() => backup.Settings[0].OnClick(backup.Settings[0]));
            Press(ShownMessage(), positive: true);
            string shared = Path.Combine(app.DataDirectory, "Shared");
            // The backup lands as a .bkp file in the Shared folder of the data directory, which
            // may not exist until the backup finishes.
            string file = WaitFor(() => Directory.Exists(shared) ? Directory.GetFiles(shared, "*.bkp").FirstOrDefault() : null);

            registry.TrySetValue("ParametersListMaxDigits", 1);
            File.Delete(cached);
            // The host's file picker returns this path, so the restore reads the backup just made.
            app.Host.Settings.PickFile = file;
            AppHost.Ui(() => backup.Settings[1].OnClick(backup.Settings[1]));
            Press(ShownMessage(), positive: true);
            // After the confirmation, a second message reports how the restore ended.
            ShowMessageViewModel done = ShownMessage();
            Assert.Equal(ApplicaStrings.RestoreDataSucceded, done.Message);
            Press(done, positive: true);

            Assert.True(registry.TryGetValue("ParametersListMaxDigits", out int digits) && digits == 3);
            Assert.Equal("content", File.ReadAllText(cached));

            // Restored on a phone with no content cache folder: there is nothing to set aside.
            Directory.Delete(CommissioningConstants.CloudCacheDirPath, true);
            // Restoring again with the cache folder removed must still succeed and recreate the
            // cached file from the backup.
            AppHost.Ui(() => backup.Settings[1].OnClick(backup.Settings[1]));
            Press(ShownMessage(), positive: true);
            done = ShownMessage();
            Assert.Equal(ApplicaStrings.RestoreDataSucceded, done.Message);
            Press(done, positive: true);
            Assert.Equal("content", File.ReadAllText(cached));
        }

        [Fact]
        public void RestoringAFileThatIsNoBackupLeavesTheDataAsItWas()
        {
            app.Start();
            string cached = Path.Combine(CommissioningConstants.CloudCacheDir, "packet.txt");
            File.WriteAllText(cached, "content");
            string file = Path.Combine(app.DataDirectory, "other.bkp");
            // The .bkp extension makes the file a candidate, but its content does not form a
            // backup.
            File.WriteAllText(file, "_not a backup");
            app.Host.Settings.PickFile = file;
            BackupViewModel backup = OpenBackup();

            AppHost.Ui(() => backup.Settings[1].OnClick(backup.Settings[1]));
            Press(ShownMessage(), positive: true);
            ShowMessageViewModel failed = ShownMessage();
            // The failure is reported as an error message, not as success.
            Assert.Equal((ApplicaStrings.Error, DialogMessageType.Error), (failed.Title, failed.DialogSettings.Type));
            Press(failed, positive: true);

            Assert.Equal("content", File.ReadAllText(cached));
            // The data is left unchanged, and no BackupDir folder is left behind.
            Assert.False(Directory.Exists(CommissioningConstants.BackupDir));
        }

        [Fact]
        public void AnOperationThatEndsBeforeItsProgressShowsLeavesNoPopupOverTheNextMessage()
        {
            app.Start();
            var loading = Container.Resolve<ILoadingService>();
            var dialogs = Container.Resolve<IDialogService>();

            // The UI thread is busy while an operation started off it runs and ends: its progress is shown only afterwards.
            var busy = new ManualResetEventSlim();
            // Posting a blocking wait keeps the UI thread busy, so the operation runs on the
            // thread pool and must end within 10 seconds before its progress popup can be shown.
            AndroidHost.Forms.HostMainThread.Post(busy.Wait);
            Assert.True(Task.Run(() => loading.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1), () => { })).Wait(10000));
            busy.Set();
            // The message is requested only after the UI thread is released, so it queues behind
            // any late progress popup.
            Task.Run(() => dialogs.ShowMessage(new DialogMessageSettings("Done", DialogMessageType.Information)));

            ShowMessageViewModel shown = ShownMessage();
            Assert.Equal("Done", shown.Message);
            // The late progress popup must not remain open under the message.
            Assert.DoesNotContain(app.Popups, p => p.BindingContext is ProgressDialogViewModel);
            Press(shown, positive: true);
        }

        [Fact]
        public void PacketsManagerListsTheLocalPackagesAndDeletesOne()
        {
            app.Start();
            // This builds the package paths under the content cache with random OEM and product
            // ids and version 1.2.0, then writes only a manifest there.
            var package = new WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };
            package.SetProductPath(Guid.NewGuid(), Guid.NewGuid(), "1.2.0", null);
            new ProductManifest { PackageMeaningufulName = "Chiller", PackageRevision = "7" }.Save(package.ManifestFilePath);

            MasterPageViewModel menu = Menu();
            AppHost.Ui(() => menu.SelectedPageItem(menu.MasterPageItems.Single(item => item.Title == ApplicaStrings.PacketsManager)));
            var packets = app.WaitForShown<PacketsManagerViewModel>();
            ManifestPackageAdapter listed = WaitFor(() => packets.PackageList.SingleOrDefault());
            // The listed title comes from the manifest's name, and revision "7" is shown as "r.7".
            Assert.Equal(("Chiller", "r.7"), (listed.Title, listed.RevisionMessage));

            // This runs the Delete action from the item's menu, the same way the user would.
            listed.GetMenuActions(listed)[ApplicaStrings.Delete](listed);
            Press(ShownMessage(), positive: true);
            // The probe returns the view model once the list is empty, because WaitFor needs a
            // non-null value to stop.
            WaitFor(() => packets.PackageList.Count == 0 ? packets : null);
            Assert.False(Directory.Exists(package.VersionFolder));
        }

        [Fact]
        public void LogSettingsKeepOnlyTheValidDefaultMails()
        {
            app.Start();
            OpenSettings().ApplicaSettings.Single(s => s.Name == ApplicaStrings.LogFeatureManagement).OnClick(null);
            var logs = Assert.IsType<LogSettingsViewModel>(app.ShownViewModel);
            LogSettingsViewModel.LogAdapter mail = logs.LogSettings.Single(s => s.Title == ApplicaStrings.LogFeatureDefaultReceiverMail);

            // OnClick waits for the input dialog's answer, so it runs on the thread pool while the
            // test fills in the popup.
            Task click = Task.Run(() => mail.OnClick(mail));
            PopupPage input = WaitFor(() => app.Popups.LastOrDefault(p => p.BindingContext is RequestInputDialogViewModel));
            // The entry's text is set on the UI thread, because it belongs to the popup's view
            // tree.
            AppHost.Ui(() => AppHost.Descendants(input).OfType<Entry>().Single().Text = "ann@example.com,not a mail,bob@example.com");
            app.Press(input, ApplicaStrings.Ok);
            WaitFor(() => click.IsCompleted ? click : null);

            Assert.Equal("ann@example.com,bob@example.com", LogSettingsViewModel.GetDefaultMails());
            Assert.Equal("ann@example.com ...", mail.Description);
        }

        [Fact]
        public void ShareListsTheSavedConfigurationsAndMailsOneToTheDefaultReceiver()
        {
            app.Start();
            Container.Resolve<IRegistryService>().TrySetValue("LogExportDefaultMail", "ann@example.com");
            // The configuration is saved under a folder named by two joined GUIDs, then a "v1.4"
            // version folder; the listed version is expected as "1.4".
            string saved = Path.Combine(CommissioningConstants.PersonalDir, Guid.NewGuid() + "-" + Guid.NewGuid(), "v1.4", "configurations", "night.stconfiguration");
            Directory.CreateDirectory(Path.GetDirectoryName(saved));
            new ConfigurationData { Name = "Night" }.Save(saved);

            var share = Container.Resolve<ShareConfigurationViewModel>();
            share.Appear();
            ShareConfigurationViewModel.ShareConfigAdapter listed = Assert.Single(share.ConfigurationsGroup);
            Assert.Equal(("Night", "1.4"), (listed.Name, listed.Version));

            Task sharing = share.ExecuteShare(listed.Name, listed.Path);
            PopupPage export = WaitFor(() => app.Popups.LastOrDefault(p => p.BindingContext is ExportDialogViewModel));
            app.Press(export, ApplicaStrings.Ok);
            WaitFor(() => sharing.IsCompleted ? sharing : null);

            // The share writes one draft folder under Mail, which holds the attachment and a
            // message addressed to the default receiver.
            string draft = Assert.Single(Directory.GetDirectories(Path.Combine(app.DataDirectory, "Mail")));
            Assert.True(File.Exists(Path.Combine(draft, "night.stconfiguration")));
            Assert.Contains("To: ann@example.com", File.ReadAllLines(Path.Combine(draft, "message.eml")));
        }

        /// <summary>
        /// The navigator is a FlyoutPage, and its flyout is bound to the side menu's view model.
        /// </summary>
        private static MasterPageViewModel Menu() => (MasterPageViewModel)((FlyoutPage)Container.Resolve<IMobileNavigator>()).Flyout.BindingContext;

        /// <summary>Opens the settings as the menu does and waits for their list.</summary>
        private SettingsViewModel OpenSettings()
        {
            // The settings screen is opened through the same factory the menu uses, rather than
            // through the menu itself.
            MasterPageViewModel.SettingsPageViewModelFactory().Appear();
            // A loading operation's progress popup may still cover it for a moment.
            var settings = WaitFor(() => app.ShownViewModel as SettingsViewModel);
            // A null list or an empty one both count as not yet loaded.
            WaitFor(() => settings.ApplicaSettings?.Count > 0 ? settings.ApplicaSettings : null);
            return settings;
        }

        /// <summary>Opens the backup screen from the settings, as the user does.</summary>
        private BackupViewModel OpenBackup()
        {
            // The backup screen must be the one shown right after the click; only its settings
            // list is waited for.
            OpenSettings().ApplicaSettings.Single(s => s.Name == ApplicaStrings.BackupSettingTitle).OnClick(null);
            var backup = Assert.IsType<BackupViewModel>(app.ShownViewModel);
            return WaitFor(() => backup.Settings.Count > 0 ? backup : null);
        }

        /// <summary>
        /// Only the newest popup is checked, so a message covered by another popup is not taken.
        /// </summary>
        private ShowMessageViewModel ShownMessage() =>
            WaitFor(() => app.Popups.LastOrDefault()?.BindingContext as ShowMessageViewModel);

        /// <summary>Presses a button of a message popup.</summary>
        private void Press(ShowMessageViewModel message, bool positive) =>
            app.Press(app.Popups.Last(p => p.BindingContext == message), positive ? message.PositiveButtonText : message.NegativeButtonText);

        /// <summary>
        /// This polls up to 200 times at 50 ms intervals, about 10 seconds in all, and then throws
        /// TimeoutException; the class constraint lets null mean "not yet".
        /// </summary>
        private static T WaitFor<T>(Func<T> probe) where T : class
        {
            for (int i = 0; i < 200; i++)
            {
                T value = probe();
                if (value != null)
                    return value;
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }
    }
}
