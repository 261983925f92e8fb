/*
 * A contract for a single parameterless initialization step.
 */
namespace ObvaVex.Commissioning.Contracts
{
    public interface IInitializer
    {
        void Initialize();
    }
}
