namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public enum ExportType
    {
        None,
        SendEmail,
        ShareWith
    }

    /// <summary>
    /// How the Y limits of the log graphs are chosen. Callers spell some members other ways: each member's comment lists them.
    /// </summary>
    public enum ExtentType
    {
        /// <summary>Limits from the preset or the data (also RoundedOffSourcePhysicalLimits).</summary>
        Default,
        /// <summary>One common range for all the series (also SourcePhysicalLimits).</summary>
        Auto,
        /// <summary>Limits typed by the user (also Custom).</summary>
        Manual
    }
}
