using System;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Kind of a <see cref="CommissioningLayoutType.Custom"/> layout.
    /// </summary>
    public enum CustomLayoutType
    {
        None = 0,
        /// <summary>Parameters identified by <see cref="Targeting.Parameters_Code"/>.</summary>
        Parameters_Code = 1,
    }

    /// <summary>
    /// What a <see cref="CustomLayoutType.Parameters_Code"/> layout holds.
    /// </summary>
    [Flags]
    public enum Parameters_Code
    {
        None = 0,
        Language = 1,
        LanguageAndProfile = 2,
        LanguageProfileSampleRate = 4,
    }
}
