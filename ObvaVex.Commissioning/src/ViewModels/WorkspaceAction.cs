namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// What a <see cref="WorkspaceMessage"/> asks for or announces.
    /// </summary>
    public enum WorkspaceAction
    {
        /// <summary>Asks the application to exit.</summary>
        ExitApplication,
        /// <summary>Asks the application to exit and start again.</summary>
        RestartApplication,
        /// <summary>Announces that the application is exiting, so that each recipient saves what it must.</summary>
        OnExitingApplication
    }
}
