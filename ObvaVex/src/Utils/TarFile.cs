namespace ObvaVex.Utils
{
    /// <summary>A regular file read from a tar archive.</summary>
    public class TarFile
    {
        /// <summary>Creates a file entry.</summary>
        public TarFile(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }

        /// <summary>The entry's path inside the archive, with '/' separators.</summary>
        public string Name { get; }

        /// <summary>The file's bytes.</summary>
        public byte[] Content { get; }
    }
}
