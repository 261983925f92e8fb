namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// The state of the first-run setup wizard, kept in the registry under "FirstSetupStatus".
    /// </summary>
    public enum FirstSetupWizardStatus
    {
        /// <summary>
        /// Nothing stored yet.
        /// </summary>
        NotDefined,
        /// <summary>
        /// The wizard has been shown but not finished (also FIRST_BOOT).
        /// </summary>
        NotStarted,
        /// <summary>
        /// The wizard was finished or skipped (also FIRST_BOOT_COMPLETED).
        /// </summary>
        Completed,
    }
}
