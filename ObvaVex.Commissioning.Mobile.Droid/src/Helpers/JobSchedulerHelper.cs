/*
 * Extension that starts a JobInfo.Builder for jobId, with the Java class of the JobService type T
 * as its component. The caller adds conditions, then builds and schedules the job.
 */
using Android.App.Job;
using Android.Content;
using Java.Lang;

namespace ObvaVex.Commissioning.Mobile.Droid.Helpers
{
    public static class JobSchedulerHelper
    {

        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId)
            where T : JobService
        {
            var javaClass = Class.FromType(typeof(T));
            var componentName = new ComponentName(context, javaClass);
            var builder = new JobInfo.Builder(jobId, componentName);

            return builder;
        }

    }
}
