/*
 * Shared constants for content types, HTTP method names, gzip header names, the index file name
 * and the URL separators.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices
{
    public class WebServicesConstants
    {
        public const string JSON_CONTENT_TYPE = "application/json";
        public const string PDF_CONTENT_TYPE = "application/pdf";
        public const string CSV_CONTENT_TYPE = "text/csv";
        public const string POST_METHOD = "POST";
        public const string GET_METHOD = "GET";
        public const string INDEX_FILE_NAME = "index.htm";
        public const string GZIP = "gzip";
        public const string CONTENT_ENCODING = "Content-Encoding";
        public const string ACCEPT_ENCODING = "Accept-Encoding";
        /// <summary>
        /// Separates name=value pairs in a request body or query.
        /// </summary>
        public const char BODY_SEPARATOR = '&';
        /// <summary>
        /// Separates the URL path from its query string.
        /// </summary>
        public const char BASE_URL_SEPARATOR = '?';
    }
}
