/*
 * WorkManager job that uploads device system errors in the background. StartWork hands the future
 * to AttachCompleter, whose thread-pool task fails the job when core services are unreachable or
 * the upload throws, and succeeds otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AndroidX.Concurrent.Futures;
using AndroidX.Work;

using Google.Common.Util.Concurrent;

using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Droid.Workers
{
    public class UploadDeviceSystemErrorsWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = nameof(UploadDeviceSystemErrorsWorker);

        public UploadDeviceSystemErrorsWorker(Android.Content.Context context, WorkerParameters workerParams) : base(context, workerParams) { }

        public Java.Lang.Object AttachCompleter(CallbackToFutureAdapter.Completer completer)
        {
            // Fire and forget; WorkManager waits on the future, which each path below completes
            // exactly once.
            Task.Run(async () =>
            {
                bool mobileCoreServicesStarted = await DefaultPlatformService.TryConnectAsync(5000);

                // Without core services the job fails straight away, with no output data.
                if (!mobileCoreServicesStarted)
                {
                    completer.Set(ListenableWorker.Result.InvokeFailure());
                    return;
                }

                try
                {
                    await Utils.ApplicationUtils.UploadDeviceSystemErrors(null);

                    completer.Set(ListenableWorker.Result.InvokeSuccess());
                }
                catch (Exception ex)
                {
                    // The exception's message and stack trace are returned as the job's failure
                    // output data.
                    completer.Set(ListenableWorker.Result.InvokeFailure(new Data(new Dictionary<string, object>()
                    {
                        {"Message", ex.Message },
                        {"StackTrace", ex.StackTrace },
                    })));
                }
            });

            // The returned string only labels the future for debugging.
            return new Java.Lang.String(TAG);
        }

        public override IListenableFuture StartWork()
        {
            return CallbackToFutureAdapter.GetFuture(this);
        }
    }
}
