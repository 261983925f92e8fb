namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// The message sent (through the Messenger) to ask the application for a <see cref="WorkspaceAction"/> or to announce it.
    /// </summary>
    public class WorkspaceMessage
    {
        /// <summary>
        /// The action.
        /// </summary>
        public WorkspaceAction Action { get; }

        /// <summary>
        /// Whether the action goes on without asking the user (for instance, without closing the workspace first).
        /// </summary>
        public bool ForceOperation { get; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="forceOperation">Whether the action goes on without asking the user.</param>
        public WorkspaceMessage(WorkspaceAction action, bool forceOperation = false)
        {
            Action = action;
            ForceOperation = forceOperation;
        }
    }
}
