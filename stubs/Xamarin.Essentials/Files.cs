// Stand-in for Xamarin.Essentials' Android layer: the app's files, the system's file picker (it returns the file the
// host names, none when it names none) and the share sheet (what is shared is copied into the Shared folder of the data
// directory, as the host's dialog service does).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>A file on the device.</summary>
    public abstract class FileBase
    {
        internal FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FileName { get; }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    /// <summary>A file to read.</summary>
    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath)
        {
        }
    }

    /// <summary>A file the user picked.</summary>
    public class FileResult : FileBase
    {
        internal FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    /// <summary>A file to share.</summary>
    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath)
        {
        }
    }

    /// <summary>The app's folders.</summary>
    public static class FileSystem
    {
        /// <summary>The app's data folder: the host's (ExternalFiles in the data directory).</summary>
        public static string AppDataDirectory => Phone.Folder("ExternalFiles");
    }

    /// <summary>The system's file picker.</summary>
    public static class FilePicker
    {
        /// <summary>The file the user picks: the one the host names, or null (canceled) when it names no file.</summary>
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            string picked = Phone.PickFile;
            Phone.Log($"pick file ({options?.PickerTitle}): {picked ?? "canceled"}");
            return Task.FromResult(string.IsNullOrEmpty(picked) || !File.Exists(picked) ? null : new FileResult(Path.GetFullPath(picked)));
        }
    }

    /// <summary>What the file picker shows.</summary>
    public class PickOptions
    {
        public string PickerTitle { internal get; set; }
    }

    /// <summary>The system's share sheet.</summary>
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request) => Copy(new[] { request.File });

        public static Task RequestAsync(ShareMultipleFilesRequest request) => Copy(request.Files);

        /// <summary>Shares <paramref name="files"/>: copies them into the Shared folder.</summary>
        private static Task Copy(IEnumerable<ShareFile> files)
        {
            string folder = Phone.Folder("Shared");
            foreach (ShareFile file in files)
            {
                File.Copy(file.FullPath, Path.Combine(folder, file.FileName), true);
                Phone.Log($"share {file.FileName}");
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>A file to share.</summary>
    public class ShareFileRequest
    {
        public ShareFileRequest(string title, ShareFile file) => File = file;

        internal ShareFile File { get; }
    }

    /// <summary>Files to share.</summary>
    public class ShareMultipleFilesRequest
    {
        public ShareMultipleFilesRequest(IEnumerable<ShareFile> files) => Files = files.ToList();

        internal List<ShareFile> Files { get; }
    }

    /// <summary>
    /// A mail message. Only named by a using alias of the app (MobileWorkspace.LogsAndAlarms.cs); the phone's mail goes through the
    /// host's mail sender.
    /// </summary>
    public class EmailMessage
    {
    }
}
