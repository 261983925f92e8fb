using System;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.UI
{
    /// <summary>
    /// Reads URL query strings.
    /// </summary>
    public static class QueryStringExtensions
    {
        /// <summary>
        /// The parameters of a query string such as <c>code=1&amp;state=a%20b</c> (a leading '?' is allowed), with their
        /// names and values unescaped; a name given twice keeps its last value, a name without '=' has an empty value.
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(this string query)
        {
            var parameters = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query))
                return parameters;

            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = Unescape(equals < 0 ? pair : pair.Substring(0, equals));
                string value = equals < 0 ? string.Empty : Unescape(pair.Substring(equals + 1));
                parameters[name] = value;
            }

            return parameters;
        }

        private static string Unescape(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));
    }
}
