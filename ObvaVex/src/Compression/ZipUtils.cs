using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace ObvaVex.Compression
{
    /// <summary>Zip archives, over SharpZipLib.</summary>
    public static class ZipUtils
    {
        /// <summary>Reports the progress of the running operation, in entries.</summary>
        public static event EventHandler<ZipProgressEventArgs> Progress;

        /// <summary>Removes every <see cref="Progress"/> subscriber.</summary>
        public static void ResetProgressSubscriptions() => Progress = null;

        private static readonly ConditionalWeakTable<ZipOutputStream, StrongBox<long>> written = new ConditionalWeakTable<ZipOutputStream, StrongBox<long>>();

        /// <summary>
        /// Adds the file to the archive under its name, reading it with a buffer of <paramref name="bufferSizeKb"/> KB
        /// (0 for the default), and reports the entries written so far to the archive out of <paramref name="totalEntries"/>.
        /// </summary>
        public static void CompressFile(ZipOutputStream zipStream, string filePath, int bufferSizeKb, int totalEntries)
        {
            AddEntry(zipStream, filePath, Path.GetFileName(filePath), bufferSizeKb, totalEntries);
        }

        /// <summary>
        /// Adds every file under <paramref name="path"/> to the archive, named by the folder's name and the path below it,
        /// as <see cref="CompressFile"/> does for one file.
        /// </summary>
        public static void CompressFolder(string path, ZipOutputStream zipStream, int bufferSizeKb, int totalEntries, CancellationToken token)
        {
            string root = Path.GetDirectoryName(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                token.ThrowIfCancellationRequested();
                string name = Path.GetFullPath(file).Substring(root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                AddEntry(zipStream, file, name, bufferSizeKb, totalEntries);
            }
        }

        private static void AddEntry(ZipOutputStream zipStream, string filePath, string entryName, int bufferSizeKb, int totalEntries)
        {
            var file = new FileInfo(filePath);
            var entry = new ZipEntry(ZipEntry.CleanName(entryName)) { DateTime = file.LastWriteTime, Size = file.Length };
            zipStream.PutNextEntry(entry);
            var buffer = new byte[(bufferSizeKb > 0 ? bufferSizeKb : 4) * 1024];
            using (FileStream input = file.OpenRead())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    zipStream.Write(buffer, 0, read);
            }
            zipStream.CloseEntry();
            StrongBox<long> count = written.GetOrCreateValue(zipStream);
            count.Value++;
            Progress?.Invoke(null, new ZipProgressEventArgs(count.Value, totalEntries));
        }

        /// <summary>Extracts the zip file at <paramref name="zipFilePath"/>; see <see cref="ExtractZipFile(Stream, string, CancellationToken, string, string)"/>.</summary>
        public static ZipExtract ExtractZipFile(string zipFilePath, string targetDirectory, CancellationToken token, string rootFolder = null, string password = null)
        {
            Stream stream;
            try
            {
                stream = File.OpenRead(zipFilePath);
            }
            catch (Exception e)
            {
                return new ZipExtract { Success = false, Error = e.Message };
            }
            return ExtractZipFile(stream, targetDirectory, token, rootFolder, password);
        }

        /// <summary>
        /// Extracts a zip archive into <paramref name="targetDirectory"/>, keeping the entries' folders. The stream is
        /// closed afterwards. An entry whose path would leave the target folder fails the whole extraction.
        /// </summary>
        /// <param name="zipStream">The archive.</param>
        /// <param name="targetDirectory">The folder to extract into; it is created when missing.</param>
        /// <param name="token">Stops the extraction between two entries.</param>
        /// <param name="rootFolder">When set, only the entries under this top folder of the archive are extracted, and
        /// the archive must hold some.</param>
        /// <param name="password">The archive's password, or null.</param>
        /// <returns>Whether it succeeded, and the error otherwise.</returns>
        public static ZipExtract ExtractZipFile(Stream zipStream, string targetDirectory, CancellationToken token, string rootFolder = null, string password = null)
        {
            var result = new ZipExtract();
            if (zipStream == null)
            {
                result.Error = "no zip stream";
                return result;
            }

            try
            {
                Stream seekable = zipStream;
                if (!zipStream.CanSeek)
                {
                    seekable = new MemoryStream();
                    using (zipStream)
                        zipStream.CopyTo(seekable);
                    seekable.Position = 0;
                }

                string fullTarget = Path.GetFullPath(targetDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string rootPrefix = string.IsNullOrEmpty(rootFolder) ? null : rootFolder.Trim('/', '\\') + "/";

                using (var zipFile = new ZipFile(seekable) { IsStreamOwner = true })
                {
                    if (!string.IsNullOrEmpty(password))
                        zipFile.Password = password;

                    long total = zipFile.Count;
                    long done = 0;
                    bool foundRoot = rootPrefix == null;
                    Directory.CreateDirectory(fullTarget);

                    foreach (ZipEntry entry in zipFile)
                    {
                        token.ThrowIfCancellationRequested();
                        string name = entry.Name.Replace('\\', '/');

                        if (rootPrefix == null || name.StartsWith(rootPrefix, StringComparison.Ordinal) || name + "/" == rootPrefix)
                        {
                            foundRoot = true;
                            string path = Path.GetFullPath(Path.Combine(fullTarget, name));
                            if (!path.StartsWith(fullTarget, StringComparison.Ordinal) && path + Path.DirectorySeparatorChar != fullTarget)
                                throw new InvalidDataException("invalid entry name in zip file: " + entry.Name);

                            if (entry.IsDirectory)
                            {
                                Directory.CreateDirectory(path);
                            }
                            else if (entry.IsFile)
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(path));
                                using (Stream input = zipFile.GetInputStream(entry))
                                using (FileStream output = File.Create(path))
                                    input.CopyTo(output);
                                result.ExtractedFiles++;
                            }
                        }

                        Progress?.Invoke(null, new ZipProgressEventArgs(++done, total));
                    }

                    result.Success = foundRoot;
                }
            }
            catch (Exception e)
            {
                result.Success = false;
                result.Error = e.Message;
                zipStream.Dispose();
            }
            return result;
        }
    }
}
