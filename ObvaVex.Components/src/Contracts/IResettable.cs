
namespace ObvaVex.Components.Contracts
{
    /// <summary>
    /// An object that can be reset to its initial state.
    /// </summary>
    public interface IResettable
    {
        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();
    }
}
