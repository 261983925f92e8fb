namespace ObvaVex.Commissioning.DataModels {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// The ordered list of the messages, warnings and errors that an operation raised.
    /// </summary>
    public class DiagnosticsContainer : IEnumerable<Diagnostic> {

        /// <summary>
        /// The entries, in the order they were added.
        /// </summary>
        private readonly List<Diagnostic> items = new List<Diagnostic>();

        /// <summary>
        /// The lock on <see cref="items"/>.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The warnings and errors, in the order they were added.
        /// </summary>
        public IEnumerable<Diagnostic> Issues {
            get {
                lock (syncRoot)
                    return items.Where(item => item.Type != DiagnosticType.Message).ToArray();
            }
        }

        /// <summary>
        /// Whether an error was added.
        /// </summary>
        public bool HasErrors {
            get {
                lock (syncRoot)
                    return items.Any(item => item.Type == DiagnosticType.Error);
            }
        }

        /// <summary>
        /// Whether an error or a warning was added.
        /// </summary>
        public bool HasErrorsOrWarnings {
            get {
                lock (syncRoot)
                    return items.Any(item => item.Type != DiagnosticType.Message);
            }
        }

        /// <summary>
        /// Adds an information message.
        /// </summary>
        /// <param name="description">The text.</param>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The value.</param>
        public void AddMessage(string description, string name = null, string value = null) {
            Add(new Diagnostic(DiagnosticType.Message, description, name, value));
        }

        /// <summary>
        /// Adds a warning.
        /// </summary>
        /// <param name="description">The text.</param>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The value.</param>
        /// <param name="newValue">The value it was changed to.</param>
        public void AddWarning(string description, string name = null, string value = null, string newValue = null) {
            Add(new Diagnostic(DiagnosticType.Warning, description, name, value, newValue));
        }

        /// <summary>
        /// Adds an error.
        /// </summary>
        /// <param name="description">The text.</param>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The value.</param>
        /// <param name="newValue">The value it was changed to.</param>
        public void AddError(string description, string name = null, string value = null, string newValue = null) {
            Add(new Diagnostic(DiagnosticType.Error, description, name, value, newValue));
        }

        /// <summary>
        /// Adds an entry.
        /// </summary>
        /// <param name="diagnostic">The entry.</param>
        public void Add(Diagnostic diagnostic) {
            lock (syncRoot)
                items.Add(diagnostic);
        }

        /// <summary>
        /// Removes every entry.
        /// </summary>
        public void Clear() {
            lock (syncRoot)
                items.Clear();
        }

        /// <summary>
        /// Writes the entries to a CSV file (semicolon separated), after a first line with the title.
        /// </summary>
        /// <param name="path">The file path; its folder is created when missing.</param>
        /// <param name="title">The title line, or null for none.</param>
        public void Save(string path, string title = null) {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            StringBuilder text = new StringBuilder();
            if (title != null)
                text.AppendLine(Quote(title));
            text.AppendLine("Time;Type;Description;Name;Value;NewValue");
            foreach (Diagnostic item in this)
                text.AppendLine(string.Join(";", Quote(item.Time.ToString("yyyy-MM-dd HH:mm:ss")), Quote(item.Type.ToString()),
                    Quote(item.Description), Quote(item.Name), Quote(item.Value), Quote(item.NewValue)));
            File.WriteAllText(path, text.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Returns a snapshot enumerator of the entries.
        /// </summary>
        public IEnumerator<Diagnostic> GetEnumerator() {
            lock (syncRoot)
                return items.ToList().GetEnumerator();
        }

        /// <summary>
        /// Returns a snapshot enumerator of the entries.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Quotes a CSV field when it holds a separator, a quote or a line break.
        /// </summary>
        private static string Quote(string field) {
            if (string.IsNullOrEmpty(field))
                return string.Empty;
            if (field.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0)
                return field;
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
