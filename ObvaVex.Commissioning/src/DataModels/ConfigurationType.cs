namespace ObvaVex.Commissioning.DataModels {

    /// <summary>
    /// The kind of a configuration (a set of parameter values).
    /// </summary>
    public enum ConfigurationType {

        /// <summary>
        /// A factory configuration: it comes with the product's content package (the mobile lists call it the default
        /// or standard one).
        /// </summary>
        Factory,

        /// <summary>
        /// A configuration the user created and keeps among their own files (also SEND: the current values saved to be
        /// sent or shared).
        /// </summary>
        Personal,

        /// <summary>
        /// A clone of a device: the values of its cloneable parameters together with the application, firmware and
        /// bootloader it ran.
        /// </summary>
        Cloned,

        /// <summary>
        /// The original configuration of the workspace: it is shown read-only and can't be copied.
        /// </summary>
        Original,
    }
}
