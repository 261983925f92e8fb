/*
 * A contract that returns a base URL string.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IBaseUrl
    {
        string Get();
    }
}
