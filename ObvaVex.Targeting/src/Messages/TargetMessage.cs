using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Targeting.Messages
{
    /// <summary>
    /// The message sent (through the Messenger) when an operation happens on a target.
    /// </summary>
    public class TargetMessage
    {
        /// <summary>
        /// The operation.
        /// </summary>
        public TargetOperation Operation { get; }

        /// <summary>
        /// The target.
        /// </summary>
        public Target Target { get; }

        /// <summary>
        /// Set by a recipient to ask the sender to cancel the operation.
        /// </summary>
        public bool CancelOperation { get; set; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="target">The target.</param>
        public TargetMessage(TargetOperation operation, Target target)
        {
            Operation = operation;
            Target = target;
        }
    }
}
