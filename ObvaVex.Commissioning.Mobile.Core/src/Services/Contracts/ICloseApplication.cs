/*
 * A contract that closes the running application.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface ICloseApplication
    {
        void CloseApplication();
    }
}
