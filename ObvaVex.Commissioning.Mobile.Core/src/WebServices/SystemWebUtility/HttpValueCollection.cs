using System;
using System.Collections.Specialized;
using System.Net;

namespace ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility
{
    /// <summary>
    /// The fields of a query string or of a form-encoded body ("a=1&amp;b=2&amp;b=3"): a name can repeat (GetValues
    /// gives each value, the indexer joins them with ','), names compare ignoring case. The replacement for
    /// System.Web's collection of the same name.
    /// </summary>
    public class HttpValueCollection : NameValueCollection
    {
        public HttpValueCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Parses <paramref name="query"/> (without the leading '?').
        /// </summary>
        /// <param name="query">The query string or form body</param>
        /// <param name="urlencoded">Whether names and values are URL-encoded ('+' for space, %XX)</param>
        public HttpValueCollection(string query, bool urlencoded)
            : this()
        {
            if (!string.IsNullOrEmpty(query))
                FillFromString(query, urlencoded);
        }

        /// <summary>
        /// Whether the collection has a field named <paramref name="name"/>.
        /// </summary>
        public bool ContainsKey(string name)
        {
            return Get(name) != null;
        }

        private void FillFromString(string query, bool urlencoded)
        {
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                    continue;

                int equal = pair.IndexOf('=');
                string name = equal < 0 ? null : pair.Substring(0, equal);
                string value = equal < 0 ? pair : pair.Substring(equal + 1);
                if (urlencoded)
                {
                    name = name == null ? null : WebUtility.UrlDecode(name);
                    value = WebUtility.UrlDecode(value);
                }
                Add(name, value);
            }
        }
    }
}
