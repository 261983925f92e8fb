/*
 * A navigable view model with a modal flag and parameterless Appear and Disappear hooks.
 */
namespace ObvaVex.Components.ViewModels
{
    public interface INavigableViewModel : INavigable
    {
        bool IsModal { get; set; }
        void Appear();
        void Disappear();
    }
}
