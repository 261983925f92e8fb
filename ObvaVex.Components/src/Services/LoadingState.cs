/*
 * Names five loading states; None, being zero, is the default value.
 */
namespace ObvaVex.Components.Services
{
    public enum LoadingState
    {
        None,
        Indeterminate,
        Normal,
        Error,
        Paused
    }
}
