namespace ObvaVex.Commissioning.Mobile.UI
{
    /// <summary>
    /// Sizes shared by the views.
    /// </summary>
    public static class UIConstants
    {
        /// <summary>
        /// The widest a dialog may be, in device-independent units.
        /// </summary>
        public const double DIALOGS_MAX_WIDTH = 400;
    }
}
