/*
 * Empty abstract base for the request models; AtviseRequestLoader constrains its type parameter to
 * it.
 */
namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request
{

    public abstract class AtviseRequest
    {
    }
}
