using System;
using System.IO;
using System.Text;

namespace ObvaVex.Utils
{
    /// <summary>File helpers that report failure instead of throwing.</summary>
    public static class FileUtils
    {
        /// <summary>Deletes the file if it exists; returns whether it is gone afterwards.</summary>
        public static bool DeleteSafe(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
                return string.IsNullOrEmpty(path) || !File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Moves <paramref name="source"/> to <paramref name="destination"/>, creating its folder; an existing destination
        /// is replaced only when <paramref name="overwrite"/> is set. Returns whether the file was moved.
        /// </summary>
        public static bool MoveSafe(string source, string destination, bool overwrite)
        {
            try
            {
                if (!File.Exists(source))
                    return false;
                if (File.Exists(destination))
                {
                    if (!overwrite)
                        return false;
                    File.Delete(destination);
                }
                CreateParent(destination);
                File.Move(source, destination);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies <paramref name="source"/> to <paramref name="destination"/>, creating its folder; an existing destination
        /// is replaced only when <paramref name="overwrite"/> is set. Returns whether the file was copied.
        /// </summary>
        public static bool CopySafe(string source, string destination, bool overwrite)
        {
            try
            {
                if (!File.Exists(source) || (!overwrite && File.Exists(destination)))
                    return false;
                CreateParent(destination);
                File.Copy(source, destination, overwrite);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Creates an empty temporary file with a unique name and returns its path.</summary>
        public static string GetTempFile() => Path.GetTempFileName();

        /// <summary>Writes <paramref name="contents"/> to the file as UTF-8, creating its folder and replacing the file.</summary>
        public static void WriteAllText(string path, string contents)
        {
            CreateParent(path);
            File.WriteAllText(path, contents ?? string.Empty, new UTF8Encoding(false));
        }

        private static void CreateParent(string path)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }
    }
}
