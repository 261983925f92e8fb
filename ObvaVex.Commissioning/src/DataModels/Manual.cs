namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// An entry of the documents folder of a content package: a sub-folder, a PDF, an HTML manual or a link.
    /// </summary>
    public class Manual
    {
        /// <summary>
        /// The kind of a <see cref="Manual"/>.
        /// </summary>
        public enum ManualType
        {
            /// <summary>
            /// Not a document: a folder to browse (also the ".." entry back to the parent folder).
            /// </summary>
            NONE,
            /// <summary>
            /// A PDF file; <see cref="Path"/> is the file.
            /// </summary>
            PDF,
            /// <summary>
            /// An HTML manual; <see cref="Path"/> is the folder that holds its index.htm.
            /// </summary>
            HTML,
            /// <summary>
            /// A .link file; <see cref="Path"/> is the file, whose text is the web address.
            /// </summary>
            LINK,
        }

        /// <summary>
        /// Gets or sets the name shown: the file or folder name without extension.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path of the file or folder (see <see cref="ManualType"/>).
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the kind of entry.
        /// </summary>
        public ManualType Type { get; set; }

        /// <summary>
        /// Gets or sets whether the entry leads back to the parent folder.
        /// </summary>
        public bool IsBackFolder { get; set; }
    }
}
