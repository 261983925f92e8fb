/*
 * Gives a settings-style menu for moving the local cloud cache folder between the device and
 * either a remote content store or user-picked storage, and also defines a small
 * list-and-selection view model. Each menu row runs a handler that does its work inside
 * LoadingService.ExecuteOperationAsync. That work returns a (message, title, type) tuple, which
 * the handler then shows through DialogService. Upload and local export both zip the cache folder
 * to the single path in zipFilePath, after checking that it is not empty or too large. Download
 * and local import replace the cache folder with the contents of an archive. Upload and download
 * start a performance trace once connected, and stop it or send it on each way out of their work.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions;
using ObvaVex.Compression;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using ObvaVex.IoC;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using static ObvaVex.Commissioning.Resources.CommissioningStrings;
using static ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings;
using ObvaVex.Mobile.Contracts;
using Environment = System.Environment;
using ApplicationSettings = ObvaVex.Commissioning.Mobile.Utils.ApplicationSettings;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SyncPacketsViewModel : BaseMobileNavigableViewModel
    {
        #region Private Fields

        /// <summary>
        /// 500 × 1024 × 1024 bytes. Upload and export refuse a cache folder whose size is strictly
        /// greater than this, so a folder of exactly 524288000 bytes still passes.
        /// </summary>
        const long maxSize = 524288000; // 500 MB max
        /// <summary>
        /// Upload, export and download all write to this one archive path; import reads from a
        /// picked stream instead and never uses it.
        /// </summary>
        string zipFilePath = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "CloudCache.zip");

        #endregion

        #region Public Properties

        /// <summary>
        /// Rows are added in display order; rows built with no handler carry only a title and split
        /// the Export group from the Import group.
        /// </summary>
        public IList<SettingsViewModel.SettingAdapter> Settings { get; } = new ObservableCollection<SettingsViewModel.SettingAdapter>();

        #endregion

        #region Constructor

        public SyncPacketsViewModel()
        {       
            Settings.Add(new SettingsViewModel.SettingAdapter(()=> ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Export, string.Empty, null, false, true));
            Settings.Add(new SettingsViewModel.SettingAdapter(()=> ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Cloud, string.Empty, ExecuteUploadPackets));
            Settings.Add(new SettingsViewModel.SettingAdapter(()=> ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.UserStorage, string.Empty, ExecuteExportApplication));

            // The Import rows, which overwrite the cache folder, are added only if the device type
            // is NONE when the view model is built; the list is not rebuilt if that changes later.
            if (MobileWorkspace.Current.ConnectedDeviceType == DeviceType.NONE)
            {
                Settings.Add(new SettingsViewModel.SettingAdapter(()=> ObvaVex.Commissioning.Resources.CommissioningStrings.Import, string.Empty, null, false, true));
                Settings.Add(new SettingsViewModel.SettingAdapter(()=> ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Cloud, string.Empty, ExecuteDownloadPackets));
                Settings.Add(new SettingsViewModel.SettingAdapter(()=> ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.UserStorage, string.Empty, ExecuteImportFromLocal));
            }
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Runs as an async void row handler. The lambda turns every outcome into a tuple, so the
        /// final dialog shows success, an error or a missing-connection notice.
        /// </summary>
        async void ExecuteUploadPackets(SettingsViewModel.SettingAdapter adapter)
        {
            // The lambda below updates this operation's Message, progress and Indeterminate flag
            // as the steps advance.
            LoadingOperation operation = new LoadingOperation($"{Resources.ApplicaStrings.Compressing}, {Resources.ApplicaStrings.PleaseWait}", Resources.ApplicaStrings.Upload, 0, -1);
            (string message, string title, DialogMessageType type) = await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
           
                // Without a connection, nothing is zipped, logged or traced, and control falls
                // through to the connection message at the end.
                if (await PlatformService.IsConnectedAsync())
                {
                    //Log cloud cache upload session
                    ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_CloudcacheUpload");

                    //Start Performance custom TRACE
                    RegistryService.TryGetValue<string>("ContentTenant", out var contentTenant);
                    // Tenant and user together name the per-user remote folder in the destination
                    // path built below.
                    RegistryService.TryGetValue<string>("ContentUser", out var contentUser);

                    var firebasePerf = ObvaVex.IoC.Instance.Resolve<CloudServices.Extensions.Contracts.IFirebasePerformanceService>();
                    // The trace covers compression plus upload; each error return below stops it,
                    // and success sends it together with a size value.
                    firebasePerf?.StartTrace("Perf_CloudCacheCompress");
                    try
                    {
                        //Check existing Zip and delete it
                        FileUtils.DeleteSafe(zipFilePath);

                        //Check Cache Dir is not Empty 
                        if (Directory.GetDirectories(CommissioningConstants.CloudCacheDir)?.Length == 0)
                        {
                            firebasePerf?.StopTrace();
                            return (CloudCacheEmpty, ApplicaStrings.Error, DialogMessageType.Error);
                        }

                        //Check max size
                        if (ApplicationUtils.DirectorySize(new DirectoryInfo(CommissioningConstants.CloudCacheDir)) > maxSize)
                        {
                            firebasePerf?.StopTrace();
                            return (CloudCacheTooBig, ApplicaStrings.Error, DialogMessageType.Error);
                        }

                        //Create Zip file
                        try
                        {
                            // File.Create truncates any file still at this path. The
                            // ZipOutputStream owns the file stream, so disposing it also closes
                            // the file.
                            using var zipStream = new ZipOutputStream(File.Create(zipFilePath));
                            {
                                ZipUtils.CompressFolder(CommissioningConstants.CloudCacheDir, zipStream, 0, 0, CancellationToken.None);
                                // Finish writes the archive's central directory; an archive closed
                                // without it cannot be opened for reading.
                                zipStream.Finish();
                                zipStream.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            //StopFirebaseTrace
                            firebasePerf?.StopTrace();

                            //Send error with exception
                            return ($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", ApplicaStrings.Error, DialogMessageType.Error);
                        }
                        // Catches a compression step that returned without throwing but still left
                        // no file behind.
                        if (!System.IO.File.Exists(zipFilePath))
                        {
                            //StopFirebaseTrace
                            firebasePerf?.StopTrace();

                            return (ErrorCreateZipFile, ApplicaStrings.Error, DialogMessageType.Error);
                        }

                        //Upload Zip file to Cloud
                        operation.Message = ApplicaStrings.PleaseWait;

                        string filePath = zipFilePath;
                        // Example: tenant T1 and user U1 give
                        // personal/<AppName>/T1-U1/CloudCache.zip. Download reads this same path,
                        // so the two formats must stay identical.
                        string destinationFileName = $"personal/{ApplicationConstants.AppName}/{contentTenant}-{contentUser}/CloudCache.zip";
                        // The configured tenant takes priority; the API's public tenant is used
                        // only when that setting is null.
                        string publicTenant = ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT();

                        // Each (p, t) progress report is forwarded to the loading overlay, and the
                        // response is disposed when the block ends.
                        using (var response = await ContentManagerApi.ExtraUpload(filePath, destinationFileName, publicTenant, (p, t) => operation.UpdateProgress(p, t), firebasePerf))
                        {
                            // Once the transfer call returns, the overlay switches to
                            // indeterminate while the status is checked.
                            operation.Indeterminate = true;
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                // The size sent with the trace is measured on the cache folder
                                // after upload, not on the zip file.
                                firebasePerf?.SendTrace(new[] { "pribero_CloudCacheCompress_size" }, new[] { ApplicationUtils.DirectorySize(new DirectoryInfo(CommissioningConstants.CloudCacheDir)).ToString() });

                                return (UploadFileSucceded, Info, DialogMessageType.Success);
                            }
                            else
                            {
                                firebasePerf?.StopTrace();

                                // The server's reason phrase is preferred, and the generic upload
                                // error is used only when that phrase is null.
                                return (response.ReasonPhrase ?? ErrorUploadZipFile, ApplicaStrings.Error, DialogMessageType.Error);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures from deleting the old zip, reading the folder,
                        // measuring its size or uploading, and returns them as an error tuple
                        // after stopping the trace.
                        firebasePerf?.StopTrace();
                        return ($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", ApplicaStrings.Error, DialogMessageType.Error);
                    }
                }
               
                // Reached only when the connectivity check fails; the title is left empty.
                return (PleaseCheckYourInternetConnection, string.Empty, DialogMessageType.Error);
            });

            // Shown after the loading operation finishes, whatever the outcome.
            DialogService.ShowMessage(new DialogMessageSettings(message, title, type));
        }

        /// <summary>
        /// Fetches the archive from the same tenant-user path that upload writes, tests it, and
        /// then replaces the cache folder with its contents.
        /// </summary>
        async void ExecuteDownloadPackets(SettingsViewModel.SettingAdapter adapter)
        {
            LoadingOperation operation = new LoadingOperation($"{Resources.ApplicaStrings.RetrievingInformations}, {Resources.ApplicaStrings.PleaseWait}", Resources.ApplicaStrings.Download, 0, -1);

            (string message, string title, DialogMessageType type) = await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                if (await PlatformService.IsConnectedAsync())
                {
                    //Log cloud cache download session
                    ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_CloudcacheDownload");

                    //Start Performance custom TRACE
                    RegistryService.TryGetValue<string>("ContentTenant", out var contentTenant);
                    RegistryService.TryGetValue<string>("ContentUser", out var contentUser);

                    var firebasePerf = ObvaVex.IoC.Instance.Resolve<CloudServices.Extensions.Contracts.IFirebasePerformanceService>();
                    firebasePerf?.StartTrace("Perf_CloudCacheDecompress");

                    // The finally block below deletes the local archive on every path out of this
                    // try, whether it succeeds or fails.
                    try
                    {
                        //Get Zip file from Cloud
                        string filePath = $"personal/{ApplicationConstants.AppName}/{contentTenant}-{contentUser}/CloudCache.zip";
                        string publicTenant = ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT();

                        // No progress callback is passed here; DownloadAsync below reports
                        // progress through the operation instead.
                        using (var response = await ContentManagerApi.ExtraDownload(filePath, publicTenant, null, firebasePerf))
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                try
                                {
                                    operation.Message = ApplicaStrings.PleaseWait;

                                    // FileMode.Create overwrites any earlier archive. The stream
                                    // is disposed before the file is tested and extracted, so
                                    // those steps see the complete file.
                                    using (var stream = File.Open(zipFilePath, FileMode.Create, FileAccess.Write))
                                    {
                                        await response.DownloadAsync(stream, operation);
                                        operation.Indeterminate = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    //Stop trace
                                    firebasePerf?.StopTrace();
                                    return ($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", ApplicaStrings.Error, DialogMessageType.Error);
                                }

                                // TestArchive with testData true reads every entry, so a truncated
                                // or corrupt download is rejected before the existing cache is
                                // deleted.
                                if (File.Exists(zipFilePath) && IsValidZip(zipFilePath))
                                {
                                    //Delete old folder
                                    operation.Message = DeletingOldFolder;
                                    // The old cache is removed first so that entries missing from
                                    // the new archive do not survive the replacement.
                                    Directory.Delete(CommissioningConstants.CloudCacheDir, true);

                                    //Extract Zip file
                                    operation.Message = ExtractingFile;

                                    // The target is the application data directory, not the cache
                                    // folder itself; the entry paths inside the archive decide
                                    // where the files land.
                                    ZipUtils.ExtractZipFile(zipFilePath, CommissioningConstants.ApplicationDataDir, CancellationToken.None);

                                    //Stop meter
                                    firebasePerf?.SendTrace(new[] { "pribero_CloudCacheDecompress_size" }, new[] { ApplicationUtils.DirectorySize(new DirectoryInfo(CommissioningConstants.CloudCacheDir)).ToString() });

                                    return (DownloadFileSucceded, Info, DialogMessageType.Success);
                                }
                                else
                                {
                                    //Stop trace
                                    firebasePerf?.StopTrace();
                                    return (ErrorDownloadZipFile, ApplicaStrings.Error, DialogMessageType.Error);
                                }
                            }

                            //Stop trace
                            firebasePerf?.StopTrace();

                            // Any status other than OK ends here, using the reason phrase if one
                            // exists and a fallback message if not.
                            return (response.ReasonPhrase ?? ErrorUploadZipFile, ApplicaStrings.Error, DialogMessageType.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        //Stop trace
                        firebasePerf?.StopTrace();
                        return ($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", ApplicaStrings.Error, DialogMessageType.Error);
                    }
                    finally
                    {
                        //Delete Zip file
                        FileUtils.DeleteSafe(zipFilePath);
                    }
                }

                // Reached only when the connectivity check fails; no trace or analytics event was
                // started.
                return (PleaseCheckYourInternetConnection, string.Empty, DialogMessageType.Error);
            });

            DialogService.ShowMessage(new DialogMessageSettings(message, title, type));
        }

        /// <summary>
        /// Zips the cache locally and hands the file to the platform save dialog. Unlike upload, it
        /// needs no connection and starts no trace.
        /// </summary>
        async void ExecuteExportApplication(SettingsViewModel.SettingAdapter adapter)
        {
            LoadingOperation operation = new LoadingOperation($"{Resources.ApplicaStrings.Compressing}, {Resources.ApplicaStrings.PleaseWait}", Resources.ApplicaStrings.Upload, 0, -1);
            (string error, string _) = await LoadingService.ExecuteOperationAsync(operation, CreateLocalCacheZipFile);
            // CreateLocalCacheZipFile returns a null error on success, and any non-blank text
            // counts as failure. The returned path is discarded because it is always zipFilePath.
            if (string.IsNullOrWhiteSpace(error))
            {
                // SaveFile is reached through a cast to MobileDialogService. The zip stays at
                // zipFilePath until a later upload, export or download deletes or overwrites it.
                await (ObvaVex.IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(zipFilePath);
            }
            else
            {
                DialogService.ShowMessage(new DialogMessageSettings(error, ApplicaStrings.Error, DialogMessageType.Error));
            }
        }

        /// <summary>
        /// Lets the user pick a zip and extracts it over the cache with a rollback: the existing
        /// folder is moved aside first and restored if extraction fails.
        /// </summary>
        async void ExecuteImportFromLocal(SettingsViewModel.SettingAdapter adapter)
        {
            LoadingOperation operation = new LoadingOperation($"{Resources.ApplicaStrings.RetrievingInformations}, {Resources.ApplicaStrings.PleaseWait}", Resources.ApplicaStrings.Download, 0, -1);

            (string message, string title, DialogMessageType type) = await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    //Log cloud cache import session
                    ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_CloudcacheImport");

                    await Task.Delay(500);
                    
                    (Stream stream, string fileName) = await (DialogService as IMobileDialogService)?.BrowseFile(ApplicaStrings.Import, null, defaultExtension: "*.zip");

                    Stream zipStream = stream;
                    // A null stream means there is nothing to read, so it is reported as an
                    // invalid zip before the cache folder is touched.
                    if (zipStream == null)
                    {
                        return (InvalidZipFile, ApplicaStrings.Error, DialogMessageType.Error);
                    }

                    //Move old folder aside until extraction succeeds
                    operation.Message = DeletingOldFolder;
                    // Any earlier backup is removed first, because Directory.Move throws if its
                    // target already exists.
                    string backupDir = CommissioningConstants.CloudCachePreDir;
                    if (Directory.Exists(backupDir))
                        Directory.Delete(backupDir, true);
                    // When there is no cache folder, no backup is made, and RestoreOrDiscardBackup
                    // then returns without doing anything.
                    if (Directory.Exists(CommissioningConstants.CloudCacheDirPath))
                        Directory.Move(CommissioningConstants.CloudCacheDirPath, backupDir);

                    //Extract Zip file
                    operation.Message = ExtractingFile;
                    ZipExtract extractResult = null;
                    bool extracted = false;
                    try
                    {
                        extractResult = ZipUtils.ExtractZipFile(zipStream, CommissioningConstants.ApplicationDataDir, CancellationToken.None, "CloudCache");
                        // Success needs a result, blank error text and the Success flag together.
                        // For example, Success true with a non-blank Error still counts as a
                        // failure.
                        extracted = extractResult != null && string.IsNullOrWhiteSpace(extractResult.Error) && extractResult.Success;
                    }
                    finally
                    {
                        // Runs even if extraction throws, so the backup is back in place before
                        // the outer catch reports the exception.
                        RestoreOrDiscardBackup(backupDir, extracted);
                    }

                    if (extracted)
                    {
                        return (DownloadFileSucceded, Info, DialogMessageType.Success);
                    }

                    // Uses the extractor's error text when present, and the generic invalid-zip
                    // message otherwise.
                    return (extractResult?.Error ?? InvalidZipFile, ApplicaStrings.Error, DialogMessageType.Error);
                }
                catch (Exception ex)
                {
                    // Any failure from the picker, the folder moves or extraction becomes an error
                    // tuple, so the dialog below always gets a message.
                    return ($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", ApplicaStrings.Error, DialogMessageType.Error);
                }
            });

            DialogService.ShowMessage(new DialogMessageSettings(message, title, type));
        }

        (string, string) CreateLocalCacheZipFile()
        {
            // Returns (error, path). On success the error is null and the path is zipFilePath,
            // while every failure returns a message and a null path. It runs inside the loading
            // operation started by ExecuteExportApplication.
            try
            {
                //Log cloud cache export session
                ObvaVex.IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_CloudcacheExport");

                //Check existing Zip and delete it
                FileUtils.DeleteSafe(zipFilePath);

                //Check Cache Dir is not Empty 
                if (Directory.GetDirectories(CommissioningConstants.CloudCacheDir)?.Length == 0)
                {
                    // GetDirectories counts only subfolders, so a cache folder holding only loose
                    // files is still treated as empty here.
                    return (CloudCacheEmpty, null);
                }

                //Check max size
                if (ApplicationUtils.DirectorySize(new DirectoryInfo(CommissioningConstants.CloudCacheDir)) > maxSize)
                {
                    // The size limit uses the same maxSize comparison as upload, so both refuse
                    // the same folders.
                    return (CloudCacheTooBig, null);
                }

                //Create Zip file
                try
                {
                    // The stream owns the file it wraps, as in upload; Finish below completes the
                    // archive before it is closed.
                    using var zipStream = new ZipOutputStream(File.Create(zipFilePath));
                    {
                        ZipUtils.CompressFolder(CommissioningConstants.CloudCacheDir, zipStream, 0, 0, CancellationToken.None);
                        zipStream.Finish();
                        zipStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    return ($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", null);
                }
                if (!System.IO.File.Exists(zipFilePath))
                {
                    // Guards against compression returning normally yet leaving no file behind.
                    return (ErrorCreateZipFile, null);
                }

                // Success: no error text, plus the path that the caller passes to the save dialog.
                return (null, zipFilePath);
            }
            catch (Exception ex)
            {
                return ($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", null);
            }
        }

        /// <summary>
        /// Opens the archive and checks every entry's data. Any exception, such as a file that is
        /// not a zip at all, yields false instead of being thrown.
        /// </summary>
        static bool IsValidZip(string path)
        {
            try
            {
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path))
                    return zip.TestArchive(true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Called from a finally block with the extraction outcome. Success discards the backup;
        /// failure deletes whatever partial cache exists and moves the backup back. Example:
        /// extracted is false, a backup exists and a half-written cache folder is present, so the
        /// cache folder is deleted and the backup is renamed back into its place.
        /// </summary>
        static void RestoreOrDiscardBackup(string backupDir, bool extracted)
        {
            // No backup means there was no earlier cache to protect, so there is nothing to
            // restore or discard.
            if (!Directory.Exists(backupDir))
                return;
            if (extracted)
            {
                Directory.Delete(backupDir, true);
                return;
            }
            // Directory.Move throws if the destination exists, so any partial extraction output is
            // removed before the backup is moved back.
            if (Directory.Exists(CommissioningConstants.CloudCacheDirPath))
                Directory.Delete(CommissioningConstants.CloudCacheDirPath, true);
            Directory.Move(backupDir, CommissioningConstants.CloudCacheDirPath);
        }

        #endregion
    }
    /// <summary>
    /// Holds a fixed list of strings plus the currently chosen string; both setters go through the
    /// base SetProperty.
    /// </summary>
    public class TestViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// These four entries stay until ItemsSource is replaced. Replacing the list goes through
        /// SetProperty, but adding items to it does not, since List&lt;T&gt; raises no change
        /// events.
        /// </summary>
        private List<string> _items = new List<string>()
        {
            "ciccio",
            "pasticcio",
            "pinocchio",
            "marlon brando"
        };

        public List<string> ItemsSource
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Null until a selection is assigned through SelectedItem.
        /// </summary>
        private string selectedItem;

        public string SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

    }
}
