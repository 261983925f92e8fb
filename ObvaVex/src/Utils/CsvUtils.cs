using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Reading and writing of CSV files (through CsvHelper), with the settings the app uses everywhere.
    /// </summary>
    public static class CsvUtils
    {
        /// <summary>
        /// The default settings: invariant culture, ';' as delimiter, a header record.
        /// </summary>
        public static CsvConfiguration GetDefaultConfiguration()
        {
            return new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = ";",
                HasHeaderRecord = true,
            };
        }

        /// <summary>
        /// Reads a CSV table keyed by its first column: each row gives an entry whose key is its first field and whose
        /// values are the other fields, in order. The first row (the header) is the first entry. The delimiter is
        /// detected (';', ',' or tab); later rows with a key already read are skipped.
        /// </summary>
        /// <param name="filePath">Path of the CSV file (UTF-8)</param>
        public static Dictionary<string, List<string>> ReadFromCSV(string filePath)
        {
            var result = new Dictionary<string, List<string>>();
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = false,
                DetectDelimiter = true,
                DetectDelimiterValues = new[] { ";", ",", "\t" },
                BadDataFound = null,
                MissingFieldFound = null,
            };

            using (var reader = new StreamReader(filePath, Encoding.UTF8, true))
            using (var csv = new CsvReader(reader, configuration))
            {
                while (csv.Read())
                {
                    string[] fields = csv.Parser.Record;
                    if (fields == null || fields.Length == 0 || string.IsNullOrEmpty(fields[0]) || result.ContainsKey(fields[0]))
                        continue;

                    result.Add(fields[0], fields.Skip(1).ToList());
                }
            }
            return result;
        }

        /// <summary>
        /// Writes <paramref name="records"/> to a CSV file (UTF-8), one row per record, one column per public property.
        /// </summary>
        /// <param name="records">Records to write</param>
        /// <param name="filePath">Path of the file, overwritten</param>
        /// <param name="configuration">Settings (null: <see cref="GetDefaultConfiguration"/>)</param>
        public static void ToCsv<T>(IEnumerable<T> records, string filePath, CsvConfiguration configuration = null)
        {
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            using (var csv = new CsvWriter(writer, configuration ?? GetDefaultConfiguration()))
                csv.WriteRecords(records ?? Enumerable.Empty<T>());
        }
    }
}
