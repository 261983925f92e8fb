namespace ObvaVex.Mobile.Views.Contracts
{
    /// <summary>
    /// A view that knows whether it is off screen.
    /// </summary>
    public interface IIsDisappeared
    {
        /// <summary>
        /// Whether the view has disappeared since it last appeared.
        /// </summary>
        bool IsDisappeared { get; }
    }
}
