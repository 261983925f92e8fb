/*
 * Local binder that hands a client bound in the same process the FWUpdateService instance
 * directly.
 */
using Android.OS;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class UpdateServiceBinder : Binder
    {
        public FWUpdateService Service { get; }

        public UpdateServiceBinder(FWUpdateService service)
        {
            Service = service;
        }
    }
}
