using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Writes records as CSV text (through CsvHelper): one row per record, one column per public property.
    /// </summary>
    public static class CsvExtensions
    {
        /// <summary>
        /// Gets <paramref name="records"/> as CSV text.
        /// </summary>
        /// <param name="records">Records to write (null: none)</param>
        /// <param name="configuration">Settings (null: <see cref="CsvUtils.GetDefaultConfiguration"/>)</param>
        public static string ToCsv<T>(this IEnumerable<T> records, CsvConfiguration configuration = null)
        {
            using (var writer = new StringWriter())
            {
                using (var csv = new CsvWriter(writer, configuration ?? CsvUtils.GetDefaultConfiguration(), true))
                    csv.WriteRecords(records ?? Enumerable.Empty<T>());
                return writer.ToString();
            }
        }

        /// <summary>
        /// Writes <paramref name="records"/> as CSV text (UTF-8, no byte order mark) to <paramref name="stream"/>,
        /// which is left open.
        /// </summary>
        /// <param name="records">Records to write (null: none)</param>
        /// <param name="stream">Stream to write to</param>
        /// <param name="configuration">Settings (null: <see cref="CsvUtils.GetDefaultConfiguration"/>)</param>
        public static void ToCsv<T>(this IEnumerable<T> records, Stream stream, CsvConfiguration configuration = null)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            using (var csv = new CsvWriter(writer, configuration ?? CsvUtils.GetDefaultConfiguration()))
                csv.WriteRecords(records ?? Enumerable.Empty<T>());
        }
    }
}
