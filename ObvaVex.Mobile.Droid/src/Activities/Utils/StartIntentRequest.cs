/*
 * Holds a launched intent together with the request code used to match its result. The code is
 * computed once, from the intent's hash. The sync variant adds a wait handle and a result slot.
 * The async variant carries a callback, which must not be null.
 */
using System;
using Android.App;
using Android.Content;
using ObvaVex.Mobile.Contracts;
using System.Threading;

namespace ObvaVex.Mobile.Activities.Utils {
    public class StartSyncIntentRequest : StartIntentRequest {
        #region Var
        /// <summary>
        /// Manual reset keeps the handle signalled once set, so a WaitOne that starts after the
        /// result arrived still returns at once.
        /// </summary>
        private readonly EventWaitHandle completed = new EventWaitHandle(false, EventResetMode.ManualReset);
        #endregion

        public EventWaitHandle Completed => completed;

        public Intent ResultData {
            get; set;
        }

        public StartSyncIntentRequest(Intent  intent) : base(intent) { }
    }

    public class StartAsyncIntentRequest : StartIntentRequest {
        private readonly Action<Result, Intent> actionOnCompleted;

        public Action<Result, Intent> ActionOnCompleted {
            get => actionOnCompleted;
        }

        public StartAsyncIntentRequest(Intent intent, Action<Result, Intent> actionOnCompleted) : base(intent) {
            if (actionOnCompleted == null) {
                throw new ArgumentNullException(nameof(actionOnCompleted));
            }
            this.actionOnCompleted = actionOnCompleted;
        }
    }

    public class StartIntentRequest {
        public Intent Intent {
            get; private set;
        } 
        public int RequestCode {
            get; private set;
        }

        public StartIntentRequest(Intent intent) {
            if (intent == null) {
                throw new ArgumentNullException(nameof(intent));
            }

            Intent = intent;
            // The code is the upper 16 bits of the hash, masked so it stays in 0..65535 even for
            // negative hashes. For example, 0x12345678 gives 0x1234 (4660), and -1 gives 65535.
            RequestCode = (intent.GetHashCode() >> 16) & 0xFFFF;
        }
    }
}
