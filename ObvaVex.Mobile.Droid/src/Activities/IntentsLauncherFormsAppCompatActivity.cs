/*
 * Lets code start other activities either blocking for their result or with a completion callback.
 * Each launch builds a request object whose code keys it into one of two pending-request
 * dictionaries. OnActivityResult looks up the returning code, removes the entry, and then either
 * wakes the blocked caller or invokes the callback. The blocking path is meant to be called off
 * the UI thread, because results arrive through OnActivityResult on the activity's own thread.
 */
using System;
using Android.App;
using Android.Content;
using ObvaVex.Mobile.Activities.Utils;
using ObvaVex.Mobile.Contracts;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Mobile.Activities {
    public abstract class IntentsLauncherFormsAppCompatActivity : FormsAppCompatActivity, IIntentsLauncher {
        #region Implementation
        /// <summary>
        /// The caller waits on Completed until OnActivityResult sets it. The method returns null
        /// unless the launched activity finished with Result.Ok.
        /// </summary>
        public Intent StartActivityWaitForResult(Intent intent) {
            StartSyncIntentRequest request = new StartSyncIntentRequest(intent);

            // Dictionary.Add throws if another pending request already holds the same 16-bit code,
            // which can happen when two intents hash alike.
            syncActivityRequests.Add(request.RequestCode, request);

            StartActivityForResult(intent, request.RequestCode);

            request.Completed.WaitOne();

            return request.ResultData;
        }

        public void StartAsyncActivity(Intent intent, Action<Result, Intent> actionOnCompleted) {
            var request = new StartAsyncIntentRequest(intent, actionOnCompleted);

            asyncActivityRequests.Add(request.RequestCode, request);

            StartActivityForResult(intent, request.RequestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);

            // The entry is removed before the waiter is signalled, so the code is free for reuse
            // once the caller resumes. Codes found in neither dictionary only reach the base
            // handler.
            if (syncActivityRequests.TryGetValue(requestCode, out StartSyncIntentRequest request)) {
                syncActivityRequests.Remove(requestCode);

                if (resultCode == Result.Ok) {
                    request.ResultData = data;
                }

                request.Completed.Set();
            } else if (asyncActivityRequests.TryGetValue(requestCode, out var asyncRequest)) {
                asyncActivityRequests.Remove(requestCode);
                // The callback receives every result code, including cancellations, together with
                // whatever data came back.
                asyncRequest.ActionOnCompleted(resultCode, data);
            }
        }

        private readonly System.Collections.Generic.Dictionary<int, StartSyncIntentRequest> syncActivityRequests = new System.Collections.Generic.Dictionary<int, StartSyncIntentRequest>();
        private readonly System.Collections.Generic.Dictionary<int, StartAsyncIntentRequest> asyncActivityRequests = new System.Collections.Generic.Dictionary<int, StartAsyncIntentRequest>();
        #endregion
    }
}
