/*
 * Receives the bind callbacks for the update service. It stores the binder and the bound flag on
 * DroidUpdateService before it raises ServiceConnected or ServiceDisconnected, so handlers already
 * see the updated state.
 */
using System;
using Android.Content;
using Android.OS;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    internal class UpdateServiceConnection : Java.Lang.Object, IServiceConnection
    {
        DroidUpdateService droidUpdateService;
        public event EventHandler<EventArgs> ServiceConnected, ServiceDisconnected;

        public UpdateServiceConnection(DroidUpdateService droidUpdateService)
        {
            this.droidUpdateService = droidUpdateService;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // A binder of any other type leaves DroidUpdateService untouched, but ServiceConnected
            // is still raised below.
            var updateServiceBinder = service as UpdateServiceBinder;

            if (updateServiceBinder != null)
            {
                droidUpdateService.Binder = updateServiceBinder;
                droidUpdateService.IsBound = true;
            }

            if (ServiceConnected != null)
            {
                ServiceConnected(this, EventArgs.Empty);
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // The binder wrapper is disposed before the reference is cleared, and IsBound set to
            // false tells callers the binder is gone.
            droidUpdateService.Binder.Dispose();
            droidUpdateService.Binder = null;
            droidUpdateService.IsBound = false;

            if (ServiceDisconnected != null)
            {
                ServiceDisconnected(this, EventArgs.Empty);
            }
        }
    }
}
