/*
 * Device form factors, with Unsupported as the zero default.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public enum TargetIdiom
    {
        Unsupported,
        Phone,
        Tablet,
        Desktop,
        TV,
        Watch
    }
}
