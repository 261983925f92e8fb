/*
 * Base contract for navigable views and view models, carrying a settable BindId string.
 */
namespace ObvaVex.Components.ViewModels
{
    public interface INavigable
    {
        string BindId { get; set; }
    }    
}
