using System;
using System.IO;
using System.Linq;

namespace ObvaVex.Utils
{
    /// <summary>
    /// A folder of files kept by key (the key is the file name, so it must be a valid one); when more than the
    /// maximum are kept, the ones used longest ago are deleted.
    /// </summary>
    public class FileCacheManager
    {
        private readonly object syncLock = new object();

        /// <param name="directory">The cache folder; made when missing.</param>
        /// <param name="maxEntries">How many files the cache keeps.</param>
        public FileCacheManager(string directory, int maxEntries)
        {
            Directory = directory;
            MaxEntries = Math.Max(1, maxEntries);
        }

        /// <summary>The cache folder.</summary>
        public string Directory { get; }

        /// <summary>How many files the cache keeps.</summary>
        public int MaxEntries { get; }

        /// <summary>The path of the file kept for <paramref name="key"/>, or null when there is none.</summary>
        public string Retrieve(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return null;

            lock (syncLock)
            {
                string path = Path.Combine(Directory, key);
                if (!File.Exists(path))
                    return null;

                try
                {
                    File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
                }
                catch (Exception)
                {
                }
                return path;
            }
        }

        /// <summary>Keeps <paramref name="data"/> for <paramref name="key"/>; returns whether it was written.</summary>
        public bool Store(string key, byte[] data)
        {
            if (string.IsNullOrWhiteSpace(key) || data == null)
                return false;

            lock (syncLock)
            {
                try
                {
                    DirectoryUtils.CreateSafe(Directory);
                    string path = Path.Combine(Directory, key);
                    File.WriteAllBytes(path, data);
                    File.SetLastAccessTimeUtc(path, DateTime.UtcNow);

                    foreach (FileInfo old in new DirectoryInfo(Directory).GetFiles()
                        .OrderByDescending(file => file.LastAccessTimeUtc).ThenByDescending(file => file.LastWriteTimeUtc).Skip(MaxEntries))
                        FileUtils.DeleteSafe(old.FullName);

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
