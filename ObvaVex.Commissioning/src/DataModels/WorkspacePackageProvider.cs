/*
 * Downloads, unpacks and tracks cloud content packages for one product version on local disk.
 * EnsureWorkspacePackage drives the flow. It clears leftovers from unfinished runs and creates a
 * lock file. When online and an update is due, it lists packets, saves a pending manifest,
 * prepares and downloads the packet to a temp file, then renames it to VersionFolder plus its
 * extension. It then extracts the chosen local package through a "tmp" folder into VersionFolder,
 * promotes the pending manifest to the installed manifest, and deletes the lock file only when
 * that manifest exists. A lock file still present on a later call marks the earlier run as
 * unfinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Utils;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Compression;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.DataModels
{
    public static class WorkspacePackageProvider
    {
        /// <summary>
        /// File extensions treated as package archives. Both GetLocalPackages and
        /// GetAllLocalManagedPaths match them against Path.GetExtension, so a file must end in
        /// exactly one of these.
        /// </summary>
        static string[] MANAGED_CLOUD_EXTENSIONS = new string[] { ZIP_FILE_EXTENSION, TAR_FILE_EXTENSION, LZMA_FILE_EXTENSION };
        public static string CATEGORY_CLONING = "cloning";
        public static string CATEGORY_CONFIGURATIONS = "configurations";
        public static string CATEGORY_LOGO = "logo";
        public static string CATEGORY_DOCS = "docs";
        public static string CATEGORY_FIRMWARE = "firmware";
        public static string CATEGORY_I18N = "i18n";
        public static string CATEGORY_MULTISTATE = "multistate";
        public static string CATEGORY_VARIABLES_MODEL = "variables-model";
        public static string CATEGORY_DATA_PRESENTATION = "data-presentation";
        public static string CATEGORY_PROFILES = "profiles";
        public static string CATEGORY_CWEB = "cweb";
        public static string CATEGORY_WIZARD = "wizard";

        private const string ZIP_FILE_EXTENSION = ".zip";
        private const string TAR_FILE_EXTENSION = ".tar";
        private const string LZMA_FILE_EXTENSION = ".lzma";
        /// <summary>
        /// Name of the JSON file written into each top-level folder of an extracted package. It
        /// holds the FileListInfo entries whose PacketPath starts with that folder.
        /// </summary>
        public const string FILES_INFO = ".filesInfo.txt";
        private const string VERSION_PREFIX = "v";
        private const string SEPARATOR = "_";
        /// <summary>
        /// "_v" splits names of the form machine code, "_v", version. For example, "M01_v1.2"
        /// yields machine code "M01" and version "1.2".
        /// </summary>
        private const string PACKAGE_FILE_VERSION_PREFIX = SEPARATOR + VERSION_PREFIX;

        /// <summary>
        /// Single entry of the ListPackets JSON array. Newtonsoft maps the JSON keys to the
        /// constructor parameters by name. IsLinkedContent stays a string and is parsed with
        /// bool.TryParse before use.
        /// </summary>
        class PacketResponse
        {
            public int PacketRevisionID { get; }
            public string Community { get; }
            public string CreationDate { get; }
            public string RevisionCode { get; }
            public string Description { get; }
            public string Tenant { get; }
            public string OemId { get; }
            public string ProjectId { get; }
            public string ProjectVersion { get; }
            public string MachineCode { get; }
            public string IsLinkedContent { get; }
            public string LinkedRevision { get; }

            [JsonConstructor]
            public PacketResponse(int packet_revision_id, string community, string creation_date, string revision_code, string description, string tenant, string oem, string proj, string version, string machine, string is_linked_content, string linked_revision_code)
            {
                PacketRevisionID = packet_revision_id;
                Community = community;
                CreationDate = creation_date;
                RevisionCode = revision_code;
                Description = description;
                Tenant = tenant;
                OemId = oem;
                ProjectId = proj;
                ProjectVersion = version;
                MachineCode = machine;
                IsLinkedContent = is_linked_content;
                LinkedRevision = linked_revision_code;
            }
        }

        /// <summary>
        /// Reply to PreparePacket. PacketDownloadID is the handle later passed to DownloadPacket,
        /// and DelayTime is a number of seconds, multiplied by 1000 where it is used.
        /// </summary>
        class PreparePacketResponse
        {
            public string PacketDownloadID { get; }
            public int DelayTime { get; }

            [JsonConstructor]
            public PreparePacketResponse(string packet_download_id, int delay_time)
            {
                PacketDownloadID = packet_download_id;
                DelayTime = delay_time;
            }
        }

        /// <summary>
        /// File list of a prepared packet. It is read from the server and also written back into
        /// FILES_INFO files. The JsonProperty name keeps the key "file_list_info" the same in both
        /// directions. If that key is missing, the constructor receives null and ToArray throws,
        /// which GetPacketFileInfo catches and logs.
        /// </summary>
        public class PacketFileInfoResponse
        {
            [JsonProperty(PropertyName = "file_list_info")]
            public FileListInfo[] FileListInfo { get; }

            [JsonConstructor]
            public PacketFileInfoResponse(IEnumerable<FileListInfo> file_list_info)
            {
                FileListInfo = file_list_info.ToArray();
            }
        }

        /// <summary>
        /// One packaged file. The first segment of PacketPath decides which FILES_INFO file the
        /// entry is written into.
        /// </summary>
        public class FileListInfo
        {
            [JsonProperty(PropertyName = "packet_path")]
            public string PacketPath { get; }

            [JsonProperty(PropertyName = "tags")]
            public string Tags { get; }

            [JsonProperty(PropertyName = "keywords")]
            public string Keywords { get; }

            [JsonProperty(PropertyName = "category")]
            public string Category { get; }

            [JsonConstructor]
            public FileListInfo(string packet_path, string tags, string keywords, string category)
            {
                this.PacketPath = packet_path;
                this.Tags = tags;
                this.Keywords = keywords;
                this.Category = category;
            }
        }

        /// <summary>
        /// JSON body the download endpoint returns in place of the package while it is not ready.
        /// Only DelayTime is read here, as the number of seconds to wait before asking again.
        /// </summary>
        class DownloadPacketResponse
        {
            public string Error { get; }
            public int DelayTime { get; }
            public string ContentType { get; set; }
            [JsonConstructor]
            public DownloadPacketResponse(string error, int delay_time)
            {
                Error = error;
                DelayTime = delay_time;
            }
        }

        /// <summary>
        /// Extracts a zip stream into ProductPath/tmp and, if that works, replaces VersionFolder
        /// with it. Returns null on success or for a null stream, otherwise the extractor's or the
        /// file system's error message. Staging in tmp means a failed extraction never touches the
        /// existing VersionFolder.
        /// </summary>
        static string UnzipFile(WorkspacePathsProvider pathsProvider, Stream zipFile, CancellationToken token)
        {
            string error = null;
            if (zipFile != null)
            {
                string tempFolder = PathUtils.Combine(pathsProvider.ProductPath, "tmp");
                // Removes a tmp folder left by an earlier run so that old files are not mixed into
                // this extraction. UntarFile uses the same "tmp" path.
                if (Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
                var extract = ZipUtils.ExtractZipFile(zipFile, tempFolder, token);
                bool isSucess = extract.Success;
                error = extract.Error;
                if (isSucess)
                {
                    try
                    {
                        // Directory.Move fails when the destination exists, so the old content is
                        // removed first.
                        if (Directory.Exists(pathsProvider.VersionFolder))
                            Directory.Delete(pathsProvider.VersionFolder, true);
                        Directory.Move(tempFolder, pathsProvider.VersionFolder);
                        if (Directory.Exists(tempFolder))
                            Directory.Delete(tempFolder, true);
                    }
                    catch (Exception e)
                    {
                        isSucess = false;
                        error = e.Message;
                    }
                }
                // On any failure the partial tmp folder is removed so the next attempt starts
                // empty.
                if (!isSucess && Directory.Exists(tempFolder))
                    Directory.Delete(tempFolder, true);
            }

            return error;
        }

        /// <summary>
        /// Decompresses an lzma stream into a temporary file and passes that file to UntarFile.
        /// Returns "invalid *.lzma file" when decompression throws or produces no bytes,
        /// UntarFile's result otherwise, and null for a null stream. The using block closes the
        /// temp file before the finally block deletes it.
        /// </summary>
        static string UntarLZMAFile(WorkspacePathsProvider pathsProvider, Stream lzmaFile, CancellationToken token)
        {
            if (lzmaFile != null)
            {
                var tempFile = FileUtils.GetTempFile();
                try
                {
                    using (FileStream stream = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        try
                        {
                            LZMAUtils.Decompress(lzmaFile, stream, token);
                        }
                        catch (Exception)
                        {
                            // decompression error
                            return "invalid *.lzma file";
                        }

                        if (stream == null || stream.Length == 0)
                        {
                            return "invalid *.lzma file";
                        }

                        // Decompression leaves the position at the end. Without the rewind, the
                        // tar reader would see no data.
                        stream.Position = 0;

                        string error = UntarFile(pathsProvider, stream, token);
                        return error;
                    }
                }
                finally
                {
                    FileUtils.DeleteSafe(tempFile);
                }
            }

            return null;
        }

        /// <summary>
        /// Writes each tar entry under ProductPath/tmp, then moves that folder over VersionFolder
        /// as UnzipFile does. Any exception, including a rejected entry name, stops the export, and
        /// its message is returned. Null means success or a null stream.
        /// </summary>
        static string UntarFile(WorkspacePathsProvider pathsProvider, Stream tarFile, CancellationToken token)
        {
            string error = null;
            if (tarFile != null)
            {
                var tmpDir = PathUtils.Combine(pathsProvider.ProductPath, "tmp");
                if (Directory.Exists(tmpDir))
                    Directory.Delete(tmpDir, true);

                bool isSucess = true;

                try
                {
                    TarArchive.Export(tarFile, (name, stream) =>
                    {
                        var filePath = PathUtils.Combine(tmpDir, name);
                        // Rejects entry names that resolve outside tmp. For example, "../x"
                        // resolves to ProductPath/x and fails the check, so the whole extraction
                        // is aborted.
                        if (!IsInsideFolder(tmpDir, filePath))
                            throw new InvalidDataException("invalid entry name in *.tar file: " + name);
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        File.WriteAllBytes(filePath, stream.ReadAllBytes());
                    }, true, token);
                }
                catch (Exception e)
                {
                    isSucess = false;
                    error = e.Message;
                }

                if (isSucess)
                {
                    try
                    {
                        if (Directory.Exists(pathsProvider.VersionFolder))
                            Directory.Delete(pathsProvider.VersionFolder, true);
                        DirectoryUtils.MoveSafe(tmpDir, pathsProvider.VersionFolder);
                        if (Directory.Exists(tmpDir))
                            Directory.Delete(tmpDir, true);
                    }
                    catch (Exception e)
                    {
                        isSucess = false;
                        error = e.Message;
                    }
                }
                if (!isSucess && Directory.Exists(tmpDir))
                    Directory.Delete(tmpDir, true);
            }

            return error;
        }

        /// <summary>
        /// Returns true only when the full path lies strictly below baseFolder. The trailing
        /// separator stops a sibling such as "/p/tmp2/a" from matching base "/p/tmp", because
        /// "/p/tmp/" is the prefix tested. The comparison is ordinal and therefore case-sensitive,
        /// and the base path itself does not count as inside.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Asks the content API for the packets of this OEM, product, version and machine, and
        /// returns the one to install. Returns null for a non-OK status, an empty list, or any
        /// exception; exceptions are also logged.
        /// </summary>
        static async Task<PacketResponse> ListPackets(WorkspacePathsProvider pathsProvider, string environment, string tenant, string token)
        {
            try
            {
                // A null environment defaults to "PROD".
                using (HttpResponseMessage response = await ContentManagerApi.ListPackets(pathsProvider.OemId, pathsProvider.ProductId, pathsProvider.ProjectVersion, pathsProvider.MachineCode, environment ?? "PROD", tenant, token))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The second OrderByDescending becomes the primary key. Because LINQ
                        // ordering is stable, packets end up sorted by ProjectVersion descending,
                        // with RevisionCode descending breaking ties, and both are compared as
                        // strings.
                        return JsonConvert.DeserializeObject<PacketResponse[]>(await response.Content.ReadAsStringAsync()).OrderByDescending(p => p.RevisionCode).OrderByDescending(p => p.ProjectVersion).FirstOrDefault();
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + e.Message + Environment.NewLine + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Requests server-side preparation of the packet for the given categories and tags.
        /// Returns null for a non-OK status or any exception, which EnsureWorkspacePackage reports
        /// as DownloadFailed.
        /// </summary>
        static async Task<PreparePacketResponse> PreparePacket(WorkspacePathsProvider pathsProvider, int packetRevisionID, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string apptype)
        {
            try
            {
                using (HttpResponseMessage response = await ContentManagerApi.PreparePacket(packetRevisionID, categories, tags, tenant, token, apptype))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<PreparePacketResponse>(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + e.Message + Environment.NewLine + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Fetches the file list of the packet using the same filters as PreparePacket. Returns
        /// null on failure, in which case no FILES_INFO files are written.
        /// </summary>
        static async Task<PacketFileInfoResponse> GetPacketFileInfo(WorkspacePathsProvider pathsProvider, int packetRevisionID, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string apptype)
        {
            try
            {
                using (HttpResponseMessage response = await ContentManagerApi.GetPacketFileInfo(packetRevisionID, categories, tags, tenant, token, apptype))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<PacketFileInfoResponse>(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogsUtils.WriteLine(CommissioningStrings.DiagnosisInfo + ":" + e.Message + Environment.NewLine + e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Makes sure VersionFolder holds an installed package, downloading a newer one when
        /// allowed. Returns null on success and also when the operation is cancelled. Otherwise it
        /// returns a localized error string, so callers must check operation.IsCanceled to tell the
        /// two null cases apart. Offline, it skips the server and only extracts a package already
        /// on disk.
        /// </summary>
        public static async Task<string> EnsureWorkspacePackage(IPlatformService platformService, WorkspacePathsProvider pathsProvider, LoadingOperation operation, bool update, string idiom, string target, string[] categories, string[] languages, string environment, string tenant, string token)
        {
            // Runs in this order: first drop a VersionFolder that has no manifest
            // (half-installed), then wipe every package file if a lock file shows the previous run
            // never finished.
            DeleteInvalidPackageFolder(pathsProvider);
            DeleteInvalidPackages(pathsProvider);

            // The empty lock file marks this run as in progress. It is removed only on the success
            // path near the end, so any early return, failure or crash leaves it for
            // DeleteInvalidPackages to act on next time.
            if (!File.Exists(pathsProvider.PackageLockFilePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(pathsProvider.PackageLockFilePath));
                using (var lockFile = new StreamWriter(pathsProvider.PackageLockFilePath))
                {
                    lockFile.Close();
                }
            }

            PacketFileInfoResponse fileInfoResponse = null;
            if (await platformService.IsConnectedAsync(5000))
            {
                try
                {

#region definitions

                    // currentManifest describes the installed content. localManifest is the
                    // pending manifest saved just before a download, which still exists only while
                    // its package has not been extracted.
                    var currentManifest = GetCurrentRevision(pathsProvider);
                    var localManifest = GetLocalPackageRevision(pathsProvider);
                    if (operation != null && operation.IsCanceled)
                        return null;

                    // A pending manifest that differs from the installed one means a downloaded
                    // package is waiting. The old folder is removed and the pending manifest
                    // counts as current, so the same packet is not downloaded again. Otherwise
                    // stale package files are removed, and DeletePackages without FullClear spares
                    // the lock file.
                    if (localManifest != null && (currentManifest?.ProjectVersion != localManifest?.ProjectVersion || currentManifest?.PackageRevision != localManifest?.PackageRevision))
                    {
                        if (Directory.Exists(pathsProvider.VersionFolder))
                            Directory.Delete(pathsProvider.VersionFolder, true);
                        currentManifest = localManifest;
                    }
                    else
                    {
                        DeletePackages(pathsProvider);
                    }
#endregion

                    if (operation != null && operation.IsCanceled)
                        return null;

                    // The server is consulted only when nothing is installed or pending, or when
                    // the caller asks for an update.
                    if (currentManifest == null || update)
                    {
                        var packet = await ListPackets(pathsProvider, environment, tenant, token);
                        if (operation != null && operation.IsCanceled)
                            return null;

                        // True only when the current manifest carries a linked revision that
                        // differs, ignoring case, from the packet's. With a null packet the
                        // compare is non-zero, but the packet null check below still prevents a
                        // download.
                        var linkedContent = !string.IsNullOrWhiteSpace(currentManifest?.LinkedRevision) ? String.Compare(currentManifest?.LinkedRevision, packet?.LinkedRevision, true) != 0 : false;

                        if (packet != null && (currentManifest == null || String.Compare(currentManifest.ProjectVersion, packet.ProjectVersion, true) != 0 || String.Compare(currentManifest.PackageRevision, packet.RevisionCode, true) != 0 || linkedContent))
                        {
#region build tag list
                            var tags = new List<string>();
                            // This Downloading state is popped at the failed-prepare return and in
                            // the download finally block.
                            operation?.PushState(CommissioningStrings.Downloading, null, null, operation.Cancelable);
                            // For example, languages {"en","it"} and idiom "tablet" give
                            // "lang_en", "lang_it", "target_tablet", "lang_default".
                            languages?.ForEach(lang => tags.Add("lang_" + lang));
                            if (idiom != null)
                                tags.Add("target_" + idiom);
                            tags.Add("lang_default");
#endregion
                            // Saved as the pending manifest before downloading. After successful
                            // extraction it is moved over ManifestFilePath. LinkedRevision is kept
                            // only when IsLinkedContent parses as true.
                            var manifest = ProductManifest.Create();
                            manifest.PackageMeaningufulName = packet.Description;
                            manifest.PackageRevision = packet.RevisionCode;
                            manifest.MachineCode = packet.MachineCode;
                            manifest.OemID = packet.OemId;
                            manifest.ProjectID = packet.ProjectId;
                            manifest.ProjectVersion = packet.ProjectVersion;
                            if (bool.TryParse(packet.IsLinkedContent, out var isLinkedContent) && isLinkedContent)
                                manifest.LinkedRevision = packet.LinkedRevision;
                            manifest.Save(pathsProvider.PackageInfoFilePath);
#region Packet preparation
                            // Categories ending in "-" get the target appended, so "docs-" with
                            // target "ios" becomes "docs-ios". If target or categories is null, no
                            // categories are sent.
                            var packetCategories = target != null && categories != null ? categories.Select(c => c.EndsWith("-") ? c + target : c).ToList() : new List<string>();
#endregion
                            var preparePacketResponse = await PreparePacket(pathsProvider, packet.PacketRevisionID, packetCategories, tags, tenant, token, target);
                            if (preparePacketResponse == null)
                            {
                                operation?.PopState();
                                return CommissioningStrings.DownloadFailed;
                            }
#region Download file list info
                            fileInfoResponse = await GetPacketFileInfo(pathsProvider, packet.PacketRevisionID, packetCategories, tags, tenant, token, target);
#endregion
                            if (preparePacketResponse.DelayTime > 0)
                                TaskUtils.Delay(preparePacketResponse.DelayTime * 1000);
                            HttpResponseMessage response = null;
#region download
                            try
                            {
                                var performanceService = IoC.Instance.Resolve<IFirebasePerformanceService>();

                                // While the body is still JSON, the server is not ready. The
                                // request is repeated up to three more times, each after waiting
                                // the DelayTime seconds given in the body. A response without a
                                // Content-Type throws here and ends as DownloadFailed in the outer
                                // catch.
                                response = await ContentManagerApi.DownloadPacket(preparePacketResponse.PacketDownloadID, tenant, token);
                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    for (int i = 0; i < 3 && response.Content.Headers.ContentType.MediaType == "application/json"; i++)
                                    {
                                        var _result = await response.Content.ReadAsStringAsync();

                                        performanceService?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                                        performanceService?.StopMetric();

                                        await System.Threading.Tasks.Task.Delay(JsonConvert.DeserializeObject<DownloadPacketResponse>(_result).DelayTime * 1000);
                                        response.Dispose();
                                        response = await ContentManagerApi.DownloadPacket(preparePacketResponse.PacketDownloadID, tenant, token);
                                    }

                                    // Still not ready after the retries: the package files are
                                    // removed and the download is reported as failed.
                                    if (response.Content.Headers.ContentType.MediaType == "application/json")
                                    {
                                        DeletePackages(pathsProvider);
                                        return CommissioningStrings.DownloadFailed;
                                    }

                                    // The media subtype becomes the file extension. For example,
                                    // "application/zip" gives "VersionFolder.zip.tmp", which is
                                    // later renamed to "VersionFolder.zip". Only "zip", "tar" and
                                    // "lzma" produce names that GetLocalPackages picks up.
                                    var extension = response.Content.Headers.ContentType.MediaType.Split('/').Last();
                                    var tempFile = pathsProvider.VersionFolder + "." + extension + ".tmp";
                                    Directory.CreateDirectory(Path.GetDirectoryName(tempFile));
                                    using (var stream = File.Create(tempFile))
                                    {
                                        // Returning here leaves the .tmp file and the lock file.
                                        // On the next call, DeleteInvalidPackages removes both
                                        // because the name starts with VersionFolder plus a dot.
                                        if (operation != null && operation.IsCanceled)
                                            return null;

                                        // Links the operation's Cancelled event to the download
                                        // token. The handler is detached before the source is
                                        // disposed, so a later cancel cannot reach a disposed
                                        // source.
                                        var cts = new CancellationTokenSource();
                                        EventHandler cancelHandler = (sender, args) => cts.Cancel();
                                        if (operation != null)
                                            operation.Cancelled += cancelHandler;

                                        try
                                        {
                                            await response.DownloadAsync(stream, operation, cts.Token);

                                            performanceService?.SendMetric((int)response.StatusCode, response.Content?.Headers.ContentLength ?? 0);
                                            performanceService?.StopMetric();

                                            await stream.FlushAsync();
                                            stream.Close();
                                        }
                                        finally
                                        {
                                            if (operation != null)
                                                operation.Cancelled -= cancelHandler;
                                            cts.Dispose();
                                        }

                                        if (operation != null && operation.IsCanceled)
                                            return null;
                                    }

                                    // The download counts as complete only if the file size equals
                                    // Content-Length. When that header is absent, the nullable
                                    // comparison is false and DownloadFailed is returned.
                                    if (File.Exists(tempFile) && new FileInfo(tempFile).Length == response.Content.Headers.ContentLength)
                                    {
                                        if (linkedContent)
                                            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_PackLink");
                                        // Dropping ".tmp" gives the name GetLocalPackages looks
                                        // for. Until then, the .tmp extension keeps a partial file
                                        // from being extracted.
                                        FileUtils.MoveSafe(tempFile, Path.ChangeExtension(tempFile, null), true);
                                    }
                                    else
                                    {
                                        return CommissioningStrings.DownloadFailed;
                                    }
                                }
                            }
                            finally
                            {
                                operation?.PopState();
                                response?.Dispose();
                            }
#endregion
                        }
                    }
                }
                catch
                {
                    return CommissioningStrings.DownloadFailed;
                }
            }

#region cleanup
#region unzip
            // Runs online or offline and extracts whatever package file is present for
            // VersionFolder.
            var localPackages = GetLocalPackages(pathsProvider);
            if (localPackages != null && localPackages.Count() > 0)
            {
                // With several package files, the path sorting highest is used. For example,
                // ".zip" sorts above ".tar", which sorts above ".lzma".
                string resolvedFile = localPackages.OrderByDescending(item => item).FirstOrDefault();
                try
                {
                    var cts = new CancellationTokenSource();
                    // Returning inside the try block still runs the finally block, so cancelling
                    // at any point here also deletes the downloaded package file.
                    if (operation != null && operation.IsCanceled)
                        return null;
                    EventHandler cancelHandler = (sender, args) => cts.Cancel();
                    if (operation != null)
                        operation.Cancelled += cancelHandler;

                    string error = null;
                    using (var packageStream = new FileStream(resolvedFile, FileMode.Open, FileAccess.Read))
                    {
                        // An unrecognized extension leaves error null, so no extraction happens
                        // and the manifest check below decides the outcome.
                        switch (Path.GetExtension(resolvedFile))
                        {
                            case ZIP_FILE_EXTENSION:
                                error = UnzipFile(pathsProvider, packageStream, cts.Token);
                                break;
                            case LZMA_FILE_EXTENSION:
                                error = UntarLZMAFile(pathsProvider, packageStream, cts.Token);
                                break;
                            case TAR_FILE_EXTENSION:
                                error = UntarFile(pathsProvider, packageStream, cts.Token);
                                break;
                        }
                    }

                    if (operation != null)
                        operation.Cancelled -= cancelHandler;
                    if (operation != null && operation.IsCanceled)
                        return null;
                    if (error != null)
                        return CommissioningStrings.UnzipFailed;


                    // Promotes the pending manifest to the installed one only when extraction
                    // produced a folder. Because the pending file is moved, the next call sees no
                    // pending manifest.
                    if (Directory.Exists(pathsProvider.VersionFolder) && File.Exists(pathsProvider.PackageInfoFilePath))
                    {
                        if (File.Exists(pathsProvider.ManifestFilePath))
                            File.Delete(pathsProvider.ManifestFilePath);
                        FileUtils.MoveSafe(pathsProvider.PackageInfoFilePath, pathsProvider.ManifestFilePath, true);
                    }
                }
                catch
                {
                    return CommissioningStrings.UnzipFailed;
                }
                finally
                {
                    // The package file is deleted after every attempt (success, failure or
                    // cancel), so a bad archive is not retried.
                    if (File.Exists(resolvedFile))
                        FileUtils.DeleteSafe(resolvedFile);
                }
            }
#endregion
            // Groups file entries by their first path segment and writes each group to that
            // folder's FILES_INFO. For example, "docs/a.pdf" and "docs\b.pdf" both go to
            // VersionFolder/docs/.filesInfo.txt. Keys that resolve outside VersionFolder, such as
            // "..", are skipped.
            fileInfoResponse?.FileListInfo?.GroupBy(f => f.PacketPath.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "").Where(g => IsInsideFolder(pathsProvider.VersionFolder, System.IO.Path.Combine(pathsProvider.VersionFolder, g.Key, FILES_INFO))).ForEach(g => File.WriteAllText(System.IO.Path.Combine(pathsProvider.VersionFolder, g.Key, FILES_INFO), JsonConvert.SerializeObject(new PacketFileInfoResponse(g.ToArray()))));
#endregion

            // Success requires an installed manifest. Deleting the lock file marks the run as
            // finished.
            if (File.Exists(pathsProvider.ManifestFilePath) && File.Exists(pathsProvider.PackageLockFilePath))
            {
                File.Delete(pathsProvider.PackageLockFilePath);
                return null;
            }

            // Without a manifest the folder is unusable and is removed. The message differs
            // depending on whether the device is currently connected.
            if (Directory.Exists(pathsProvider.VersionFolder))
                Directory.Delete(pathsProvider.VersionFolder, true);
            return await platformService.IsConnectedAsync(5000) ? CommissioningStrings.InvalidContent : CommissioningStrings.UnableToDownloadContent + Environment.NewLine + CommissioningStrings.PleaseCheckYourInternetConnection;
        }

        /// <summary>
        /// Manifest of the extracted, installed content, loaded from ManifestFilePath.
        /// </summary>
        public static ProductManifest GetCurrentRevision(WorkspacePathsProvider pathsProvider)
        {
            return ProductManifest.Load(pathsProvider.ManifestFilePath);
        }

        /// <summary>
        /// Pending manifest written just before a download. It exists only until its package is
        /// extracted.
        /// </summary>
        public static ProductManifest GetLocalPackageRevision(WorkspacePathsProvider pathsProvider)
        {
            return ProductManifest.Load(pathsProvider.PackageInfoFilePath);
        }

        /// <summary>
        /// The manifest is written only after extraction succeeds, so a VersionFolder without one
        /// is treated as incomplete and deleted.
        /// </summary>
        public static void DeleteInvalidPackageFolder(WorkspacePathsProvider pathsProvider)
        {
            if (Directory.Exists(pathsProvider.VersionFolder) && !File.Exists(pathsProvider.ManifestFilePath))
            {
                Directory.Delete(pathsProvider.VersionFolder, true);
            }
        }

        /// <summary>
        /// A lock file left behind means an earlier EnsureWorkspacePackage did not reach success.
        /// Every package file, the lock included, is removed.
        /// </summary>
        public static void DeleteInvalidPackages(WorkspacePathsProvider pathsProvider)
        {
            if (File.Exists(pathsProvider.PackageLockFilePath))
                DeletePackages(pathsProvider, true);
        }

        /// <summary>
        /// Deletes top-level files in ProductPath whose path starts with VersionFolder plus a dot.
        /// For example, with VersionFolder "/c/p/v1", the files "/c/p/v1.zip" and "/c/p/v1.zip.tmp"
        /// match, but "/c/p/v10.zip" does not. The lock file is kept unless FullClear is set.
        /// </summary>
        public static void DeletePackages(WorkspacePathsProvider pathsProvider, bool FullClear = false)
        {
            if (Directory.Exists(pathsProvider.ProductPath))
            {
                Directory.GetFiles(pathsProvider.ProductPath).Where(file => file.StartsWith(pathsProvider.VersionFolder + ".")).ForEach(file => { if (FullClear || file != pathsProvider.PackageLockFilePath) File.Delete(file); });
            }
        }

        /// <summary>
        /// "v1.2", which starts with "v" and has no underscore, gives "1.2". "M01_v1.2" gives the
        /// text after the last "_v", also "1.2". Any other name gives null.
        /// </summary>
        public static string GetVersionFromName(string name)
        {
            if (name.StartsWith(VERSION_PREFIX) && !name.Contains(SEPARATOR))
            {
                return name.Substring(VERSION_PREFIX.Length);
            }
            else if (name.Contains(PACKAGE_FILE_VERSION_PREFIX))
            {
                return (name.Split(new string[] { PACKAGE_FILE_VERSION_PREFIX }, StringSplitOptions.None)).Last();
            }
            return null;
        }

        /// <summary>
        /// Cuts at the last underscore of any kind. For example, "M01_v1.2" gives "M01". Names
        /// without "_v" give null.
        /// </summary>
        public static string GetMachineCodeFromName(string name)
        {
            if (name.Contains(PACKAGE_FILE_VERSION_PREFIX))
            {
                return name.Substring(0, name.LastIndexOf(SEPARATOR));
            }
            return null;
        }

        /// <summary>
        /// Rebuilds path providers for everything cached under CloudCacheDir. Only project folders
        /// whose name is 73 characters long are read: two 36-character GUID strings with one
        /// character between them. The first GUID is the OEM id and the last is the project id.
        /// </summary>
        public static IList<WorkspacePathsProvider> GetAllLocalManagedPaths()
        {
            var paths = new List<WorkspacePathsProvider>();
            var guidLength = Guid.Empty.ToString().Length;

            foreach (var project in Directory.GetDirectories(CommissioningConstants.CloudCacheDir, "*", SearchOption.TopDirectoryOnly))
            {
                var directoryName = Path.GetFileName(project);
                if (directoryName.Length == guidLength * 2 + 1)
                {
                    var oemId = directoryName.Substring(0, guidLength);
                    var projectId = directoryName.Substring(directoryName.Length - guidLength);

                    // Every version subfolder yields a provider, with version and machine code
                    // parsed from its name.
                    foreach (var directory in Directory.GetDirectories(project, "*", SearchOption.TopDirectoryOnly))
                    {
                        var path = new WorkspacePathsProvider() { AppFolder = CommissioningConstants.CloudCacheDir };
                        path.SetProductPath(oemId, projectId, GetVersionFromName(Path.GetFileName(directory)), GetMachineCodeFromName(Path.GetFileName(directory)));
                        paths.Add(path);
                    }
                    
                    // Loose files count when they are a package with a sibling .xml file of the
                    // same name, or a .lock file. For example, "M01_v1.2.zip" yields version "1.2"
                    // and machine code "M01".
                    foreach (var file in Directory.GetFiles(project, "*", SearchOption.TopDirectoryOnly))
                    {
                        if ((MANAGED_CLOUD_EXTENSIONS.Any(extension => Path.GetExtension(file) == extension) && File.Exists(Path.ChangeExtension(file, ".xml"))) ||
                            Path.GetExtension(file) == ".lock")
                        {
                            var path = new WorkspacePathsProvider() { AppFolder = CommissioningConstants.CloudCacheDir };
                            path.SetProductPath(oemId, projectId, GetVersionFromName(Path.GetFileNameWithoutExtension(file)), GetMachineCodeFromName(Path.GetFileNameWithoutExtension(file)));
                            paths.Add(path);
                        }
                    }                        
                }
            }
            // A folder and its package files often describe the same version, so one provider is
            // kept per OEM, product, version and machine key.
            return paths.DistinctBy(item => item.OemId + "-" + item.ProductId + "-" + item.ProjectVersion + "-" + item.MachineCode).ToList();
        }

        /// <summary>
        /// Returns package files whose path without its last extension equals VersionFolder, or an
        /// empty list, never null. "/c/p/v1.zip" matches, while "/c/p/v1.zip.tmp" reduces to
        /// "/c/p/v1.zip" and is skipped.
        /// </summary>
        public static IList<string> GetLocalPackages(WorkspacePathsProvider pathsProvider)
        {
            IList<string> filePackages = null;
            if (Directory.Exists(pathsProvider.ProductPath))
            {
                filePackages = new List<string>(Directory.GetFiles(pathsProvider.ProductPath).Where((file) => Path.ChangeExtension(file, null) == pathsProvider.VersionFolder && MANAGED_CLOUD_EXTENSIONS.Any(extension => Path.GetExtension(file) == extension)));
            }

            return filePackages ?? new List<string>();
        }

        /// <summary>
        /// Compares local state with the newest server packet without changing any files. Returns
        /// whether they differ, together with the packet revision ID, which is -1 when no packet is
        /// found.
        /// </summary>
        public static async Task<(bool, int)> UpdateAvailable(WorkspacePathsProvider pathsProvider, string environment, string tenant, string token)
        {
            var currentManifest = GetCurrentRevision(pathsProvider);
            var localManifest = GetLocalPackageRevision(pathsProvider);
            if (localManifest != null)
            {
                if (currentManifest?.ProjectVersion != localManifest?.ProjectVersion || currentManifest?.PackageRevision != localManifest?.PackageRevision)
                {
                    // A differing pending manifest counts as current only when no lock file
                    // exists, that is, once its download has finished.
                    if (!File.Exists(pathsProvider.PackageLockFilePath))
                        currentManifest = localManifest;
                }
            }

            var packet = await ListPackets(pathsProvider, environment, tenant, token);
            var packetRevision = packet?.PacketRevisionID ?? -1;
            // Uses the same case-insensitive test as EnsureWorkspacePackage. Project version,
            // revision code, or a set linked revision that differs all mean an update is
            // available.
            return (packet != null && (currentManifest == null || String.Compare(currentManifest.ProjectVersion, packet.ProjectVersion, true) != 0 || String.Compare(currentManifest.PackageRevision, packet.RevisionCode, true) != 0 || (!string.IsNullOrWhiteSpace(currentManifest.LinkedRevision) ? String.Compare(currentManifest.LinkedRevision, packet.LinkedRevision, true) != 0 : false)), packetRevision);
        }
    }
}
