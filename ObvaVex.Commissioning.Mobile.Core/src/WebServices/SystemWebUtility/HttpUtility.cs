/*
 * Parses a URL query string into an HttpValueCollection, accepting it with or without one leading
 * '?'. A null query throws ArgumentNullException.
 */
using System;
using System.Collections.Specialized;

namespace ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility
{
    public sealed class HttpUtility
    {
        /// <summary>
        /// The se replacement for the System.Web.HttpUtility.ParseQueryString method
        /// </summary>
        /// <param name="query">string query</param>
        /// <returns>NameValueCollection</returns>
        public static HttpValueCollection ParseQueryString(string query)
        {
            if (query == null)
                throw new ArgumentNullException("query");
            // Example: "?a=1&b=2" becomes "a=1&b=2", and an empty string is passed on unchanged.
            if (query.Length > 0 && query[0] == '?')
                query = query.Substring(1);
            return new HttpValueCollection(query, true);
        }
    }
}
