/*
 * A contract that opens the platform app store page.
 */
namespace ObvaVex.Commissioning.Contracts
{
    public interface IStoreService
    {
        void NavigateToStore();
    }
}
