
namespace ObvaVex.Components.Entities
{
    /// <summary>
    /// Base class of the entities that work with the application services; it notifies its property changes
    /// as <see cref="NotificableEntity"/> does, and resolves the services it needs through <c>IoC.Instance</c>.
    /// </summary>
    /// <seealso cref="ObvaVex.Components.Entities.NotificableEntity" />
    public class ServicesEntity : NotificableEntity
    {
    }
}
