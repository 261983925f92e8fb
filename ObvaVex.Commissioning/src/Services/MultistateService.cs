using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// The multistate tables of a content package (its "multistate" folder): named lists of values with a text each,
    /// and the variables that show their value through one of the lists. The folder holds three kinds of CSV file
    /// (fields separated by ';' or ','; lines that are empty or start with '#' are skipped):
    /// <list type="bullet">
    /// <item><c>enums.csv</c>: <c>list name;value;text key</c>, one line per value;</item>
    /// <item><c>vars.csv</c>: <c>variable name;list name</c>;</item>
    /// <item><c>descr*.csv</c>: the texts, a first line <c>key;language;language...</c> (as "en;it"), then
    /// <c>text key;text;text...</c>. A key without text stands for itself.</item>
    /// </list>
    /// A first line whose value is not a number is taken as a header and skipped. Registered as a singleton.
    /// </summary>
    public class MultistateService
    {
        private const string DEFINITION_FILE = "enums.csv";
        private const string ASSOCIATION_FILE = "vars.csv";
        private const string LABEL_FILES_PATTERN = "descr*.csv";

        private readonly object syncRoot = new object();
        private Dictionary<string, List<KeyValuePair<string, string>>> enums = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads the tables of <paramref name="folder"/>, in place of those loaded before; with no folder, no table is left.
        /// </summary>
        public void Load(string folder)
        {
            var newEnums = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
            var newVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                var labels = LoadLabels(folder);

                var definitions = Path.Combine(folder, DEFINITION_FILE);
                if (File.Exists(definitions))
                {
                    var rows = ReadRows(definitions);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var row = rows[i];
                        if (row.Length < 2 || string.IsNullOrWhiteSpace(row[0]) || (i == 0 && !IsNumber(row[1])))
                        {
                            continue;
                        }

                        var key = row.Length > 2 ? row[2] : row[1];
                        var text = labels.TryGetValue(key, out string label) && !string.IsNullOrEmpty(label) ? label : key;
                        if (!newEnums.TryGetValue(row[0], out var values))
                        {
                            newEnums[row[0]] = values = new List<KeyValuePair<string, string>>();
                        }
                        values.Add(new KeyValuePair<string, string>(row[1], text));
                    }
                }

                var associations = Path.Combine(folder, ASSOCIATION_FILE);
                if (File.Exists(associations))
                {
                    foreach (var row in ReadRows(associations))
                    {
                        if (row.Length >= 2 && newEnums.ContainsKey(row[1]))
                        {
                            newVariables[row[0]] = row[1];
                        }
                    }
                }
            }

            lock (syncRoot)
            {
                enums = newEnums;
                variables = newVariables;
            }
        }

        /// <summary>
        /// Forgets the loaded tables.
        /// </summary>
        public void Unload() => Load(null);

        /// <summary>
        /// Whether the variable named <paramref name="varName"/> shows its value through a table.
        /// </summary>
        public bool HasMultistate(string varName) => GetValues(varName) is object;

        /// <summary>
        /// The values of the table of <paramref name="parameter"/>: the value as text (key) and its text (value),
        /// in the table's order; empty when the parameter has no table.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetMultistateValues(Parameter parameter)
            => (IEnumerable<KeyValuePair<string, string>>)GetValues(parameter?.Name) ?? new KeyValuePair<string, string>[0];

        /// <summary>
        /// The value of the entry <paramref name="key"/> (a value or a text of the table) of the variable's table;
        /// <paramref name="key"/> itself when the table does not hold it.
        /// </summary>
        public string GetValueFromEnum(string varName, string key)
        {
            var values = GetValues(varName);
            if (values is null || key is null)
            {
                return key;
            }

            if (values.Any(v => v.Key == key))
            {
                return key;
            }

            var match = values.FirstOrDefault(v => string.Equals(v.Value, key, StringComparison.CurrentCultureIgnoreCase));
            return match.Key ?? key;
        }

        /// <summary>
        /// The text of <paramref name="value"/> in the variable's table; numbers match whatever their notation
        /// ("1" and "1.0"), a BOOL also as TRUE/FALSE against 1/0. <paramref name="value"/> itself when the table
        /// does not hold it.
        /// </summary>
        public string GetEnumFromValue(string varName, string value, DataKind dataKind)
        {
            var values = GetValues(varName);
            if (values is null || value is null)
            {
                return value;
            }

            var number = ToNumber(value, dataKind);
            foreach (var entry in values)
            {
                if (entry.Key == value || (number.HasValue && ToNumber(entry.Key, dataKind) == number))
                {
                    return entry.Value;
                }
            }

            return value;
        }

        private List<KeyValuePair<string, string>> GetValues(string varName)
        {
            if (varName is null)
            {
                return null;
            }

            lock (syncRoot)
            {
                return variables.TryGetValue(varName, out string list) && enums.TryGetValue(list, out var values) ? values : null;
            }
        }

        private static decimal? ToNumber(string text, DataKind dataKind)
        {
            text = text.Trim().Trim('\'');
            if (dataKind.MatchWith(DataKind.BOOL))
            {
                if (string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase))
                {
                    return 1;
                }
                if (string.Equals(text, bool.FalseString, StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }
            }

            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number) ? number : (decimal?)null;
        }

        private static bool IsNumber(string text)
            => decimal.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        // Texts of the current UI language (two letters), else of the first language of each file.
        private static Dictionary<string, string> LoadLabels(string folder)
        {
            var labels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.GetFiles(folder, LABEL_FILES_PATTERN))
            {
                var rows = ReadRows(file);
                if (rows.Count == 0)
                {
                    continue;
                }

                var languages = rows[0].Select(l => l.Trim()).ToList();
                int column = languages.FindIndex(1, l => string.Equals(l.Split('-')[0], DateUtils.ISOLanguage, StringComparison.OrdinalIgnoreCase));
                if (column < 0)
                {
                    column = 1;
                }

                foreach (var row in rows.Skip(1))
                {
                    var text = row.Length > column && !string.IsNullOrEmpty(row[column]) ? row[column] : (row.Length > 1 ? row[1] : null);
                    if (!string.IsNullOrEmpty(text))
                    {
                        labels[row[0]] = text;
                    }
                }
            }
            return labels;
        }

        private static List<string[]> ReadRows(string path)
        {
            var rows = new List<string[]>();
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                rows.Add(SplitLine(line, line.Contains(";") ? ';' : ','));
            }
            return rows;
        }

        // Splits a CSV line; a field in double quotes may hold the separator, and "" stands for a quote.
        private static string[] SplitLine(string line, char separator)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == separator)
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString().Trim());
            return fields.ToArray();
        }
    }
}
