/*
 * Background and helper routines for the mobile app: opening the log viewer in fullscreen,
 * checking for and downloading cloud content package updates, uploading queued crash logs and
 * device error files, and exporting text as a PDF to email or share. Each public routine can be
 * called on its own. CheckForCloudUpdates calls CheckAutoUpdatePackageStatus first, so the
 * auto-update setting is stored before any package is checked. The two upload routines hand every
 * file to TryUploadFile and delete local copies only after it reports success. Stored settings are
 * read through a fresh MobileSettingsService in each call, and services are resolved from
 * IoC.Instance at the point of use.
 */
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components;
using ObvaVex.Utils;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Components.Commands;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.CloudServices;
using ObvaVex.Components.Services;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Starts the fullscreen.
        /// </summary>
        public static LogManagementViewModel StartFullscreen(string presetList = null)
        {
            // The view model is resolved before the loading operation starts, so the same instance
            // configured inside the callback is the one returned.
            var viewModel = IoC.Instance.Resolve<LogManagementViewModel>();
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
            // GetAwaiter().GetResult() blocks the caller until the loading operation finishes, so
            // the returned view model is already set up.
            IoC.Instance.Resolve<ILoadingService>().ExecuteOperationAsync(operation, () =>
            {
                if (!string.IsNullOrWhiteSpace(presetList))
                {
                    // The preset list is semicolon-separated, e.g. "A;B" becomes ["A","B"]; a
                    // null, empty or whitespace argument leaves PresetFilter untouched.
                    viewModel.PresetFilter = presetList.Split(';')?.ToArray();
                }

                // IsFirstLoad is cleared before ExecuteFullscreen and InitializeData run, and the
                // exit command is assigned after them.
                viewModel.IsFirstLoad = false;
                viewModel.ExecuteFullscreen();
                viewModel.InitializeData();
                viewModel.CmdExecuteFullscreenOut = new DelegateCommand(viewModel.FullscreenOutBack);
                viewModel.IsFullScreenOut = false;
            }).GetAwaiter().GetResult();
            return viewModel;
        }

        ///<summary> Check for update package</summary>
        ///<returns>AutoUpdatePackageStatus</returns>
        public static AutoUpdatePackageStatus CheckAutoUpdatePackageStatus()
        {
            MobileSettingsService settingsService = new MobileSettingsService();
            // -1 is passed as the default for TryGetValue, so when the stored value equals it the
            // "AutoPacketUpdate" setting is taken as absent.
            var notStored = (AutoUpdatePackageStatus)(-1);
            settingsService.TryGetValue("AutoPacketUpdate", out AutoUpdatePackageStatus autoUpdatePackageStatus, notStored);
            if (autoUpdatePackageStatus == notStored) //Trick to see if the setting exists
            {
                // When there is no stored setting, the status comes from the app constants: the
                // configured default if auto-update is enabled, otherwise Undefined.
                if (ApplicationConstants.EnableAutoUpdatePackage)
                {
                    autoUpdatePackageStatus = ApplicationConstants.AutoUpdatePackageDefaultValue;
                }
                else
                {
                    autoUpdatePackageStatus = AutoUpdatePackageStatus.Undefined;
                }
                // The chosen value is written back, so later calls read the stored value instead
                // of choosing a default again.
                settingsService.TrySetValue("AutoPacketUpdate", autoUpdatePackageStatus);
            }
            return autoUpdatePackageStatus;
        }

        public static async Task<bool> CheckForCloudUpdates(LanguageService languageService)
        {
            // Becomes true only when some package has an update whose version hash differs from
            // the one saved for it and is not downloaded automatically; any exception ends the
            // loop and returns the flag as it stands.
            bool shouldNotify = false;
            try
            {
                var registryService = new MobileSettingsService();
                var platformService = new DefaultPlatformService();
                var connectivityProfilesService = new DefaultConnectivityProfilesService();
                CheckAutoUpdatePackageStatus();

                // Each locally managed package is checked on its own, with the content
                // environment, token and tenant read fresh from settings for each one.
                var localPackagePaths = WorkspacePackageProvider.GetAllLocalManagedPaths();
                foreach (var workspaceProvider in localPackagePaths)
                {
                    ProductManifest manifest = ProductManifest.Load(workspaceProvider.ManifestFilePath);
                    if (manifest == null)
                    {
                        var old = ProductManifest.Load(workspaceProvider.PackageInfoFilePath);
                    }
                    registryService.TryGetValue("ContentEnvironment", out string environment, null);

                    registryService.TryGetValue("ContentToken", out string token, null);
                    registryService.TryGetValue("ContentTenant", out string tenant, null);
                    // A stored token past its JWT expiry is replaced by logging in again with the
                    // stored user and password; with no token at all, the default tenant and
                    // default credentials are used instead.
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        if (MobileWorkspace.GetJwtExpirationDate(token) < DateTime.UtcNow)
                        {
                            registryService.TryGetValue("ContentUser", out string user, null);
                            registryService.TryGetValue("ContentPassword", out string password, null);
                            token = await MobileWorkspace.WelsaliaLogin(registryService, platformService, null, tenant, user, password, false);
                        }
                    }
                    else
                    {
                        token = await MobileWorkspace.WelsaliaLogin(
                            registryService,
                            platformService, null,
                            ApplicationConstants.GetWelsaliaDefaultTenant(registryService),
                            ApplicationConstants.WelsaliaDefaultUsername,
                            ApplicationConstants.WelsaliaDefaultPassword);
                    }
                    // An empty stored tenant falls back to the default tenant, if one is
                    // configured.
                    if (!string.IsNullOrWhiteSpace(ApplicationConstants.GetWelsaliaDefaultTenant(registryService))
                        && string.IsNullOrWhiteSpace(tenant))
                    {
                        tenant = ApplicationConstants.GetWelsaliaDefaultTenant(registryService);
                    }

                    var (updateAvailable, versionHash) = await WorkspacePackageProvider.UpdateAvailable(workspaceProvider, environment, tenant, token);

                    if (updateAvailable)
                    {
                        // The per-product key combines OEM, product and project version, so each
                        // package version keeps its own last-notified hash.
                        registryService.TryGetValue(RegistryKeys.GetProductKey("ContentUpdateCheck", workspaceProvider.OemId, workspaceProvider.ProductId, workspaceProvider.ProjectVersion), out int alreadySaved, 0);
                        // Notify only once per new version: e.g. a saved hash of 0 and a remote
                        // hash of 1234 triggers a notification and saves 1234, and the next check
                        // with 1234 stays silent.
                        if (alreadySaved != versionHash)
                        {
                            shouldNotify = true;
                            registryService.TrySetValue(RegistryKeys.GetProductKey("ContentUpdateCheck", workspaceProvider.OemId, workspaceProvider.ProductId, workspaceProvider.ProjectVersion), versionHash);
                        }

                        // With auto-update enabled and no device connected, the package is
                        // downloaded right away and the notification is dropped.
                        if (WorkspaceDesignerViewModel.IsEnabledAutoPacketUpdate(registryService, connectivityProfilesService) && MobileWorkspace.Current.ConnectionType == ConnectionType.NONE)
                        {
                            shouldNotify = false;

                            await WorkspacePackageProvider.EnsureWorkspacePackage(platformService, workspaceProvider, null, true, idiom: GetDeviceIdiomName(), MobileWorkspace.CustomGetCategoryTargetToDownload(), MobileWorkspace.CustomGetCategoriesToDownload(), MobileWorkspace.CustomGetLanguagesToDownload(languageService), environment, tenant, token);
                        }
                    }
                    // The values are cleared at the end of each package's pass.
                    environment = null;
                    token = null;
                    tenant = null;
                }
            }
            catch (Exception ex)
            {
            }
            return shouldNotify;
        }

        internal static string GetDeviceIdiomName()

        {
            // Every idiom other than Tablet (phone, desktop and so on) is reported as "mobile".
            if (Device.Idiom != Xamarin.Forms.TargetIdiom.Tablet)
                return "mobile";
            else
                return "tablet";
        }


        /// <summary>
        /// Uploads the crash logs.
        /// </summary>
        /// <param name="firebasePerformance">The firebase performance.</param>
        /// <returns></returns>
        public static async Task<bool> UploadCrashLogs(IFirebasePerformanceService firebasePerformance = null)
        {
            // Crash logs are queued under the Documents folder and may sit in subfolders, since
            // the search below is recursive.
            var rootDir = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CrashLogsQueue");

            if (!Directory.Exists(rootDir))
            {
                return true;
            }
            // Paths are uploaded in ordinal sort order; a missing folder or an empty queue counts
            // as success.
            var logFiles = Directory.GetFiles(rootDir, "*.txt", SearchOption.AllDirectories).OrderBy(f => f).ToList();
            if (logFiles == null || logFiles.Count == 0)
            {
                return true;
            }

            bool ret = true;
            foreach (var logFilePath in logFiles)
            {
                // The remote name keeps the path relative to the queue folder, e.g.
                // ".../CrashLogsQueue/2/x.txt" is uploaded as "crash-logs" joined with "2/x.txt".
                if (await TryUploadFile(logFilePath, PathUtils.Combine("crash-logs", logFilePath.Substring(rootDir.Length + 1)), firebasePerformance))
                {
                    // After a successful upload every sibling file sharing the log's base name is
                    // deleted, e.g. "x.txt" together with any "x.*" companion files in the same
                    // folder.
                    foreach (var del in Directory.GetFiles(Path.GetDirectoryName(logFilePath), Path.GetFileNameWithoutExtension(logFilePath) + ".*"))
                    {
                        System.IO.File.Delete(del);
                    }
                }
                else
                {
                    // A failed upload leaves its files in place for a later attempt and makes the
                    // overall result false, but the remaining files are still tried.
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uploads the device system errors.
        /// </summary>
        /// <param name="firebasePerformance">The firebase performance.</param>
        /// <returns></returns>
        public static async Task<bool> UploadDeviceSystemErrors(IFirebasePerformanceService firebasePerformance = null)
        {
            var rootDir = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DeviceSystemErrors");

            if (!Directory.Exists(rootDir))
            {
                return true;
            }
            // Only XML files directly in the folder are picked up; subfolders are not searched.
            var deviceSystemErrors = Directory.GetFiles(rootDir, "*.xml").ToList();
            if (deviceSystemErrors == null || deviceSystemErrors.Count == 0)
            {
                return true;
            }

            bool ret = true;
            foreach (var deviceSystemError in deviceSystemErrors)
            {
                // Each file goes to "device-system-errors" under its bare file name and is deleted
                // locally only after a successful upload.
                if (!await TryUploadFile(deviceSystemError, PathUtils.Combine("device-system-errors", Path.GetFileName(deviceSystemError)), firebasePerformance))
                {
                    ret = false;
                }
                else
                {
                    System.IO.File.Delete(deviceSystemError);
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes the invalid characters.
        /// </summary>
        /// <param name="nameToCheck">The name to check.</param>
        /// <returns></returns>
        public static string RemoveInvalidCharacters(this string nameToCheck)
        {
            // Both the invalid file-name and invalid path characters of the current platform are
            // combined into one regex character class and stripped; a null input gives an empty
            // string.
            var invalidCharacters = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            Regex r = new Regex(String.Format("[{0}]", Regex.Escape(invalidCharacters)));
            return r.Replace(nameToCheck ?? string.Empty, "");
        }

        /// <summary>
        /// Directories the size.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns></returns>
        public static long DirectorySize(DirectoryInfo directory)
        {
            // Adds up file lengths in this folder and then recurses into each subfolder, so the
            // result is the total bytes of the whole tree.
            long size = 0;
            FileInfo[] files = directory.GetFiles();
            foreach (FileInfo file in files)
            {
                size += file.Length;
            }
            DirectoryInfo[] subDirectories = directory.GetDirectories();
            foreach (DirectoryInfo subDirectory in subDirectories)
            {
                size += DirectorySize(subDirectory);
            }
            return size;
        }

        /// <summary>Fonts the type of the weight.</summary>
        public static string GetFontWeight()
        {
            // iOS gets "normal" and every other platform "bold".
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return "normal";
            }
            return "bold";
        }

        public static void ExportDocument(string title, string text)
        {
            // The whole export runs as an async action handed to TaskUtils.DoAction under the name
            // "ExportDocument", so the method returns without waiting for it.
            TaskUtils.DoAction(async () =>
            {
                // The regular app font is read from the bundled resources and embedded below as a
                // base64 data URL, so the PDF renderer draws text with it.
                byte[] fontBytes = IoC.Instance.Resolve<IAssetsOrBundleResourcesReader>()?.GetBytes(Application.Current.Resources["FontRegular"].ToString())?.ReadAllBytes();
                // title and text are inserted into the HTML as given; the pre-line style keeps the
                // line breaks of text in the PDF.
                string html = $@"
<html>
<head>
<style>
@font-face {{font-family: 'Font-Regular'; src: url(data:application/x-font-ttf;charset=utf-8;base64,{Convert.ToBase64String(fontBytes)}) format('truetype');}}
* {{ -webkit-text-size-adjust: none; font-family: 'Font-Regular'; }}
p {{ font-size: 14px; }}
</style>
</head>
<body><h1>{title}</h1><p style='white-space: pre-line'>{text}</p></body></html>";
                string path = null;

                string appVersion = IoC.Instance.Resolve<IPlatformService>().AssemblyVersion;
                // The file is named from the app name, version and title, e.g. "App v1.2.3
                // Report.pdf", inside the Export folder of the application data directory.
                path = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, ApplicaStrings.Export, $"{ApplicationConstants.AppName} v{appVersion} {title}.pdf");
                // On iOS the PDF is rendered directly; other platforms render inside a loading
                // overlay and take the resulting path from the callback.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    path = await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, path,
                        PageSize.IsoA4, PageMargin.CreateInMillimeters(10.0D));
                }
                else
                {
                    LoadingOperation operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                    await IoC.Instance.Resolve<ILoadingService>()?.ExecuteOperationAsync(operation, async () => path = await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, path, PageSize.IsoA4, PageMargin.CreateInMillimeters(10.0D)));
                }

                // A null path means the PDF was not produced, so an error dialog is shown and
                // nothing is offered for export.
                if (path == null)
                {
                    await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                    return;
                }

                (string title, ExportType type, (DateTime start, DateTime end)? dates)? exportSelected = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
                // A null result from the export dialog means the user cancelled.
                if (!exportSelected.HasValue)
                {
                    return;
                }
                switch (exportSelected.Value.type)
                {
                    case ExportType.SendEmail:
                        TaskUtils.Delay(500);
                        // The email draft has no recipients or body, uses the file name without
                        // ".pdf" as its subject, and carries the PDF as its only attachment.
                        IoC.Instance.Resolve<Services.Contracts.IMailSender>().ShowDraft($"{ApplicationConstants.AppName} v{appVersion} {title}", string.Empty, false, new string[0], new string[0], new string[0], new string[1] { path });
                        break;
                    case ExportType.ShareWith:
                        (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new string[1] { path });
                        break;
                }

                return;
            }, "ExportDocument");
           
        }

        /// <summary>
        /// Returns -1, 0 or 1 by comparing Major, Minor, Build and Revision in that order, e.g.
        /// "1.2" vs "1.10" gives -1 because 2 &lt; 10. A string that does not parse sorts before
        /// one that does, and two unparseable strings compare equal. Missing parts are -1 in
        /// System.Version, so "1.2" vs "1.2.0" gives -1.
        /// </summary>
        public static int CompareVersion(string param1, string param2)
        {
            //return -1; =>  param1 < param 2
            //return  0; =>  param1 == param 2
            //return +1; =>  param1 > param 2

            if (param1 == param2)
            {
                return 0;
            }

            Version.TryParse(param1, out var _param1);
            Version.TryParse(param2, out var _param2);

            if (_param1 == null && _param2 == null)
            {
                return 0;
            }
            if (_param1 == null)
            {
                return -1;
            }
            if (_param2 == null)
            {
                return 1;
            }

            int ret = _param1.Major.CompareTo(_param2.Major);
            if (ret != 0)
                return ret;
            ret = _param1.Minor.CompareTo(_param2.Minor);
            if (ret != 0)
                return ret;
            ret = _param1.Build.CompareTo(_param2.Build);
            if (ret != 0)
                return ret;
            return _param1.Revision.CompareTo(_param2.Revision);
        }

        public static async Task<bool> TryUploadFile(string filePath, string destinationFolderName,
            IFirebasePerformanceService firebasePerformance = null)
        {
            bool success = false;

            try
            {
                // The tenant comes from the WELSALIA PublicTenant setting, falling back to the
                // library's public tenant when the setting is null.
                using (var response = await ContentManagerApi.ExtraUpload(filePath, 
                        destinationFolderName, ApplicationSettings.WelsaliaPublicTenant ?? CloudServices.ContentManagerApi.PUBLIC_TENANT(), null, firebasePerformance))
                {
                    // Success requires both HTTP 200 and a non-blank Success field in the JSON
                    // body; any other status or any exception yields false.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var r = await response.Content.ReadAsStringAsync();
                        var responseObj = JsonConvert.DeserializeObject<ExtraUploadResponse>(r);
                        success = !string.IsNullOrWhiteSpace(responseObj.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
            }

            return success;
        }
    }
}
