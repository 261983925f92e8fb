
namespace ObvaVex.Components.Entities
{
    /// <summary>
    /// Base class of the entities that validate their own content.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.Entities.ServicesEntity" />
    public class ValidationEntity : ServicesEntity
    {
    }
}
