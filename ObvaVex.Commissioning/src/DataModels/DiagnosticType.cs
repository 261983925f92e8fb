namespace ObvaVex.Commissioning.DataModels {

    /// <summary>
    /// The kind of a diagnostic entry.
    /// </summary>
    public enum DiagnosticType {

        /// <summary>
        /// An information message.
        /// </summary>
        Message,

        /// <summary>
        /// A warning: the operation went on.
        /// </summary>
        Warning,

        /// <summary>
        /// An error.
        /// </summary>
        Error,
    }
}
