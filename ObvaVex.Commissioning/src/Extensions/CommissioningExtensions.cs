namespace ObvaVex.Commissioning.Extensions {
    using ObvaVex.Commissioning.DataModels;
    using ObvaVex.Components.Services;

    public static class CommissioningExtensions {

        /// <summary>
        /// Converts a diagnostic type to a dialog message type.
        /// </summary>
        /// <param name="diagnosticType">The diagnostic type.</param>
        /// <returns>The dialog message type.</returns>
        public static DialogMessageType ToDialogMessageType(this DiagnosticType diagnosticType) {
            switch (diagnosticType) {
                case DiagnosticType.Message:
                return DialogMessageType.Information;
                case DiagnosticType.Error:
                return DialogMessageType.Error;
                case DiagnosticType.Warning:
                return DialogMessageType.Warning;
                default:
                return DialogMessageType.None;
            }
        }

    }
}
