/*
 * Contract for launching an intent either blocking for its result or with a callback.
 */
using System;
using Android.App;
using Android.Content;

namespace ObvaVex.Mobile.Contracts {
    public interface IIntentsLauncher {
        Intent StartActivityWaitForResult(Intent intent);

        void StartAsyncActivity(Intent intent, Action<Result, Intent> actionOnCompleted);
    }
}
