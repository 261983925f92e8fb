using System;
using System.Collections.Generic;
using System.IO;

namespace ObvaVex.Commissioning.Mobile.WebServices
{
    /// <summary>
    /// Content types of the files the local server hands to the web view, chosen by file extension.
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>Type of a file whose extension is not in the table.</summary>
        public const string DEFAULT_MIME_TYPE = "application/octet-stream";

        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".css", "text/css" },
            { ".js", "application/javascript" },
            { ".mjs", "application/javascript" },
            { ".json", WebServicesConstants.JSON_CONTENT_TYPE },
            { ".map", WebServicesConstants.JSON_CONTENT_TYPE },
            { ".xml", "text/xml" },
            { ".txt", "text/plain" },
            { ".csv", WebServicesConstants.CSV_CONTENT_TYPE },
            { ".pdf", WebServicesConstants.PDF_CONTENT_TYPE },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".ico", "image/x-icon" },
            { ".svg", "image/svg+xml" },
            { ".webp", "image/webp" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
            { ".otf", "font/otf" },
            { ".eot", "application/vnd.ms-fontobject" },
            { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" },
            { ".mp4", "video/mp4" },
            { ".webm", "video/webm" },
            { ".zip", "application/zip" },
            { ".gz", "application/gzip" },
        };

        /// <summary>
        /// Gets the content type for <paramref name="path"/> (a file name or a URL path) from its extension;
        /// <see cref="DEFAULT_MIME_TYPE"/> when the extension is missing or unknown.
        /// </summary>
        public static string GetMimeType(string path)
        {
            if (string.IsNullOrEmpty(path))
                return DEFAULT_MIME_TYPE;

            int query = path.IndexOfAny(new[] { '?', '#' });
            if (query >= 0)
                path = path.Substring(0, query);

            string extension = Path.GetExtension(path);
            return !string.IsNullOrEmpty(extension) && mimeTypes.TryGetValue(extension, out string mimeType)
                ? mimeType
                : DEFAULT_MIME_TYPE;
        }
    }
}
