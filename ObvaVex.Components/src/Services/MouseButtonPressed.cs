/*
 * Identifies which mouse button is pressed; None, the default, means no button.
 */
namespace ObvaVex.Components.Services
{
    public enum MouseButtonPressed
    {
        None,
        Left,
        Center,
        Right
    }
}
