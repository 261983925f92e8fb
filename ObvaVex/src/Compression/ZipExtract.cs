namespace ObvaVex.Compression
{
    /// <summary>The outcome of extracting a zip archive.</summary>
    public class ZipExtract
    {
        /// <summary>Whether the archive was extracted.</summary>
        public bool Success { get; set; }

        /// <summary>Why it was not, or null.</summary>
        public string Error { get; set; }

        /// <summary>How many files were written.</summary>
        public int ExtractedFiles { get; set; }
    }
}
