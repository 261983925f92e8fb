/*
 * A navigable view that appears with a given view model and later disappears.
 */
namespace ObvaVex.Components.ViewModels
{
    public interface INavigableView : INavigable
    {
        void Appear(INavigableViewModel viewModel);
        void Disappear();
    }
}
