
namespace ObvaVex.Components.Contracts
{
    /// <summary>
    /// Marks an element that belongs to a hierarchy, such as a node of a tree.
    /// </summary>
    public interface IHierarchyElement
    {
    }
}
