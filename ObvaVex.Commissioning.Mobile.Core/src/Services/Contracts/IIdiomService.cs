/*
 * Gives the device idiom both as a string and as TargetIdiom.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IIdiomService
    {
        string GetIdiom();

        TargetIdiom GetTargetIdiom();
    }
}
