/*
 * Offers two settings entries, backup and restore, and carries out each one. Backup writes a
 * registry snapshot and a manifest to disk. It then zips them with the cloud cache and database
 * folders into a password-protected .bkp archive, puts one extra byte in front and hands the file
 * to the dialog service to save. Restore reads a chosen .bkp, drops that first byte and extracts
 * it into a staging folder. After checking the manifest it swaps the staged folders and registry
 * in, keeping the old ones under the pre-paths, and then re-applies language and unit settings.
 * The two static Failsave methods roll those pre-path copies back when a restore throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Compression;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Mobile.Services.Contracts;
using ObvaVex.Utils;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class BackupViewModel : BaseMobileNavigableViewModel
    {
        #region Properties
        /// <summary>
        /// Backing field for Settings; the getter creates an empty list on first read, so Settings
        /// never returns null.
        /// </summary>
        private List<SettingsViewModel.SettingAdapter> settings;
        public SettingsViewModel SettingsViewModel { get; set; }

        public List<SettingsViewModel.SettingAdapter> Settings
        {
            get { return settings ?? (settings = new List<SettingsViewModel.SettingAdapter>()); }
            // Goes through SetProperty so bound views are notified of the new list.
            set { SetProperty(ref settings, value); }
        }
        #endregion Properties

        /// <summary>
        /// Set while a restore is running so a second tap on the restore entry returns at once;
        /// cleared when no file is picked or when the restore has shown its result.
        /// </summary>
        private bool alreadyPressed;

        public override void Initialize()
        {
            RefreshSettings();
        }

        /// <summary>
        /// Rolls the registry back to the snapshot that ExecuteRestoreData saves to
        /// RegistryPreFilePath before it replaces the registry. When that file exists it is
        /// deserialized into the settings service, reloaded and deleted. The temporary
        /// RegistryFilePath written during backup is then deleted. Any exception is swallowed so
        /// this can run from a catch block.
        /// </summary>
        public static void FailsaveRegistryData()
        {
            var registryService = new MobileSettingsService();
            try
            {
                if (File.Exists(CommissioningConstants.RegistryPreFilePath))
                {
                    registryService.Serialize(XmlUtils.FromXml<Components.Services.RegistryData>(CommissioningConstants.RegistryPreFilePath));
                    registryService.Load();
                    FileUtils.DeleteSafe(CommissioningConstants.RegistryPreFilePath);
                }

                FileUtils.DeleteSafe(CommissioningConstants.RegistryFilePath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Undoes a partial restore. The compressed-backup folder is emptied outside the try, then
        /// each pre-folder that still exists replaces its live folder; the live one is deleted
        /// first so Directory.Move has no existing target. The staging folder and manifest are
        /// removed last, and errors after the first step are swallowed.
        /// </summary>
        public static void FailsaveBackupAndRestoreData()
        {
            DirectoryUtils.Clear(new DirectoryInfo(CommissioningConstants.BackupCompressedDir), true);
            try
            {
                if (Directory.Exists(CommissioningConstants.CloudCachePreDir))
                {
                    DirectoryUtils.DeleteSafe(CommissioningConstants.CloudCacheDirPath, true);
                    Directory.Move(CommissioningConstants.CloudCachePreDir, CommissioningConstants.CloudCacheDirPath);
                }

                if (Directory.Exists(CommissioningConstants.DatabasesPreDir))
                {
                    DirectoryUtils.DeleteSafe(CommissioningConstants.DatabasesDir, true);
                    Directory.Move(CommissioningConstants.DatabasesPreDir, CommissioningConstants.DatabasesDir);
                }

                DirectoryUtils.DeleteSafe(CommissioningConstants.BackupDir, true);
                FileUtils.DeleteSafe(CommissioningConstants.BackupManifestFilePath);
            }
            catch (Exception)
            {
            }
        }

        #region Private methods

        /// <summary>
        /// Each entry pairs lazily evaluated title and description strings with its handler; the
        /// list is replaced as a whole, then change notifications are raised for all public
        /// properties.
        /// </summary>
        private void RefreshSettings()
        {
            //Data Management.
            var settings = new List<SettingsViewModel.SettingAdapter>
            {
                new SettingsViewModel.SettingAdapter(() => ApplicaStrings.BackupData, () => ApplicaStrings.BackupDataDescription, ExecuteBackupData),
                new SettingsViewModel.SettingAdapter(() => ApplicaStrings.RestoreData, () => ApplicaStrings.RestoreDataDescription, ExecuteRestoreData)
            };

            Settings = settings;
            RefreshAllPublicProperties();
        }

        /// <summary>
        /// Adds the folder only when it exists on disk; an existing but empty folder is still
        /// added.
        /// </summary>
        private void CheckFolder(List<string> paths, string folder)
        {
            if (Directory.Exists(folder))
            {
                paths.Add(folder);
            }
        }

        /// <summary>
        /// Runs as async void from the settings entry. Choosing Cancel on the confirmation returns
        /// before any analytics or file work.
        /// </summary>
        private async void ExecuteBackupData(SettingsViewModel.SettingAdapter adapter)
        {
            IPopupService popupService = IoC.Instance.Resolve<IPopupService>();
            DialogResult result =
                await popupService.ShowMessage(new DialogMessageSettings(ApplicaStrings.BackupDataConfirmMessage, DialogMessageType.Information, DialogButton.OkCancel, null, new[] { ApplicaStrings.Continue, ApplicaStrings.Cancel }));

            if (result == DialogResult.Cancel)
            {
                return;
            }

            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_BackupCreate");
            IFirebasePerformanceService firebasePerf = IoC.Instance.Resolve<IFirebasePerformanceService>();
            firebasePerf?.StartTrace("Perf_BackupCreate");

            //Load zip file.
            string timeStamp = ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString("yy_MM_dd_hh_mm"));
            // The archive name is AppName_Backup_ plus the local time in yy_MM_dd_hh_mm (12-hour
            // clock) with invalid characters removed, so two backups in the same minute share a
            // path.
            string zipFilePath = PathUtils.Combine(CommissioningConstants.BackupCompressedDir, ApplicationConstants.AppName + "_" + "Backup" + "_" + timeStamp + ".bkp");

            // files is the total entry count passed to every compress call for progress; for
            // example, 10 cache files and 5 database files give 17.
            int files = 2; //Registry and manifest files always included in the final ZIP.
            bool isCancelled = false;

            //Check non-empty folders that need to be backed up.
            List<string> backupDirPaths = new List<string>();
            CheckFolder(backupDirPaths, CommissioningConstants.CloudCacheDirPath);
            CheckFolder(backupDirPaths, CommissioningConstants.DatabasesDir);

            foreach(string path in backupDirPaths)
            {
                // Counts files in all subdirectories, matching what CompressFolder adds for the
                // folder.
                files += Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Length;
            }

            // The registry snapshot, the archive password and the restore all go through this
            // MobileSettingsService cast of RegistryService.
            MobileSettingsService registryService = RegistryService as MobileSettingsService;
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            LoadingOperation operation = new LoadingOperation($"{ApplicaStrings.Compressing}, {ApplicaStrings.PleaseWait}", ApplicaStrings.Upload)
            {
                Cancelable = true
            };

            // Cancelling from the loading UI cancels the token, which only the folder compression
            // receives. It also sets isCancelled so the archive is not offered for saving at the
            // end.
            EventHandler cancelledHandler = (sender, e) =>
            {
                tokenSource.Cancel();
                operation.Title = ApplicaStrings.Cancellation;
                operation.IsCanceled = true;
                isCancelled = true;
            };

            operation.Cancelled += cancelledHandler;

            // The delegate returns an empty string on success and the failure text otherwise; any
            // non-blank result is treated as an error below.
            string result1 = await LoadingService.ExecuteOperationAsync(operation, () =>
            {
                try
                {
                    //Save registry file.
                    XmlUtils.ToXml(registryService.Deserialize()).Save(CommissioningConstants.RegistryFilePath);
                    System.IO.File.WriteAllLines(CommissioningConstants.BackupManifestFilePath, IoC.Instance.Resolve<IInfoService>().GetBackupInfo());

                    // The archive is encrypted with the registry key chain as password;
                    // ExecuteRestoreData extracts with the same value, so the two must match.
                    using (ZipOutputStream zipOutput = new ZipOutputStream(File.Create(zipFilePath)))
                    {
                        //Password for encryption.
                        zipOutput.Password = registryService.GetRegistryKeyChain();

                        //Subscribe to the progress.
                        ZipUtils.Progress += (s, e) =>
                        {
                            // ZipUtils.Progress is static, so this handler stays attached until
                            // ResetProgressSubscriptions runs after the archive is closed.
                            operation?.UpdateProgress(e.UploadedEntries, e.TotalEntries);
                        };

                        // Registry and manifest are added first and each is deleted from disk
                        // right after, then each existing folder is added.
                        ZipUtils.CompressFile(zipOutput, CommissioningConstants.RegistryFilePath, 128, files);
                        FileUtils.DeleteSafe(CommissioningConstants.RegistryFilePath); //Compressed so we don't need it anymore.
                        ZipUtils.CompressFile(zipOutput, CommissioningConstants.BackupManifestFilePath, 128, files);
                        FileUtils.DeleteSafe(CommissioningConstants.BackupManifestFilePath); //Compressed so we don't need it anymore.

                        foreach(string path in backupDirPaths)
                        {
                            ZipUtils.CompressFolder(path, zipOutput, 128, files, token);
                        }

                        // Finish writes the ZIP central directory before the stream is closed.
                        zipOutput.Finish();
                        zipOutput.Close();
                    }

                    ZipUtils.ResetProgressSubscriptions(); //UnSuscribe to the progress.
                    return string.Empty;
                }
                catch (Exception)
                {
                    firebasePerf?.StopTrace();
                    return ApplicaStrings.BackupFailed;
                }
                finally
                {
                    // The handler is detached whether compression succeeded or threw.
                    operation.Cancelled -= cancelledHandler;
                }
            });

            // On failure the error is shown and the method returns before the prefix step and the
            // save.
            if (!string.IsNullOrWhiteSpace(result1))
            {
                DialogService.ShowMessage(new DialogMessageSettings(result1, DialogMessageType.Error));
                return;
            }

            //Add a "_" in front for HuaWei devices
            using (FileStream fs = File.Open(zipFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // The whole archive is read as text in code page 1252, one '_' is inserted at the
                // front and the result is written back, so the file ends up one byte longer than
                // the ZIP. ExecuteRestoreData removes exactly one leading byte to recover it.
                StreamReader sr = new StreamReader(fs, Encoding.GetEncoding(1252));
                using (StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding(1252)))
                {
                    string fileContent = sr.ReadToEnd();
                    fileContent = fileContent.Insert(0, "_");
                    // Truncating after ReadToEnd also moves the stream position back to 0, so the
                    // writer starts at the beginning of the file.
                    fs.SetLength(0);
                    await sw.WriteAsync(fileContent);
                }
            }

            firebasePerf?.StopTrace();

            if (!isCancelled) //If operation is canceled the file is not saved.
            {
                await ((MobileDialogService)DialogService).SaveFile(zipFilePath);
            }
        }

        /// <summary>
        /// Runs as async void. The confirmation, extraction, checks and swap all run inside one
        /// loading operation that yields a message, title and dialog type. The follow-up settings
        /// work and the final dialog run after it on every outcome.
        /// </summary>
        private async void ExecuteRestoreData(SettingsViewModel.SettingAdapter adapter)
        {
            if (alreadyPressed)
            {
                return;
            }

            alreadyPressed = true;

            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_RestoreBackup");
            IFirebasePerformanceService firebasePerf = IoC.Instance.Resolve<IFirebasePerformanceService>();
            firebasePerf?.StartTrace("Perf_RestoreBackup");

            MobileSettingsService registryService = RegistryService as MobileSettingsService;
            // Captured before browsing; it picks the confirmation text and decides whether the
            // workspace is closed before files are replaced.
            bool isConnected = MobileWorkspace.Current.ConnectionType != ConnectionType.NONE;
            string confirmMessageConnected = ApplicaStrings.RestoreDataConfirmMessage + ApplicaStrings.RestoreDataConfirmMessage2;

            //Allow event dialogBrowse to execute Popup events without block the view.
            await Task.Delay(500);

            // BrowseFile returns a tuple whose first item is the chosen stream; a null stream
            // means nothing was picked, which stops the trace and clears the flag.
            var browseSettings = await (DialogService as IMobileDialogService)?.BrowseFile(ApplicaStrings.Import, null, "*.bkp");
            Stream stream = browseSettings.Item1;
            if (stream is null)
            {
                firebasePerf?.StopTrace();
                alreadyPressed = false; return;
            }

            LoadingOperation operation = new LoadingOperation($"{ApplicaStrings.Uncompressing}, {ApplicaStrings.PleaseWait}", ApplicaStrings.Upload);
            (Func<string> msg, Func<string> tit, DialogMessageType type) = await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    //Save Constant Settings.
                    var constSettings = RegistryKeys.NoBackup.Select(key => !(registryService.TryGetValue<string>(key, out var value) && true) ? (key, null) : (key, value)).ToList();
                    Directory.CreateDirectory(CommissioningConstants.BackupDir);
                    // The confirmation is shown inside the loading operation; answering No returns
                    // the aborted message with an empty title before any live data changes.
                    if (await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings((isConnected) ? confirmMessageConnected : ApplicaStrings.RestoreDataConfirmMessage, DialogMessageType.Information, DialogButton.YesNo,
                            null)) == DialogResult.No)
                    {
                        return (() => ApplicaStrings.RestoreDataAborted, () => string.Empty, DialogMessageType.Information);
                    }

                    if (isConnected)
                    {
                        await MobileWorkspace.Current.Close(false);
                    }

                    operation.Message = ApplicaStrings.ExtractingFile;

                    //Subscribe to the progress.
                    ZipUtils.Progress += (s, e) =>
                    {
                        operation?.UpdateProgress(e.UploadedEntries, e.TotalEntries);
                    };

                    //Eliminate first "_" in stream for HuaWei devices.
                    var list_bytes = stream.ReadAllBytes().ToList();
                    // Drops the '_' byte that ExecuteBackupData puts in front; any .bkp without it
                    // loses a real first byte instead.
                    list_bytes.RemoveAt(0);
                    stream = new MemoryStream(list_bytes.ToArray());

                    //Extract the ZIP file in the backup folder.
                    ZipExtract zipExtractResult = ZipUtils.ExtractZipFile(stream, CommissioningConstants.BackupDir, CancellationToken.None,
                        null, registryService.GetRegistryKeyChain());

                    (Func<string> msg, Func<string> tit, DialogMessageType type) result = (() => zipExtractResult.Error ?? ApplicaStrings.BackupIncompatible, () => ApplicaStrings.Error, DialogMessageType.Error);
                    // The result defaults to an error using the extraction error text or
                    // BackupIncompatible; the swap below runs only when extraction reports success
                    // with no error.
                    if (zipExtractResult != null && string.IsNullOrWhiteSpace(zipExtractResult.Error) && zipExtractResult.Success)
                    {
                        // Entries of the manifest's unnamed section are read by position: index 2
                        // as application name and index 0 as version.
                        var backupStatus = new INIFile(PathUtils.Combine(CommissioningConstants.BackupDir, "Manifest.ini"));

                        var backupApplica = ((List<Tuple<string, string>>)backupStatus.Source[""])[2].Item2;
                        var backupAppVer = ((List<Tuple<string, string>>)backupStatus.Source[""])[0].Item2;

                        // On a mismatch the staging folder is deleted and the method returns
                        // before any live folder or registry is touched.
                        if (!backupApplica.Equals(ApplicationConstants.AppName) || !Convert.ToInt32(backupAppVer).IsBetween(1, 1))
                        {
                            DirectoryUtils.DeleteSafe(CommissioningConstants.BackupDir, true);
                            return (() => ApplicaStrings.BackupIncompatible, () => ApplicaStrings.Error, DialogMessageType.Error);
                        }

                        // Live folders are moved to the pre-paths, and the current registry is
                        // saved to RegistryPreFilePath below. These copies are what the Failsave
                        // methods restore if a later step throws, and they are deleted only after
                        // the new data is in place.
                        if (Directory.Exists(CommissioningConstants.CloudCacheDirPath))
                        {
                            Directory.Move(CommissioningConstants.CloudCacheDirPath, CommissioningConstants.CloudCachePreDir);
                        }

                        if (Directory.Exists(CommissioningConstants.DatabasesDir))
                        {
                            // The SQL connection is closed before its folder moves and reopened
                            // once the backup databases are copied in.
                            await (IoC.Instance.Resolve<ILogsDbService>()).CloseSQLConnection();
                            Directory.Move(CommissioningConstants.DatabasesDir, CommissioningConstants.DatabasesPreDir);
                        }

                        XmlUtils.ToXml(registryService.Deserialize()).Save(CommissioningConstants.RegistryPreFilePath); //Backup registryService.

                        // The cache folder is moved out of staging while the databases are copied;
                        // the staging folder is deleted afterwards either way.
                        DirectoryUtils.MoveSafe(PathUtils.Combine(CommissioningConstants.BackupDir, "CloudCache"), CommissioningConstants.CloudCacheDirPath);
                        DirectoryUtils.CopyTo(PathUtils.Combine(CommissioningConstants.BackupDir, "Databases"), CommissioningConstants.DatabasesDir);

                        (IoC.Instance.Resolve<ILogsDbService>()).OpenSQLConnection();

                        // The backup's registry is loaded first, then the NoBackup values captured
                        // earlier overwrite their keys.
                        registryService.Serialize(XmlUtils.FromXml<Components.Services.RegistryData>(PathUtils.Combine(CommissioningConstants.BackupDir, "Registry.xml")));
                        registryService.Load();

                        //Restore Constant Settings.
                        constSettings.ForEach(pair => registryService.TrySetValue(pair.Item1, pair.Item2));

                        //Delete backups.
                        File.Delete(CommissioningConstants.RegistryPreFilePath);
                        DirectoryUtils.DeleteSafe(CommissioningConstants.CloudCachePreDir, true);
                        DirectoryUtils.DeleteSafe(CommissioningConstants.DatabasesPreDir, true);

                        result = (() => ApplicaStrings.RestoreDataSucceded, () => ApplicaStrings.Info, DialogMessageType.Information);
                    }

                    // Staging is removed on both the success path and the failed-extraction path.
                    DirectoryUtils.DeleteSafe(CommissioningConstants.BackupDir, true);
                    ZipUtils.ResetProgressSubscriptions(); //UnSuscribe to the progress.
                    return result;
                }
                catch (Exception)
                {
                    // Any exception rolls back both the registry and the folders from their
                    // pre-path copies.
                    firebasePerf?.StopTrace();
                    FailsaveRegistryData();
                    FailsaveBackupAndRestoreData();
                    return (() => ApplicaStrings.RestoreDataFailed, () => ApplicaStrings.Error, DialogMessageType.Error);
                }
            });

            var langService = IoC.Instance.Resolve<LanguageService>();
            RegistryService.TryGetValue("ApplicationLanguage", out string current, default);
            // The stored ApplicationLanguage is looked up in ManagedLanguagesKeys; a missing or
            // unknown value falls back to index 0.
            int index = langService.ManagedLanguagesKeys.IndexOf(current ?? string.Empty);
            if (index < 0) index = 0;
            string language = langService.ManagedLanguagesValues[index];
            SettingsViewModel.SetLanguageInternal(language, langService);
            RegistryService.TryGetValue<string>("ContentUoM", out string savedUoM);
            // A stored ContentUoM of "NO" triggers a unit-of-measure change notification.
            if ("NO".Equals(savedUoM)) await MobileWorkspace.Current.NotifyUoMChange();

            // FirstOrDefault yields a pair with Value false when no period has Interval 4, so the
            // check is skipped; otherwise a stored period of 4 is changed to 3.
            if (ApplicationConstants.LogDownloadPeriods.FirstOrDefault(kv => kv.Key.Interval == 4).Value)
            {
                RegistryService.TryGetValue("LogMgmtDownloadPeriod", out int period);
                if (period == 4)
                {
                    RegistryService.TrySetValue("LogMgmtDownloadPeriod", 3);
                }
            }
            // The settings entries are rebuilt, then the trace is stopped and the result from the
            // operation is shown.
            RefreshSettings();

            firebasePerf?.StopTrace();
            this.DialogService.ShowMessage(new DialogMessageSettings(msg, tit, type));
            alreadyPressed = false;
        }

        #endregion Private methods
    }
}
