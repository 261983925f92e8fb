using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace ObvaVex.Utils
{
    /// <summary>
    /// An INI file: named sections, each holding <c>key=value</c> lines in the order they were read or added.
    /// Lines starting with ';' or '#' are comments; keys are matched without regard to case.
    /// </summary>
    public class INIFile : IEnumerable<KeyValuePair<string, List<Tuple<string, string>>>>
    {
        private readonly string filePath;
        private Dictionary<string, List<Tuple<string, string>>> source;

        /// <summary>Creates an INI file read from <paramref name="filePath"/> on first use; empty when the path is null.</summary>
        public INIFile(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>The encoding of the file.</summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        /// <summary>The sections with their lines.</summary>
        public Dictionary<string, List<Tuple<string, string>>> Source => source ?? (source = Read());

        /// <summary>The section names.</summary>
        public List<string> Sections => Source.Keys.ToList();

        /// <summary>The lines of <paramref name="section"/>.</summary>
        public List<Tuple<string, string>> this[string section] => Source[section];

        /// <summary>Whether <paramref name="section"/> exists.</summary>
        public bool SectionExists(string section) => Source.ContainsKey(section);

        /// <summary>Adds <paramref name="section"/> if it is not there.</summary>
        public void Add(string section)
        {
            if (!Source.ContainsKey(section))
                Source.Add(section, new List<Tuple<string, string>>());
        }

        /// <summary>Sets <paramref name="key"/> of <paramref name="section"/> to <paramref name="value"/>, adding what is missing.</summary>
        public void Add(string section, string key, string value)
        {
            Add(section);
            List<Tuple<string, string>> lines = Source[section];
            int index = lines.FindIndex(item => string.Equals(item.Item1, key, StringComparison.OrdinalIgnoreCase));
            var line = Tuple.Create(key, value ?? string.Empty);
            if (index >= 0)
                lines[index] = line;
            else
                lines.Add(line);
        }

        /// <summary>Removes <paramref name="section"/>.</summary>
        public bool Remove(string section) => Source.Remove(section);

        /// <summary>The value of <paramref name="key"/> in <paramref name="section"/>, converted to <typeparamref name="T"/>; <paramref name="defaultValue"/> when it is missing or can't be converted.</summary>
        public T GetField<T>(string section, string key, T defaultValue = default(T))
        {
            if (!Source.TryGetValue(section, out List<Tuple<string, string>> lines))
                return defaultValue;
            Tuple<string, string> line = lines.FirstOrDefault(item => string.Equals(item.Item1, key, StringComparison.OrdinalIgnoreCase));
            if (line == null)
                return defaultValue;
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(line.Item2);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>Writes the sections back to the file this INI file was read from.</summary>
        public void Save() => Save(filePath);

        /// <summary>Writes the file to <paramref name="path"/>.</summary>
        public void Save(string path)
        {
            var builder = new StringBuilder();
            foreach (KeyValuePair<string, List<Tuple<string, string>>> section in Source)
            {
                builder.Append('[').Append(section.Key).AppendLine("]");
                foreach (Tuple<string, string> line in section.Value)
                    builder.Append(line.Item1).Append('=').AppendLine(line.Item2);
                builder.AppendLine();
            }
            File.WriteAllText(path, builder.ToString(), Encoding);
        }

        public IEnumerator<KeyValuePair<string, List<Tuple<string, string>>>> GetEnumerator() => Source.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private Dictionary<string, List<Tuple<string, string>>> Read()
        {
            var sections = new Dictionary<string, List<Tuple<string, string>>>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return sections;

            List<Tuple<string, string>> current = null;
            foreach (string rawLine in File.ReadAllLines(filePath, Encoding))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out current))
                        sections.Add(name, current = new List<Tuple<string, string>>());
                    continue;
                }
                int separator = line.IndexOf('=');
                if (separator < 0)
                    continue;
                // Keys before the first section belong to the section without a name ("").
                if (current == null && !sections.TryGetValue(string.Empty, out current))
                    sections.Add(string.Empty, current = new List<Tuple<string, string>>());
                current.Add(Tuple.Create(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim()));
            }
            return sections;
        }
    }
}
