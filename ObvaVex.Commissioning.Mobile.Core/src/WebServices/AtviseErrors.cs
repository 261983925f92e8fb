/*
 * Error codes with explicit numbers, 0 for success and 300 and up for failures.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices
{
    public enum AtviseErrors
    {
        OK = 0,
        UnknownMethod = 300,
        AddressNotFound = 301,
    }
}
