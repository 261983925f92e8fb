namespace ObvaVex.Commissioning.DataModels {
    using System;

    /// <summary>
    /// A diagnostic entry: a message, warning or error raised by an operation, optionally about a parameter.
    /// </summary>
    public class Diagnostic {

        /// <summary>
        /// The moment the entry was added.
        /// </summary>
        public DateTime Time { get; }

        /// <summary>
        /// The entry kind.
        /// </summary>
        public DiagnosticType Type { get; }

        /// <summary>
        /// The text of the entry.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The name of the parameter concerned, or null.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The value concerned, or null.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// The value it was changed to (a converted value), or null.
        /// </summary>
        public string NewValue { get; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="type">The entry kind.</param>
        /// <param name="description">The text.</param>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The value.</param>
        /// <param name="newValue">The changed value.</param>
        public Diagnostic(DiagnosticType type, string description, string name = null, string value = null, string newValue = null) {
            this.Time = DateTime.Now;
            this.Type = type;
            this.Description = description;
            this.Name = name;
            this.Value = value;
            this.NewValue = newValue;
        }

        /// <summary>
        /// Returns the kind and the text.
        /// </summary>
        public override string ToString() {
            return $"{this.Type}: {this.Description}";
        }
    }
}
