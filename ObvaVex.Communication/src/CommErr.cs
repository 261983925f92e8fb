using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObvaVex.Communication
{
    /// <summary>
    /// The texts of the <see cref="Err"/> codes. A layer that fails calls <see cref="SetErr"/> with the details of the
    /// failure and returns the code; whoever reports the code later gets a text with those details from
    /// <see cref="GetErrDescr"/>. The text of <see cref="Err.Ok"/> is null, so callers test success with
    /// string.IsNullOrEmpty.
    /// </summary>
    public static class CommErr
    {
        private const string KeyPrefix = "Err_";

        private static readonly Regex Placeholder = new Regex(@"\{(\d+)[^}]*\}", RegexOptions.Compiled);

        /// <summary>The details of the last failure of each code, until its text is taken.</summary>
        private static readonly ConcurrentDictionary<Err, object[]> details = new ConcurrentDictionary<Err, object[]>();

        /// <summary>Records the details of a failure for the text of <paramref name="err"/>, and returns <paramref name="err"/>.</summary>
        public static Err SetErr(Err err, params object[] args)
        {
            if (args != null && args.Length > 0)
                details[err] = args;
            else
                details.TryRemove(err, out _);
            return err;
        }

        /// <summary>
        /// The text of <paramref name="err"/> in the UI culture (null for <see cref="Err.Ok"/>), filled with
        /// <paramref name="args"/>, or when there are none with the details its last <see cref="SetErr"/> recorded.
        /// </summary>
        public static string GetErrDescr(Err err, params object[] args)
        {
            if (err == Err.Ok)
                return null;

            details.TryRemove(err, out object[] recorded);
            if (args == null || args.Length == 0)
                args = recorded ?? new object[0];

            string text = Resources.Resources.ResourceManager.GetString(KeyPrefix + err);
            if (string.IsNullOrEmpty(text))
                text = Enum.IsDefined(typeof(Err), err) ? err.ToString().Replace('_', ' ') : string.Format(CultureInfo.InvariantCulture, "Error {0}", (int)err);

            return Fill(text, args);
        }

        /// <summary>Fills the placeholders of <paramref name="text"/>: a missing value shows as "?", values beyond the placeholders follow in brackets before the final period.</summary>
        private static string Fill(string text, object[] args)
        {
            int needed = Placeholder.Matches(text).Cast<Match>().Select(match => int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) + 1).DefaultIfEmpty(0).Max();
            object[] values = Enumerable.Range(0, needed).Select(i => i < args.Length ? args[i] : "?").ToArray();
            string result = string.Format(CultureInfo.CurrentCulture, text, values);
            if (args.Length > needed)
            {
                string extra = " (" + string.Join(", ", args.Skip(needed)) + ")";
                result = result.EndsWith(".", StringComparison.Ordinal) ? result.Substring(0, result.Length - 1) + extra + "." : result + extra;
            }
            return result;
        }
    }
}
