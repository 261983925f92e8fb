/*
 * Grants dispatcher access only when the calling thread's looper is the main looper.
 */
using Android.OS;

namespace ObvaVex.Mobile.Services {
    public class DroidDispatcherService : MobileDispatcherService {
        public override bool CheckAccess() {
            return Looper.MyLooper() == Looper.MainLooper;
        }
    }
}
