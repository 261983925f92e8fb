namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// What the workspace view shows, which decides which parameters are listed.
    /// </summary>
    public enum WorkspaceContext
    {
        /// <summary>No context: keep the current one.</summary>
        None,

        /// <summary>The live values of the device.</summary>
        Monitoring,

        /// <summary>The configurations: only configurable parameters.</summary>
        Configurations,

        /// <summary>The first listing after the workspace was loaded.</summary>
        FirstLoading,

        /// <summary>The list filtered by tags.</summary>
        Tags
    }
}
