using System;
using System.IO;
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
