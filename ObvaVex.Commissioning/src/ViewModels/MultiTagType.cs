namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// How the enabled tags filter the shown parameters.
    /// </summary>
    public enum MultiTagType
    {
        /// <summary>A parameter is shown if it has any of the enabled tags.</summary>
        OR,

        /// <summary>A parameter is shown only if it has all the enabled tags.</summary>
        AND,

        /// <summary>The filter is refreshed after the tags were edited; it selects as <see cref="OR"/> does.</summary>
        UPDATE
    }
}
