using System.Collections.Generic;
using System.Globalization;
using CsvHelper.Configuration;

namespace ObvaVex.Utils
{
    /// <summary>Writes records to CSV files.</summary>
    public static class CsvFileExtensions
    {
        /// <summary>Writes <paramref name="records"/> to the CSV file <paramref name="filePath"/>, fields separated by <paramref name="delimiter"/>.</summary>
        public static void ToCsv<T>(this IEnumerable<T> records, string filePath, string delimiter)
        {
            CsvUtils.ToCsv(records, filePath, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = delimiter });
        }
    }
}
